/*
 * Wraps a title block family symbol and copies its name once, at construction, so Name does not
 * follow later renames.
 */
using Autodesk.Revit.DB;

namespace Alreto.Common.RevitAPI.SheetsAndViews
{
    class TitleBlockElement
    {
        public FamilySymbol NativeBlock { get; set; }
        public string Name { get; private set; }

        public TitleBlockElement(FamilySymbol nativeBlock)
        {
            NativeBlock = nativeBlock;
            Name = nativeBlock.Name;
        }
    }
}
