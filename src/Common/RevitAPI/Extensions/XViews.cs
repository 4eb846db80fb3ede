/*
 * View helpers: activating and fitting a view, duplicating one or many views, and testing whether
 * a view shows only elements whose category has no visibility control. Every duplicate entry
 * point, async or not, wraps the same InternalDuplicate in a transaction through
 * RevitContextUtilities. Results record each created view next to its original.
 */
using Autodesk.Revit.DB;
using Alreto.Common.RevitExtender;
using Alreto.Common.RevitExtender.OperationsResults;
using RevitCentral.AdUsi.Revit;
using RevitCentral;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Alreto.Common.RevitAPI.Extensions
{
    internal static class XViews
    {
        public static void Activate(this View elem)
        {
            // The fit applies to the open UI view with this view's id, looked up after the view is
            // made active.
            RevitCentral.Data.UiDoc.ActiveView = elem;

            RevitCentral.Data.UiDoc.GetOpenUIViews().FirstOrDefault(uv => uv.ViewId == elem.Id).ZoomToFit();
        }

        public static Task<ElementDuplicationResult<View>> DuplicateAsync(this View view, ViewDuplicateOption duplicationOption = ViewDuplicateOption.Duplicate)
        {
            // The async forms go through DoInRevitContextWithTransactionAsync, while the
            // synchronous forms call DoWithTransaction directly.
            return RevitContextUtilities.DoInRevitContextWithTransactionAsync(() => { return InternalDuplicate(new List<View> { view }, duplicationOption); }, RevitCentral.Data.Doc, TransactionNames.ViewDuplicationTransactionName);
        }

        public static async Task<ElementDuplicationResult<View>> DuplicateAsync(this IEnumerable<View> views, ViewDuplicateOption duplicationOption = ViewDuplicateOption.Duplicate)
        {
            return await RevitContextUtilities.DoInRevitContextWithTransactionAsync(() => { return InternalDuplicate(views, duplicationOption); }, RevitCentral.Data.Doc, TransactionNames.ViewDuplicationTransactionName);
        }

        public static ElementDuplicationResult<View> Duplicate(this View view, ViewDuplicateOption duplicationOption = ViewDuplicateOption.Duplicate)
        {
            return RevitContextUtilities.DoWithTransaction(() => { return InternalDuplicate(new List<View> { view }, duplicationOption); }, Data.Doc, TransactionNames.ViewDuplicationTransactionName);
        }

        public static ElementDuplicationResult<View> Duplicate(this IEnumerable<View> views, ViewDuplicateOption duplicationOption = ViewDuplicateOption.Duplicate)
        {
            return RevitContextUtilities.DoWithTransaction(() => { return InternalDuplicate(views, duplicationOption); }, Data.Doc, TransactionNames.ViewDuplicationTransactionName);
        }

        /// <summary>
        /// A view whose duplication throws appears in neither DuplicatedItems nor
        /// FailedOriginalItems; it only lowers the count. OperationSucceeded needs one copy per
        /// input, counted by enumerating views again. An empty input gives 0 == 0 and so counts as
        /// success.
        /// </summary>
        static ElementDuplicationResult<View> InternalDuplicate(this IEnumerable<View> views, ViewDuplicateOption duplicationOption = ViewDuplicateOption.Duplicate)
        {
            ElementDuplicationResult<View> duplicationResult = new()
            {
                DuplicatedItems = new List<View>(),
                Exception = new AggregateException(),
                FailedOriginalItems = new List<View>(),
                PassedTuple = new List<(View, View)>()
            };

            List<Exception> exceptions = new();

            foreach (var view in views)
            {
                try
                {

                    DuplicateViewWithResult(duplicationOption, duplicationResult, view);

                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            duplicationResult.OperationSucceeded = duplicationResult.DuplicatedItems.Count == views.Count();


            return duplicationResult;
        }

        static View DuplicateViewWithResult(ViewDuplicateOption duplicationOption, ElementDuplicationResult<View> duplicationResult, View element)
        {
            // Duplicate returns an id, and GetElement turns it into the view. A null there marks
            // the original as failed.
            var createdViewId = element.Duplicate(duplicationOption);

            View createdView = Data.Doc.GetElement(createdViewId) as View;

            AddViewDuplicationResult(duplicationResult, createdView, element);
            return createdView;
        }

        static void AddViewDuplicationResult(ElementDuplicationResult<View> duplicationResult, View createdView, View element)
        {
            if (createdView is null)
            {
                duplicationResult.FailedOriginalItems.Add(element);
                return;
            }

            duplicationResult.DuplicatedItems.Add(createdView);
            duplicationResult.PassedTuple.Add((element, createdView));
        }

        public static bool IsEmpty(this View view)
        {
            using (FilteredElementCollector collector = new(Data.Doc, view.Id))
            {
                // True when every element collected in the view has a category that does not allow
                // visibility control there. An element with no category makes it false, and a view
                // where nothing is collected counts as empty.
                return collector.All(element => element.Category != null && element.Category.get_AllowsVisibilityControl(view) is false);
            }
        }
    }
}
