/*
 * Extension methods that change a Revit sheet and hand back a Task that completes with a result
 * object. Clone runs its work through a helper that executes the delegate in Revit's context.
 * AddViews and AddGroups instead push an action onto a shared pipe and raise an external event, so
 * the caller's task finishes only when Revit runs that action. Each operation uses its own
 * transaction on the shared document. AddViews and AddGroups record per-item failures and
 * exceptions instead of throwing, so one bad view or group does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Autodesk.Revit.DB;

using Alreto.Common.RevitExtender;
using Alreto.Common.RevitExtender.Operations;
using Alreto.Common.RevitExtender.OperationsResults;

using Alreto.Common.RevitExtender.OperationsResults;

namespace Alreto.Common.RevitAPI.Extensions;

internal static class XViewSheet
{
    public static async Task<SheetCloningResult> Clone(this ViewSheet sheet, SheetCloneOptions options)
    {
        return await RevitContextUtilities.DoInRevitContextAsync<SheetCloningResult>(() =>
        {
            SheetCloningResult result;

            // Starts the transaction, passes it still open to the sheet operator, then commits. If
            // Clone throws, the using block disposes the started transaction without committing,
            // and Revit rolls its changes back.
            using (var transaction = new Transaction(RevitCentral.Data.Doc, TransactionNames.CloneSheetTransactionName))
            {
                transaction.Start();
                result = new ViewSheetOperator(sheet).Clone(options, transaction);
                transaction.Commit();
            }

            return result;
        });
    }

    public static Task<AddToSheetResult> AddViews(this ViewSheet sheet, IEnumerable<View> views)
    {
        // RunContinuationsAsynchronously stops awaiting code from running inline inside SetResult,
        // which is called on Revit's thread while the transaction's using block is still open.
        var source = new TaskCompletionSource<AddToSheetResult>(TaskCreationOptions.RunContinuationsAsynchronously);

        // Nothing in this delegate runs during the call to AddViews; it runs later, when the
        // external event fires.
        Action action = () =>
        {
            var exceptions = new List<Exception>();
            var result = new AddToSheetResult
            {
                AddedSchedules = new List<(View, ScheduleSheetInstance)>(),
                AddedViews = new List<(View, Viewport)>(),
                FailedViews = new List<View>(),
                FailedSchedules = new List<View>()
            };

            using (var transaction = new Transaction(RevitCentral.Data.Doc, "Adding views to " + sheet.Name))
            {
                transaction.Start();

                try
                {
                    // ToList enumerates the source once, inside the transaction, so a lazy
                    // sequence is not re-read.
                    foreach (var view in views.ToList())
                    {
                        // Schedules go through ScheduleSheetInstance rather than Viewport. Both
                        // kinds are placed at the origin, since new XYZ() is (0,0,0). A null view
                        // is skipped without being recorded anywhere.
                        if (view is ViewSchedule)
                        {
                            try
                            {
                                result.AddedSchedules.Add((view, ScheduleSheetInstance.Create(RevitCentral.Data.Doc, sheet.Id, view.Id, new XYZ())));
                            }
                            catch (Exception ex)
                            {
                                result.FailedSchedules.Add(view);
                                exceptions.Add(ex);
                            }
                        }
                        else if (view != null)
                        {
                            try
                            {
                                Viewport? viewport;

                                // If CanAddViewToSheet is false or Create returns null, the view
                                // counts as failed with no exception, so FailedViews can hold more
                                // entries than the exception list.
                                if (Viewport.CanAddViewToSheet(RevitCentral.Data.Doc, sheet.Id, view.Id)
                                    && (viewport = Viewport.Create(RevitCentral.Data.Doc, sheet.Id, view.Id, new XYZ())) != null)
                                {
                                    result.AddedViews.Add((view, viewport));
                                }
                                else
                                {
                                    result.FailedViews.Add(view);
                                }
                            }
                            catch (Exception ex)
                            {
                                result.FailedViews.Add(view);
                                exceptions.Add(ex);
                            }
                        }
                    }

                    // Commit is reached only if the loop finishes. An exception escaping the loop
                    // skips it, and disposing the started transaction then rolls back every
                    // placement already made.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
                finally
                {
                    // Always set, even when nothing failed; it is then an AggregateException over
                    // an empty list, so callers check InnerExceptions rather than null.
                    result.Exception = new AggregateException(exceptions);
                    // OperationSucceeded counts only recorded failures, so it can be true while Exception
                    // holds a commit error.
                    result.OperationSucceeded = result.FailedViews.Count + result.FailedSchedules.Count == 0;
                    // Because this runs in finally, the returned task completes even when Commit
                    // throws; otherwise the caller's await would never finish.
                    source.SetResult(result);
                }
            }
        };

        // The action is queued before Raise, so it is already in the pipe when the event is
        // signalled.
        RevitCentral.Data.RequestHandler.FunctionPipe.Add(action);
        RevitCentral.Data.ExternalEvent.Raise();

        // Returned at once, before any view is placed; it completes only after Revit runs the
        // queued action.
        return source.Task;
    }

    /// <summary>
    /// Follows the same flow as AddViews, but for group types. The view and schedule lists are
    /// created empty and stay empty; only the group lists are filled.
    /// </summary>
    public static Task<AddToSheetResult> AddGroups(this ViewSheet sheet, IEnumerable<GroupType> groupTypes)
    {
        var source = new TaskCompletionSource<AddToSheetResult>(TaskCreationOptions.RunContinuationsAsynchronously);

        Action action = () =>
        {
            var exceptions = new List<Exception>();
            var result = new AddToSheetResult
            {
                AddedSchedules = new List<(View, ScheduleSheetInstance)>(),
                AddedViews = new List<(View, Viewport)>(),
                FailedViews = new List<View>(),
                FailedSchedules = new List<View>(),
                AddedGroups = new List<(GroupType, Group)>(),
                FailedGroupTypes = new List<GroupType>()
            };

            // The active view is remembered and the sheet activated before the transaction starts.
            // Activation happens outside the transaction.
            var previousView = RevitCentral.Data.Doc.ActiveView;
            XViews.Activate(sheet);

            using (var transaction = new Transaction(RevitCentral.Data.Doc, "Adding groups to " + sheet.Name))
            {
                transaction.Start();

                try
                {
                    foreach (var groupType in groupTypes.ToList())
                    {
                        try
                        {
                            // Each group is placed at the origin. A failure records the group type
                            // and its exception, then moves on to the next type.
                            var group = RevitCentral.Data.Doc.Create.PlaceGroup(new XYZ(), groupType);
                            result.AddedGroups.Add((groupType, group));
                        }
                        catch (Exception ex)
                        {
                            exceptions.Add(ex);
                            result.FailedGroupTypes.Add(groupType);
                        }
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
                finally
                {
                    result.Exception = new AggregateException(exceptions);
                    // Only FailedGroupTypes can be non-empty here, so a commit error alone still
                    // leaves this true.
                    result.OperationSucceeded = result.FailedViews.Count + result.FailedSchedules.Count + result.FailedGroupTypes.Count == 0;
                    source.SetResult(result);
                }
            }

            // Runs after the transaction is disposed, restoring the view that was active before.
            XViews.Activate(previousView);
        };

        RevitCentral.Data.RequestHandler.FunctionPipe.Add(action);
        RevitCentral.Data.ExternalEvent.Raise();

        return source.Task;
    }
}
