/*
 * Element extension that returns the element's Id as its Revit integer value.
 */
using Autodesk.Revit.DB;

namespace Alreto.Revit.FamilyStudio.Extensions.RevitAPI
{
    public static class ApiOperations
    {
        public static int ToNumberId(this Element element)
        {
            return element.Id.IntegerValue;
        }
    }
}
