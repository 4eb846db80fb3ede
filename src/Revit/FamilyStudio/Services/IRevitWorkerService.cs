/*
 * Extends the worker service with overloads that run work in the Revit context, matching DoWork's
 * signatures: an async function, a minimizable flag and the progress services to notify.
 */
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.RevitLayer;

namespace Alreto.Revit.FamilyStudio.Services
{
    public interface IRevitWorkerService: IWorkerService
    {
        Task DoWorkInRevitContext(
            Func<Task> function,
            bool minimizableWork = false,
            params IProgressService[] notifiableProgress);

        Task<TReturn> DoWorkInRevitContext<TReturn>(
            Func<Task<TReturn>> function,
            bool minimizableWork = false,
            params IProgressService[] notifiableProgress);
    }
}
