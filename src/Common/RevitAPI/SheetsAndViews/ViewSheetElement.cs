/*
 * Wraps a Revit ViewSheet with its number, name, id and the content placed on it, and performs
 * sheet-level changes on Revit's API thread. Construction copies only simple fields.
 * InitializeContainingViews must then be called with the pre-built ViewElement lists to link
 * placed views, schedule instances and groups, marking each linked item IsPlaced. Create and
 * DeleteView do not touch the document directly: each queues a local function into
 * Data.RequestHandler.FunctionPipe, raises Data.ExternalEvent, and returns a Task. That Task
 * completes only after Revit runs the queued function and its transaction ends.
 */
using Autodesk.Revit.DB;
using Alreto.Common.RevitAPI.Extensions;
using Alreto.Common.RevitAPI.Extensions.OperationsResults;
using static Alreto.Common.RevitAPI.RevitCentral;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Alreto.Common.RevitAPI.SheetsAndViews
{
    internal class ViewSheetElement
    {
        #region Properties

        public ViewSheet NativeSheet
        {
            get => nativeSheet;
            private set => nativeSheet = value;
        }
        ViewSheet nativeSheet;
        public string Name { get; set; }
        public string Number { get; private set; }
        public ElementId Identifier { get; private set; }
        public List<ViewElement> ContainingViews { get; private set; }
        public List<Viewport> ViewPorts { get; private set; }
        public List<ScheduleSheetInstance> Schedules { get; private set; }
        public List<Group> Groups { get; private set; }
        #endregion

        #region Constructor
        /// <summary>
        /// The lists start empty and InitializeContainingViews only appends to them, so each call
        /// adds its matches again.
        /// </summary>
        public ViewSheetElement(ViewSheet sheet)
        {
            NativeSheet = sheet;
            ContainingViews = new List<ViewElement>();
            Groups = new List<Group>();
            ViewPorts = new List<Viewport>();
            Schedules = new List<ScheduleSheetInstance>();

            // Initialize Properties
            InitiateProperties();
        }
        /// <summary>
        /// Without titleBlockID the sheet is created with InvalidElementId, that is, without a
        /// title block. With a placeHolder, that sheet is replaced by the new one, which takes over
        /// its name and number.
        /// </summary>
        public static Task<ViewSheet> Create(ElementId titleBlockID = null, ViewSheet placeHolder = null)
        {
            var taskResult = new TaskCompletionSource<ViewSheet>();
            ViewSheet sheet = null;
            void Vaction()
            {
                try
                {
                    using (Transaction tr = new Transaction(Data.Doc, "Create Sheet"))
                    {
                        tr.Start();
                        // Create a new sheet
                        sheet = ViewSheet.Create(Data.Doc, titleBlockID ?? ElementId.InvalidElementId);
                        if (placeHolder == null) { sheet.Name = "unnamed"; }
                        else
                        {
                            var placeholderName = placeHolder.Name;
                            var placeHolderNumber = placeHolder.SheetNumber;
                            // The placeholder is deleted before its number is assigned, because
                            // Revit sheet numbers must be unique within the document.
                            Data.Doc.Delete(placeHolder.Id);
                            sheet.Name = placeholderName;
                            sheet.SheetNumber = placeHolderNumber;
                        }

                        tr.Commit();
                        // Any exception from the transaction or the assignments faults the
                        // returned task with that exception instead.
                        taskResult.SetResult(sheet);
                    }
                }
                catch (Exception e)
                {
                    taskResult.SetException(e);
                }
            };
            // The function runs later, when Revit handles the external event, so the task returned
            // here is still pending.
            Data.RequestHandler.FunctionPipe.Add(Vaction);
            Data.ExternalEvent.Raise();
            return taskResult.Task;
        }
        #endregion


        #region Private methods
        // Responsible to collect simple properties for better performance !
        private void InitiateProperties()
        {
            Name = nativeSheet.Name;
            Number = nativeSheet.SheetNumber;
            Identifier = nativeSheet.Id;
        }

        #endregion

        #region Set Up
        public void InitializeContainingViews(List<ViewElement> views, List<ViewElement> scheduleViews, List<ViewElement> groupItems)
        {
            // Resolves the viewports once, so each placed view below can be paired with the
            // viewport that shows it.
            var viewIds = nativeSheet.GetAllPlacedViews();
            var viewports = nativeSheet.GetAllViewports().Select(vpId => Data.Doc.GetElement(vpId)).Cast<Viewport>().ToList();
            // Set the views that have been already paced insode this sheet
            // These are our main content views

            foreach (var view in views)
            {
                // A view is matched by its id among the sheet's placed views. The viewport lookup
                // uses FirstOrDefault, so ViewPorts can receive null if no viewport shows that
                // view.
                if (viewIds.Contains(view.Identifier))
                {
                    ContainingViews.Add(view);
                    view.IsPlaced = true;
                    // Through viewports, get the displayed view on sheet
                    ViewPorts.Add(viewports.FirstOrDefault(vp => vp.ViewId == view.Identifier));
                }

            }
            // Set the schedule views from Sheets that have been already paced
            // These are our main content views
            foreach (var scheduleView in scheduleViews)
            {
                // Initialize the ContainedView and Schedule Instances
                if (scheduleView.SheetInstances == null) continue;
                // Only instances owned by this sheet count. A schedule placed twice on this sheet
                // is added to ContainingViews twice, once per instance.
                foreach (var sheetInstance in scheduleView.SheetInstances)
                {
                    if (sheetInstance.OwnerViewId == Identifier)
                    {
                        ContainingViews.Add(scheduleView);
                        scheduleView.IsPlaced = true;
                        Schedules.Add(sheetInstance);
                    }
                }
            }
            // The groups placed on this sheet are the ones it owns.
            Groups.AddRange(new FilteredElementCollector(Data.Doc)
                .OfClass(typeof(Group)).Cast<Group>().Where(g => g.OwnerViewId == Identifier));
            // Group items wrap GroupTypes, so each is matched against the group instances on this
            // sheet by type id. Two instances of one type add the item twice.
            foreach (var item in groupItems)
            {
                foreach (var gp in Groups.Where(gp => gp.GroupType.Id == item.Identifier))
                {
                    ContainingViews.Add(item);
                    item.IsPlaced = true;
                }
            }
        }
        #endregion

        #region Delete
        public Task<ElementsDeletionResult> Delete()
            => nativeSheet.Delete();
        /// <summary>
        /// Tries removal in a fixed order: a schedule instance if the element has SheetInstances,
        /// then a viewport showing the element, then a group instance. The first applicable branch
        /// decides the outcome. The task gives true only when something was removed and the
        /// transaction committed; any exception gives false rather than a faulted task.
        /// </summary>
        public Task<bool> DeleteView(ViewElement element)
        {
            // RunContinuationsAsynchronously keeps code awaiting this task from running inline on
            // Revit's thread inside this callback when the result is set.
            var deletionResult = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            void Vaction()
            {
                bool deleted = false;
                try
                {
                    using (Transaction tr = new Transaction(Data.Doc, $"Deleting {element.Name} from {NativeSheet.Name}"))
                    {
                        tr.Start();
                        Viewport vp = null;
                        // Any element with a non-null SheetInstances takes this branch. If none of
                        // its instances belongs to this sheet, instance is null, instance.Id
                        // throws, and the catch reports false.
                        if (element.SheetInstances != null)
                        {
                            // If element is schedule ( schedule or note) get its sheeduleInstance
                            var instance = element.SheetInstances.FirstOrDefault(sheet => sheet.OwnerViewId == NativeSheet.Id);
                            // Delete It !
                            Data.Doc.Delete(instance.Id);
                            // The deleted instance is also dropped from the element's list, so the
                            // list keeps matching the document.
                            element.SheetInstances.Remove(instance);
                            deleted = true;
                        }

                        else if ((vp = nativeSheet.GetAllViewports().Select(vid => Data.Doc.GetElement(vid)).Cast<Viewport>()
                            .FirstOrDefault(viewport => viewport.ViewId.Equals(element.Identifier))) != null)
                        {
                            NativeSheet.DeleteViewport(vp);
                            deleted = true;

                        }
                        else if (element.IsGroup())
                        {
                            // Only the first group on this sheet of the element's type is deleted,
                            // so each call removes one instance.
                            var gp = Groups.FirstOrDefault(g => g.GroupType.Id == element.NativeElement.Id);
                            if (gp != null)
                            {
                                Data.Doc.Delete(gp.Id);
                                deleted = true;
                            }
                            else
                            {
                                deleted = false;
                            }
                        }
                        else
                        {
                            deleted = false;
                        }
                        // The result is set only once the commit is known, so a deletion that is
                        // not committed yields false.
                        deletionResult.SetResult(tr.Commit() == TransactionStatus.Committed && deleted);
                    }
                }
                catch (Exception)
                {
                    // The transaction is disposed without commit when an exception escapes, so the
                    // document changes are rolled back along with the false result.
                    deletionResult.SetResult(false);
                }
            };
            // Same queue-and-raise pattern as Create: the deletion runs when Revit handles the
            // event, and the task completes then.
            Data.RequestHandler.FunctionPipe.Add(Vaction);
            Data.ExternalEvent.Raise();
            return deletionResult.Task;
        }

        #endregion
    }
}
