/*
 * Resolves element ids to elements of a requested type through RevitCentral.Data.Doc, giving null
 * for a single id that misses and leaving misses out of the list form.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using RevitCentral = Alreto.Common.RevitAPI.RevitCentral;

namespace Alreto.Common.RevitExtender.Alreto.Common.RevitAPI.Extensions
{
    internal static class XElementId
    {
        public static List<T> GetElementFromElementIDs<T>(this IEnumerable<ElementId> elementIds) where T : Element
        {
            return elementIds
                .Select(elem => GetElementFromElementID<T>(elem))
                .Where(elemT => elemT != null)
                .OfType<T>()
                .ToList();
        }

        public static T GetElementFromElementID<T>(this ElementId elementId) where T : Element
        {
            var genericElement = RevitCentral.Data.Doc.GetElement(elementId);
            // A missing element and an element of another type both end here with null, because a
            // null reference is never an instance of T.
            if (!(genericElement is T))
                return null;
            return genericElement as T;
        }
    }
}
