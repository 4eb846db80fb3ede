using System;
using System.Linq;
using System.Threading.Tasks;

using Alreto.Common.WPFEssentials.Dialogs.Services;

namespace Alreto.Common.WPFEssentials.Services;


/// <summary>
/// Runs async work with optional window minimizing and progress activation; a failure restores
/// both and is passed on to the caller.
/// </summary>
internal class GenericWorkerService : IWorkerService
{
    protected readonly IWindowService? _windowService;

    public GenericWorkerService(IWindowService? windowService)
    {
        _windowService = windowService;
    }

    public GenericWorkerService()
    {
    }

    public virtual async Task DoWork(Func<Task> function, bool minimizableWork = false, params IProgressService[] notifiableProgress)
    {
        try
        {
            if (minimizableWork)
            {
                _windowService?.Minimize();
            }

            // All is used only for its side effects; the lambda always returns true, so every
            // service is visited.
            notifiableProgress.All(
                p =>
                {
                    p.Activate();
                    p.MakeCancellable();
                    return true;
                }
            );

            // If the function throws, finally still deactivates the progress and brings the
            // window back, and the exception passes on.
            await function();
        }
        finally
        {
            notifiableProgress.All(
                p =>
                {
                    p.Deactivate();
                    return true;
                }
            );

            if (minimizableWork)
            {
                _windowService?.BringBack();
            }
        }
    }

    /// <summary>
    /// When the function or any callback throws, the exception is passed on after the progress and
    /// window are restored.
    /// </summary>
    public virtual async Task<TReturn?> DoWork<TReturn>(Func<Task<TReturn>> function, bool minimizableWork = false, params IProgressService[] notifiableProgress)
    {
        try
        {
            if (minimizableWork)
            {
                _windowService?.Minimize();
            }

            notifiableProgress.All(
               p =>
               {
                   p.Activate();
                   p.MakeCancellable();
                   return true;
               }
            );

            return await function();
        }
        finally
        {
            notifiableProgress.All(
                p =>
                {
                    p.Deactivate();
                    return true;
                }
            );

            if (minimizableWork)
            {
                _windowService?.BringBack();
            }
        }
    }
}
