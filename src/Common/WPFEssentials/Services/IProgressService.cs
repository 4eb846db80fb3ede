/*
 * Progress and cancellation contracts. An IProgressReporter receives UpdatableProgress reports and
 * can be combined with one or many other reporters into a single reporter. An IProgressService
 * hands out a reporter and adds activation, cancellability and a Closed event.
 * IProgressServiceLocator keys services by Type; its create and remove calls return a bool, and
 * its getters return nullable services.
 */
using Alreto.Common.WPFEssentials.Cancellation;
using Alreto.Common.WPFEssentials.Extendables;
using System;
using System.Collections.Generic;

namespace Alreto.Common.WPFEssentials.Services
{
    public interface IProgressReporter
    {
        IProgressReporter CombineWith(IProgressReporter progressReporter);

        IProgressReporter CombineWith(IEnumerable<IProgressReporter> progressReporters);

        void Report(UpdatableProgress updatableProgress);
    }

    public interface IProgressService
    {
        event EventHandler? Closed;

        bool CanCancel { get; set; }

        IProgressReporter GetReporter();

        void Activate();

        void MakeCancellable();

        void Deactivate();
    }


    public interface IProgressServiceLocator
    {
        /// <summary>
        /// Builds a progress service from caller-supplied callbacks for activating, deactivating,
        /// making it cancellable and reporting progress.
        /// </summary>
        bool CreateProgressService(
            Type t,
            Action activateAction,
            Action deactivateAction,
            Action makeCancellable,
            Action<UpdatableProgress> reportAction);

        bool CreateCancellationService(Type t);

        bool RemoveProgressService(Type t);

        bool RemoveCancellationService(Type t);

        IProgressService? GetProgressService(Type t);

        ICancellationService? GetCancellationService(Type t);
    }
}
