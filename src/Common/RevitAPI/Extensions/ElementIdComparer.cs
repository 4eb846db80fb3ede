/*
 * Orders and equates Revit elements by the integer value of their element ids, so element
 * collections can be sorted, deduplicated or used as hash keys by id.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace Alreto.Common.RevitAPI.Extensions
{
    internal class ElementIdComparer : IEqualityComparer<Element>, IComparer<Element>
    {
        public int Compare(Element x, Element y)
        {
            return x.Id.IntegerValue.CompareTo(y.Id.IntegerValue);
        }

        public bool Equals(Element x, Element y)
        {
            return x.Id.IntegerValue.Equals(y.Id.IntegerValue);
        }

        public int GetHashCode(Element obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
