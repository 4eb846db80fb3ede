using System;
using System.Threading.Tasks;
using Alreto.Common.RevitAPI;
using Alreto.Common.RevitExtender.OperationsResults;
using Autodesk.Revit.DB;

namespace Alreto.Common.RevitExtender
{
    /// <summary>
    /// Runs work in Revit's API context. The asynchronous forms queue the work on the request
    /// handler's pipe and raise the external event, as XElement.Rename does by hand; the synchronous
    /// forms are for code that already runs in that context. A failure comes back as a result with
    /// OperationSucceeded false and the exception, never as a thrown exception.
    /// </summary>
    internal static class RevitContextUtilities
    {
        public static Task<T> DoInRevitContextAsync<T>(Func<T> func) where T : IDoableOperationResult, new()
        {
            return Enqueue(() => DoFunction(func));
        }

        public static Task<T> DoInRevitContextWithTransactionAsync<T>(Func<T> func, Document doc, string transactionName) where T : IDoableOperationResult, new()
        {
            return Enqueue(() => DoWithTransaction(func, doc, transactionName));
        }

        public static T DoFunction<T>(Func<T> func) where T : IDoableOperationResult, new()
        {
            try
            {
                return func();
            }
            catch (Exception e)
            {
                return Failed<T>(e);
            }
        }

        /// <summary>
        /// Commits when the work succeeds and rolls it back when it reports failure or throws.
        /// </summary>
        public static T DoWithTransaction<T>(Func<T> func, Document doc, string transactionName) where T : IDoableOperationResult, new()
        {
            using var transaction = new Transaction(doc, transactionName);
            try
            {
                transaction.Start();
                var result = func();
                if (result is not null && result.OperationSucceeded)
                    transaction.Commit();
                else
                    transaction.RollBack();
                return result;
            }
            catch (Exception e)
            {
                if (transaction.HasStarted() && !transaction.HasEnded())
                    transaction.RollBack();
                return Failed<T>(e);
            }
        }

        private static Task<T> Enqueue<T>(Func<T> work)
        {
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Added under the lock the handler takes its pipe's work under, so no work is added
            // while a run is taking it.
            lock (RevitRequestHandler.objLock)
                RevitCentral.Data.RequestHandler.FunctionPipe.Add(() => completion.TrySetResult(work()));
            RevitCentral.Data.ExternalEvent.Raise();
            return completion.Task;
        }

        private static T Failed<T>(Exception e) where T : IDoableOperationResult, new()
        {
            return new T { OperationSucceeded = false, Exception = e as AggregateException ?? new AggregateException(e) };
        }
    }
}
