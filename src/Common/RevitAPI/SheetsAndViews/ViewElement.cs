/*
 * Wraps a Revit View or GroupType in a flat record for listing sheet content: names, title,
 * browser category, family type and a parameter dictionary keyed by ParameterTag. The constructor
 * dispatches on the element's runtime type. Views get their instance parameters plus synthetic
 * entries with ids int.MinValue to int.MinValue + 3. The kind checks IsLegend, IsReport,
 * IsSchedule, IsGroup and IsView decide both the main category name and which synthetic entries
 * are added. Family types and categories are looked up in Data.Doc. SheetInstances is filled
 * separately by SetScheduleInstance, and IsPlaced and the titles are updated later by sheet code
 * and RefreshTitles.
 */
using Autodesk.Revit.DB;
using static Alreto.Common.RevitAPI.RevitCentral;
using RevitSheetManager.Models;
using System.Collections.Generic;
using System.Linq;

namespace Alreto.Common.RevitAPI.SheetsAndViews
{
    internal class ViewElement
    {
        public string Name { get; set; }
        public string MainCategoryName { get; private set; }
        public ViewType Type { get; private set; }
        public string Template { get; private set; }
        public string Category { get; private set; }
        public string Title { get; set; }
        public Dictionary<ParameterTag, string> Properties { get; private set; }
        public ElementId Identifier { get; private set; }
        public bool IsPlaced { get; set; }
        public string FamilyTypeName { get; private set; }
        public bool IsVisibleInBrowser { get; set; }
        public List<ScheduleSheetInstance> SheetInstances { get; set; }
        public Element NativeElement { get; private set; } = null;
        /// <summary>
        /// An element that is neither a View nor a GroupType leaves every property except
        /// NativeElement at its default, including a null Properties.
        /// </summary>
        public ViewElement(Element nativeElement)
        {
            NativeElement = nativeElement;
            if (NativeElement is View view)
                InitiateViewProperties(view);
            else if (NativeElement is GroupType group)
                InitiateGroupProperties(group);
        }
        /// <summary>
        /// FamilyTypeName becomes the group type's own name, because GetElementType returns the
        /// GroupType itself.
        /// </summary>
        private void InitiateGroupProperties(GroupType groupElement)
        {
            Name = groupElement.Name;
            Title = $"Group Detail: {groupElement.Name}";
            Identifier = groupElement.Id;
            Template = "Office Importer";
            Category = "<Multi-Category>";
            FamilyTypeName = GetElementType()?.Name;

            // The synthetic MainCategory entry uses id int.MinValue; for a group it holds "Office
            // Imported Groups".
            Properties = new Dictionary<ParameterTag, string>()
            {
                { new ParameterTag(){Identifier = new ElementId(int.MinValue), Name = "MainCategory" }, GetElementMainCatName() }
            };
        }
        private void InitiateViewProperties(View viewElement)
        {
            Name = viewElement.Name;
            Type = viewElement.ViewType;
            Title = viewElement.Title;
            MainCategoryName = GetElementMainCatName();
            Identifier = viewElement.Id;
            Template = "<None>";
            Category = "<Multi-Category>";
            FamilyTypeName = GetElementType()?.Name;
            Properties = new Dictionary<ParameterTag, string>()
            {
                { new ParameterTag(){Identifier = new ElementId(int.MinValue), Name = "MainCategory" }, GetElementMainCatName() }
            };

            // Only plain views copy their parameters; legends, reports and schedules skip this
            // loop.
            if (IsView())
            {
                // If insatnciate view, get parameters.
                foreach (Parameter parameter in viewElement.Parameters.Cast<Parameter>())
                {
                    var parameterTag = new ParameterTag()
                    {
                        Identifier = parameter.Id,
                        Name = parameter.Definition.Name
                    };
                    // If parameter with Id : already exisit in properties.
                    string parameterValue = parameter.AsString() ?? parameter.AsValueString();
                    // A tag that is already present is skipped, so Add does not throw on a
                    // repeated parameter and the first value wins. Values prefer the raw string,
                    // fall back to the display string, and become "<No Value>" when both are null.
                    if (!Properties.ContainsKey(parameterTag))
                    {
                        Properties.Add(new ParameterTag()
                        {
                            Identifier = parameter.Id,
                            Name = parameter.Definition.Name
                        }, parameterValue ?? "<No Value>");
                    }
                }
            }

            // Only ViewType.Schedule gets a Category entry, under id int.MinValue + 1; a schedule
            // whose category id matches no document category stores "No Value".
            if (Type == ViewType.Schedule)
            {
                Category = GetCategoryFromSchedule((ViewSchedule)viewElement)?.Name;
                Properties.Add(new ParameterTag()
                {
                    Identifier = new ElementId(int.MinValue + 1),
                    Name = "Category"
                }, Category ?? "No Value");
            }
            // Legends store the display text of VIEW_HAS_TEMPLATE under id int.MinValue + 2, and
            // the same text replaces the default "<None>" Template.
            if (IsLegend())
            {
                Template = GetElementTemplate();
                Properties.Add(new ParameterTag()
                {
                    Identifier = new ElementId(int.MinValue + 2),
                    Name = "Template"
                }, Template ?? "<No Value>");
            }
            // Reports store the VIEWER_NAME string under id int.MinValue + 3.
            if (IsReport())
            {
                Properties.Add(new ParameterTag()
                {
                    Identifier = new ElementId(int.MinValue + 3),
                    Name = "Type"
                }, GetElementReportType() ?? "No Value");
            }
        }
        public bool IsGroup() => NativeElement is GroupType;

        /// <summary>
        /// Returns a browser-style group name from the checks below, taken in order. For example, a
        /// Legend view gives "Legends", a PanelSchedule gives "Panel Schedules", and any non-View
        /// element gives "Office Imported Groups".
        /// </summary>
        public string GetElementMainCatName()
        {
            if (NativeElement is View vw)
            {
                // return type of schedule
                if (IsLegend()) { return "Legends"; }
                if (vw.ViewType == ViewType.Schedule) { return "Schedules/Quantities"; }
                if (vw.ViewType == ViewType.ColumnSchedule) { return "Column Schedules"; }
                if (vw.ViewType == ViewType.PanelSchedule) { return "Panel Schedules"; }
                if (IsReport()) { return "Reports"; }
                // IF not present in any : it must be a view.
                if (IsView()) { return "Views"; }
                // Return other unsupported types
                return "Others";
            }
            else return "Office Imported Groups";
        }
        /// <summary>
        /// For a view, collects every ViewFamilyType in the document and matches it by integer id,
        /// returning null when none matches. The constructor calls this once per wrapped view.
        /// </summary>
        private ElementType GetElementType()
        {
            if (this.NativeElement is View viewElement)
            {
                // Get all family types
                var types = new FilteredElementCollector(Data.Doc)
                    .OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().ToList();
                // store current view type
                var currentViewId = viewElement.GetTypeId();
                // return the exact match
                return types.FirstOrDefault(vType => vType.Id.IntegerValue == currentViewId.IntegerValue);
            }
            else if (NativeElement is GroupType groupElement)
            {
                return groupElement;
            }
            return null;
        }
        /// <summary>
        /// An empty or null display value becomes "&lt;None&gt;"; a non-view returns an empty
        /// string.
        /// </summary>
        private string GetElementTemplate()
        {
            if (NativeElement is View viewElement)
            {
                var templateTag = viewElement.get_Parameter(BuiltInParameter.VIEW_HAS_TEMPLATE).AsValueString();
                if (string.IsNullOrEmpty(templateTag)) { return "<None>"; }
                return templateTag;
            }
            return string.Empty;
        }
        /// <summary>
        /// Report View Type : Can be => Sheet List, System Browser, Note Block, View list, Schedule, Schedule Graphic or Internal
        /// </summary>
        /// <returns></returns>
        private string GetElementReportType()
        {
            if (NativeElement is View viewElement)
            {
                var reportTypeTag = viewElement.get_Parameter(BuiltInParameter.VIEWER_NAME).AsString();
                if (string.IsNullOrEmpty(reportTypeTag)) { return "<None>"; }
                return reportTypeTag;
            }

            return string.Empty;
        }

        /// <summary>
        /// Keeps only the instances whose ScheduleId equals this element's Identifier. For example,
        /// passing every schedule instance in the document leaves just this schedule's placements,
        /// which ViewSheetElement then matches against a sheet id.
        /// </summary>
        public void SetScheduleInstance(List<ScheduleSheetInstance> scheduleInstance) =>
            SheetInstances = scheduleInstance.Where(s => s.ScheduleId.Equals(Identifier)).ToList();

        /// <summary>
        /// Re-reads names from the Revit element, e.g. after a rename. A group uses the same "Group
        /// Detail:" title format as the constructor, while a view takes its Name and Title
        /// directly.
        /// </summary>
        public void RefreshTitles()
        {
            if (IsGroup())
            {
                Title = $"Group Detail: {NativeElement.Name}";
                Name = NativeElement.Name;
                return;
            }
            var view = NativeElement as View;
            Name = view.Name;
            Title = view.Title;
        }

        /// <summary>
        /// Searches the document's categories linearly for the schedule definition's category id
        /// and returns null when none matches.
        /// </summary>
        private Category GetCategoryFromSchedule(ViewSchedule viewSchdl)
        {
            // Check the current category from categories list
            var categories = Data.Doc.Settings.Categories;

            // Check for selected category
            var categoryId = viewSchdl.Definition.CategoryId;

            foreach (Category cat in categories)
            {
                if (cat.Id == categoryId)
                {
                    return cat;
                }
            }
            return null;
        }
        /// <summary>
        /// Treats all three schedule view types as schedules, while GetElementMainCatName tells
        /// them apart.
        /// </summary>
        public bool IsSchedule() => NativeElement is View vw &&
            (vw.ViewType == ViewType.Schedule || vw.ViewType == ViewType.PanelSchedule || vw.ViewType == ViewType.ColumnSchedule);
        public bool IsLegend()
        {
            if (NativeElement is View vw)
                return vw.ViewType == ViewType.Legend;
            return false;
        }
        /// <summary>
        /// Matches on the enum name containing "Report", so any ViewType whose name includes that
        /// word counts.
        /// </summary>
        public bool IsReport()
        {
            if (NativeElement is View vw)
                return vw.ViewType.ToString().Contains("Report");
            return false;
        }
        /// <summary>
        /// The residual kind: true for any element that is none of the other kinds. A GroupType
        /// fails IsGroup, so it is never a view.
        /// </summary>
        public bool IsView()
            => !IsLegend() && !IsReport() && !IsSchedule() && !IsGroup();

    }

}
