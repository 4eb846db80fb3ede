/*
 * Carries the choices for cloning a sheet: which placed content kinds to copy, whether to apply a
 * view template and title block, how views are duplicated, and a SheetNamingProvider.
 */
using Autodesk.Revit.DB;
using Alreto.Common.RevitAPI.SheetsAndViews;

namespace Alreto.Common.RevitAPI.Extensions
{
    internal class SheetCloneOptions
    {
        public bool IncludeGroups { get; set; }
        public bool IncludeViews { get; set; }
        public bool IncludeGeneralSchedules { get; set; }
        public bool IncludeOfficeImporterSchedules { get; set; }
        public bool IncludeLegends { get; set; }
        public bool ApplyTemplate { get; set; }
        public bool ApplyTitleBlock { get; set; }
        public View Template { get; set; }
        public ElementId TitleBlock { get; set; }
        public ViewDuplicateOption ViewDuplicationOptions { get; set; }
        public SheetNamingProvider NamingProvider { get; set; }
    }
}
