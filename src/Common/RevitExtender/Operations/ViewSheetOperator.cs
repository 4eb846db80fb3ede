/*
 * Clones the sheet given at construction into a new sheet in RevitCentral.Data.Doc. It picks a
 * title block type, creates and names the sheet, then optionally duplicates placed views and
 * legends, schedule instances and groups, and finally lines the new title block up with the
 * original. Every step creates or moves elements, which Revit allows only inside a transaction.
 * When groups are included, the caller's transaction is committed and restarted so the new sheet
 * can become the active view. Results collect in a SheetCloningResult, whose OperationSucceeded is
 * set false only when the new sheet is missing or has an invalid id.
 */
using Autodesk.Revit.DB;
using Alreto.Common.RevitAPI.Extensions;
using Alreto.Common.RevitExtender.OperationsResults;
using System.Collections.Generic;
using System.Linq;
using RevitCentral = Alreto.Common.RevitAPI.RevitCentral;

namespace Alreto.Common.RevitExtender.Operations
{
    internal class ViewSheetOperator
    {
        private ViewSheet viewSheet {  get; set; }
        internal ViewSheetOperator(ViewSheet viewSheet) {
            this.viewSheet = viewSheet;        
        }

        /// <summary>
        /// The new sheet has to exist before views, schedules and groups can be placed on it, and
        /// the title block is aligned last. openTransaction is used only when IncludeGroups is set.
        /// </summary>
        public SheetCloningResult Clone(SheetCloneOptions options, Transaction openTransaction)
        {
            List<ScheduleSheetInstance> instances = new List<ScheduleSheetInstance>();
            // Instances is the same list that is filled below, so schedule copies reach the result
            // without a later assignment.
            SheetCloningResult result = new SheetCloningResult() { Sheet = viewSheet, Instances = instances };
            
            ElementId titleBlock = GetTitleBlock(options);
            ViewSheet duplicatedNewViewSheet = CreateViewSheet(options, titleBlock);

            // On this early return ViewPorts and Groups stay null, and Instances stays empty.
            if (duplicatedNewViewSheet == null
                || duplicatedNewViewSheet.Id == ElementId.InvalidElementId)
            {
                result.OperationSucceeded = false;
                return result;
            }

            // Legends alone still go through CloneViewsInSheet, because DuplicateViewInSheet
            // decides view by view whether to duplicate, reuse or skip.
            bool bClonedViews = options.IncludeViews || options.IncludeLegends;
            result.ViewPorts = bClonedViews ?
                CloneViewsInSheet(options, duplicatedNewViewSheet) : result.ViewPorts;

            if (options.IncludeGeneralSchedules) {
                instances.AddRange(DuplicateGeneralSchedules(duplicatedNewViewSheet));
            }

            if (options.IncludeOfficeImporterSchedules) {
                instances.AddRange(DuplicateOfficeImporterSchedules(duplicatedNewViewSheet));
            }

            if (options.IncludeGroups)
            {
                // Commit makes every change made so far permanent before the groups are placed.
                // The active view is switched between the commit and the restart, while no
                // transaction is open.
                if (openTransaction.HasStarted())
                {
                    openTransaction.Commit();
                    RevitCentral.Data.UiDoc.ActiveView = duplicatedNewViewSheet;
                    openTransaction.Start();
                }
                else
                {
                    RevitCentral.Data.UiDoc.ActiveView = duplicatedNewViewSheet;
                }

                // PlaceGroup takes no view argument, which is why the new sheet is made active
                // before DuplicateGroups runs.
                result.Groups = DuplicateGroups(duplicatedNewViewSheet);
            }

            MoveDuplicatedTitleBlock(duplicatedNewViewSheet);

            result.OperationSucceeded = true;
            return result;
        }
        private void MoveDuplicatedTitleBlock(ViewSheet newViewSheet)
        {
            // Each collector is limited to the elements owned by one sheet, so FirstElement
            // returns that sheet's first title block instance, or null when there is none.
            Element getTitleBlockOriginalViewSheet = new FilteredElementCollector(RevitCentral.Data.Doc, viewSheet.Id)
                .OfClass(typeof(FamilyInstance))
                .OfCategory(BuiltInCategory.OST_TitleBlocks)
                .WhereElementIsNotElementType().FirstElement();

            if (!(getTitleBlockOriginalViewSheet is FamilyInstance))
                return;

            if (((getTitleBlockOriginalViewSheet as FamilyInstance).Location as LocationPoint).Point.IsAlmostEqualTo(XYZ.Zero))
                return;

            Element getTitleBlockNewViewSheet = new FilteredElementCollector(RevitCentral.Data.Doc, newViewSheet.Id)
                .OfClass(typeof(FamilyInstance))
                .OfCategory(BuiltInCategory.OST_TitleBlocks)
                .WhereElementIsNotElementType().FirstElement();

            if (!(getTitleBlockNewViewSheet is FamilyInstance))
                return;

            FamilyInstance titleBlockNewViewSheet = getTitleBlockNewViewSheet as FamilyInstance;
            var newViewSheetTitleblockPoint = ((titleBlockNewViewSheet).Location as LocationPoint);
            var originalViewSheetTitleblockPoint = (getTitleBlockOriginalViewSheet as FamilyInstance).Location as LocationPoint;

            if (newViewSheetTitleblockPoint != null)
            {
                // The new block moves by the difference of the two location points. For example,
                // an original at (1,2,0) and a new block at (0.5,0,0) give a move of (0.5,2,0).
                ElementTransformUtils.MoveElement(RevitCentral.Data.Doc, titleBlockNewViewSheet.Id,
                    new XYZ(
                        originalViewSheetTitleblockPoint.Point.X - newViewSheetTitleblockPoint.Point.X,
                        originalViewSheetTitleblockPoint.Point.Y - newViewSheetTitleblockPoint.Point.Y,
                        originalViewSheetTitleblockPoint.Point.Z - newViewSheetTitleblockPoint.Point.Z
                ));
            }
        }
        /// <summary>
        /// Scans every group in the document and keeps those owned by the source sheet. For each,
        /// it places a new instance of the same group type at the same point. The returned list
        /// holds the original groups, not the placed copies.
        /// </summary>
        private List<Group> DuplicateGroups(ViewSheet newViewSheet)
        {
            List<Group> listGroups = new List<Group>();

            foreach (Group g in new FilteredElementCollector(RevitCentral.Data.Doc)
                .OfClass(typeof(Group)).Cast<Group>().Where(g => g.OwnerViewId == viewSheet.Id))
            {
                listGroups.Add(g);
                RevitCentral.Data.Doc.Create.PlaceGroup((g.Location as LocationPoint).Point, g.GroupType);
            }

            return listGroups;
        }
        private List<ScheduleSheetInstance> DuplicateGeneralSchedules(ViewSheet newViewSheet)
        {
            // These lists hold schedule instances from every sheet; DuplicateSchedules then
            // filters them to the source sheet.
            return DuplicateSchedules(newViewSheet, new FilteredElementCollector(RevitCentral.Data.Doc)
                .OfClass(typeof(ScheduleSheetInstance)).Cast<ScheduleSheetInstance>()
                .Where(sched => !sched.Name.Contains("OFIMP"))
                .ToList()
            );
        }
        private List<ScheduleSheetInstance> DuplicateOfficeImporterSchedules(ViewSheet newViewSheet)
        {
            // Names containing OFIMP go here and all others go to DuplicateGeneralSchedules, so
            // the two options split the schedules without overlap.
            return DuplicateSchedules(newViewSheet,
            new FilteredElementCollector(RevitCentral.Data.Doc)
                .OfClass(typeof(ScheduleSheetInstance)).Cast<ScheduleSheetInstance>()
                .Where(sched => sched.Name.Contains("OFIMP"))
                .ToList()
            );
        }
        private List<ScheduleSheetInstance> DuplicateSchedules(ViewSheet newViewSheet, List<ScheduleSheetInstance> schedules)
        {
            List<ScheduleSheetInstance> result = new List<ScheduleSheetInstance>();
            foreach (var scheduleInstance in schedules)
            {
                // Title block revision schedules are left out, since they belong to the title
                // block rather than being placed separately.
                if (scheduleInstance.OwnerViewId == viewSheet.Id
                   && !scheduleInstance.IsTitleblockRevisionSchedule)
                {
                    // For each matching instance, every ViewSchedule in the document is scanned to
                    // find the one whose id equals ScheduleId.
                    foreach (var viewSchedule in new FilteredElementCollector(RevitCentral.Data.Doc)
                        .OfClass(typeof(ViewSchedule)))
                    {
                        if (scheduleInstance.ScheduleId == viewSchedule.Id)
                        {
                            // A null from GetDuplicatedSchedule, which happens when the original
                            // has no bounding box, is added to the list as is.
                            result.Add(GetDuplicatedSchedule(newViewSheet, scheduleInstance, viewSchedule as ViewSchedule));  
                        }
                    }
                }
            }
            return result;
        }

        private ScheduleSheetInstance GetDuplicatedSchedule(ViewSheet newViewSheet, ScheduleSheetInstance scheduleInstance, ViewSchedule viewSchedule)
        {
            // The box is measured in the source sheet. Without it there is no position to copy, so
            // no copy is created.
            var boundingBox = scheduleInstance.get_BoundingBox(viewSheet);
            ScheduleSheetInstance duplicatedScheduleSheetInstance = null;
            if (boundingBox == null)
                return null;

            // Copies are matched by the centres of their bounding boxes: the copy is created at
            // the origin, then shifted. For example, a box from (1,1,0) to (3,2,0) has midpoint
            // (2,1.5,0).
            var midPoint = (boundingBox.Max + boundingBox.Min) / 2;
            duplicatedScheduleSheetInstance = ScheduleSheetInstance.Create(RevitCentral.Data.Doc, newViewSheet.Id, viewSchedule.Id, XYZ.Zero);

            if (duplicatedScheduleSheetInstance != null)
            {
                MoveDuplicatedScheduleInstance(newViewSheet, midPoint, duplicatedScheduleSheetInstance);
            }

            return duplicatedScheduleSheetInstance;
        }

        private void MoveDuplicatedScheduleInstance(ViewSheet viewSheet, XYZ midPointOriginal, ScheduleSheetInstance duplicatedScheduleSheetInstance)
        {
            // The viewSheet parameter is the new sheet and hides the field of the same name, so
            // the copy's box is read in the sheet it sits on.
            var boundingBoxNew = duplicatedScheduleSheetInstance.get_BoundingBox(viewSheet);
            var midpointNew = (boundingBoxNew.Max + boundingBoxNew.Min) / 2;

            // Z is fixed at 0, so only the position within the sheet plane changes. An original
            // midpoint of (2,1.5) and a new one of (0.5,0.5) give a move of (1.5,1,0).
            ElementTransformUtils.MoveElement(RevitCentral.Data.Doc,
                duplicatedScheduleSheetInstance.Id,
                new XYZ(midPointOriginal.X - midpointNew.X, midPointOriginal.Y - midpointNew.Y, 0)
            );
        }

        private List<Viewport> CloneViewsInSheet(SheetCloneOptions options, ViewSheet newViewSheet)
        {
            List<Viewport> duplicatedViewPorts = new List<Viewport>();
            // Placed ids that do not resolve to a View drop out through OfType.
            var originalViews = viewSheet.GetAllPlacedViews()
                .Select(id => RevitCentral.Data.Doc.GetElement(id))
                .OfType<View>();
            foreach (var originalView in originalViews)
            {
                View duplicatedViewInSheet = DuplicateViewInSheet(options, originalView);
                if (duplicatedViewInSheet != null)
                {
                    // Configuration runs before the viewports are created, so the new viewports
                    // show the renamed, templated view.
                    ConfigureDuplicatedViewAccordingToType(options, originalView, duplicatedViewInSheet);
                    duplicatedViewPorts.AddRange(DuplicateViewPortsInView(newViewSheet, originalView, duplicatedViewInSheet));
                }
            }
            return duplicatedViewPorts;
        }

        private List<Viewport> DuplicateViewPortsInView(ViewSheet newViewSheet, View originalView, View duplicatedViewInSheet)
        {
            List<Viewport> viewPorts = new List<Viewport>();
            // Every viewport of the original view on the source sheet gets one new viewport on the
            // new sheet.
            foreach (var originalViewPort in
                viewSheet.GetAllViewports()
                    .Select(id => RevitCentral.Data.Doc.GetElement(id))
                    .OfType<Viewport>()
                    .Where(vp => vp.ViewId == originalView.Id))
            {
                Viewport duplicatedViewPort = Viewport.Create(RevitCentral.Data.Doc, newViewSheet.Id, duplicatedViewInSheet.Id, XYZ.Zero);
                if (duplicatedViewPort != null)
                {
                    viewPorts.Add(duplicatedViewPort);
                    //Change the Type of New Viewport
                    duplicatedViewPort.ChangeTypeId(originalViewPort.GetTypeId());
                    //Move New View Port
                    Outline outlineForOriginalSheet = originalViewPort.GetBoxOutline();
                    Outline outlineForDuplicatedSheet = duplicatedViewPort.GetBoxOutline();
                    // The minimum corners are aligned. An original minimum at (0.5,0.3,0) and a
                    // copy minimum at (-0.2,-0.1,0) give a move of (0.7,0.4,0).
                    ElementTransformUtils.MoveElement(RevitCentral.Data.Doc, duplicatedViewPort.Id,
                        new XYZ(
                            outlineForOriginalSheet.MinimumPoint.X - outlineForDuplicatedSheet.MinimumPoint.X,
                            outlineForOriginalSheet.MinimumPoint.Y - outlineForDuplicatedSheet.MinimumPoint.Y,
                            outlineForOriginalSheet.MinimumPoint.Z - outlineForDuplicatedSheet.MinimumPoint.Z)
                        );
                }
            }
            return viewPorts;
        }

        private ViewSheet CreateViewSheet(SheetCloneOptions options, ElementId titleBlock)
        {
            // titleBlock may be InvalidElementId when the source sheet has no title block and no
            // title block type was set in the options.
            ViewSheet newViewSheet = ViewSheet.Create(RevitCentral.Data.Doc, titleBlock);
            newViewSheet.SheetNumber = options.NamingProvider.GetSheetNumber(viewSheet.SheetNumber);
            newViewSheet.Name = options.NamingProvider.GetSheetName(viewSheet.Name);
            return newViewSheet;
        }

        /// <summary>
        /// Returns options.TitleBlock when ApplyTitleBlock is set. Otherwise it returns the type of
        /// the first title block instance owned by the source sheet, or InvalidElementId when there
        /// is none.
        /// </summary>
        private ElementId GetTitleBlock(SheetCloneOptions options)
        {
            ElementId titleBlock = null;
            if (options.ApplyTitleBlock)
            {
                titleBlock = options.TitleBlock;
            }
            else
            {
                titleBlock = new FilteredElementCollector(RevitCentral.Data.Doc)
                .OfClass(typeof(FamilyInstance))
                .OfCategory(BuiltInCategory.OST_TitleBlocks)
                .Cast<FamilyInstance>()
                .FirstOrDefault(q => q.OwnerViewId == viewSheet.Id)
                ?.GetTypeId() ?? ElementId.InvalidElementId;
            }
            return titleBlock;
        }

        private void ConfigureDuplicatedViewAccordingToType(
            SheetCloneOptions options,
            View originalView,
            View duplicatedViewInSheet)
        {
            // Renaming and template changes apply only to real duplicates. A legend that is reused
            // is left as it is, so the source legend is not changed.
            if (options.IncludeViews && duplicatedViewInSheet.Id != originalView.Id)
            {
                duplicatedViewInSheet.Name = options.NamingProvider.GetViewName(originalView.Name);
                if (options.ApplyTemplate)
                {
                    duplicatedViewInSheet.ApplyViewTemplateParameters(options.Template);
                    duplicatedViewInSheet.ViewTemplateId = options.Template.Id;
                }
                // The crop setting is copied after any template is applied, so the original's
                // value is the last one written.
                duplicatedViewInSheet.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION)
                    .Set(originalView.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION).AsInteger());
            }
        }

        /// <summary>
        /// With IncludeLegends set, a legend is returned as is and gets a second viewport on the
        /// new sheet. Other views, and legends when only IncludeViews is set, are duplicated with
        /// ViewDuplicationOptions. A null return means the view is skipped.
        /// </summary>
        private View DuplicateViewInSheet(SheetCloneOptions options, View originalView)
        {
            if (originalView.ViewType == ViewType.Legend && options.IncludeLegends)
            {
                return originalView;
            }
            if (options.IncludeViews)
            {
                return RevitCentral.Data.Doc.GetElement(originalView.Duplicate(options.ViewDuplicationOptions)) as View;
            }
            return null;
        }
    }
}
