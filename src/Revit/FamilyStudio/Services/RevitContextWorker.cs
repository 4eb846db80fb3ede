/*
 * Wraps an asynchronous delegate so that progress services are activated and made cancellable
 * before it runs and deactivated afterwards, while the base class's window service can minimise
 * the window during the work and bring it back at the end. After the delegate completes,
 * CheckRevitPipeLine on the active UI document is awaited before progress is cleared. The generic
 * overload does the same but hands back the delegate's result.
 */
using static Alreto.Common.RevitAPI.RevitCentral;
using Alreto.Common.RevitExtender.Alreto.Common.RevitAPI.Extensions;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.Services;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Alreto.Revit.FamilyStudio.Services
{
    internal class RevitContextWorker : GenericWorkerService, IRevitWorkerService
    {
        public RevitContextWorker(IWindowService windowService) : base(windowService)
        {

        }

        /// <summary>
        /// Runs work with progress shown and the main window optionally minimised; an exception
        /// is passed on to the caller once the progress and window are restored.
        /// </summary>
        public async Task DoWorkInRevitContext(Func<Task> function, bool minimizableWork = false, params IProgressService[] notifiableProgress)
        {
            try
            {
                if (minimizableWork)
                {
                    _windowService?.Minimize();
                }

                // All with a predicate that always returns true serves only to visit every
                // progress service in order; when no services are passed, nothing is called.
                notifiableProgress.All(p =>
                {
                    p.Activate();
                    p.MakeCancellable();
                    return true;
                });

                await function.Invoke();

                // This is awaited before deactivation, so progress stays shown until the check
                // finishes.
                await Data.UiDoc.CheckRevitPipeLine();

                notifiableProgress.All(p =>
                {
                    p.Deactivate();
                    return true;
                });

                if (minimizableWork)
                {
                    _windowService?.BringBack();
                }
            }
            catch (Exception)
            {
                notifiableProgress.All(p =>
                {
                    p.Deactivate();
                    return true;
                });


                // The window is brought back even when minimizableWork was false, then the caught
                // exception is rethrown with its original stack trace.
                _windowService?.BringBack();

                throw;
            }
        }

        public async Task<TReturn> DoWorkInRevitContext<TReturn>(Func<Task<TReturn>> function, bool minimizableWork = false, params IProgressService[] notifiableProgress)
        {
            try
            {
                if (minimizableWork)
                {
                    _windowService?.Minimize();
                }

                notifiableProgress.All(p =>
                {
                    p.Activate();
                    p.MakeCancellable();
                    return true;
                });

                var result = await function.Invoke();

                await Data.UiDoc.CheckRevitPipeLine();

                notifiableProgress.All(p =>
                {
                    p.Deactivate();
                    return true;
                });

                // Unlike the non-generic overload, this restores the window regardless of
                // minimizableWork.
                _windowService?.BringBack();

                return result;
            }
            catch (Exception)
            {
                notifiableProgress.All(p =>
                {
                    p.Deactivate();
                    return true;
                });


                _windowService?.BringBack();
            }

            // Reached only after an exception was caught, so a failure yields default(TReturn),
            // for example null for a reference type or 0 for int, instead of propagating to the
            // caller.
            return default(TReturn);
        }
    }
}
