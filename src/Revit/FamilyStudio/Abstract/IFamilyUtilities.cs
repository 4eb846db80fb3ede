/*
 * Extension methods that map the abstract family, symbol and element wrappers to Revit elements in
 * the document held by RevitCentral.Data.Doc, either by the stored id when the wrapper is marked
 * loaded or by a name search.
 */
using Alreto.Common.RevitAPI;
using Autodesk.Revit.DB;
using System;
using System.Linq;

namespace Alreto.Revit.FamilyStudio.Abstract;

public static class IFamilyUtilities
{
    public static Family GetLoadedFamily(this IFamily family)
    {
        return family.GetLoadedElement<Family>();
    }

    public static Family? TryRetrieveFamilyByName(this IFamily family)
    {
        // Any exception thrown while collecting or matching is caught, and null is returned.
        try
        {
            using FilteredElementCollector collector = new(RevitCentral.Data.Doc);
            collector.OfClass(typeof(Family));

            return collector.ToElements().FirstOrDefault(x => x.Name == family.Name) as Family;
        }
        catch { return null; }
    }

    public static FamilySymbol GetLoadedFamilySymbol(this IFamilySymbol familySymbol)
    {
        return familySymbol.GetLoadedElement<FamilySymbol>();
    }

    /// <summary>
    /// Returns null unless Type is Loaded. The id is converted to a 32-bit int to build the
    /// ElementId, and an element of another class also gives null through the as cast.
    /// </summary>
    public static T? GetLoadedElement<T>(this IElement element) where T : Element
    {
        if (element.Type == RevitEntityType.Loaded)
        {
            return RevitCentral.Data.Doc.GetElement(new ElementId(Convert.ToInt32(element.Id))) as T;
        }

        return default;
    }
}
