/*
 * Wraps four caller-supplied callbacks as a progress service, for activation, deactivation,
 * enabling cancellation and reporting. Every reporter it hands out sends to the same report
 * callback.
 */
using System;

using Alreto.Common.WPFEssentials.Extendables;

namespace Alreto.Common.WPFEssentials.Services;
internal class GenericProgressService : IProgressService
{
    private readonly Action _activateAction;
    private readonly Action _deactivateAction;
    private readonly Action _makeCancellable;
    private readonly Action<UpdatableProgress> _reportAction;

    public GenericProgressService(Action activateAction, Action deactivateAction, Action makeCancellable, Action<UpdatableProgress> reportAction)
    {
        _activateAction = activateAction;
        _deactivateAction = deactivateAction;
        _reportAction = reportAction;
        _makeCancellable = makeCancellable;
    }

    public event EventHandler? Closed;

    public bool CanCancel { get; set; }

    public void Activate()
    {
        _activateAction?.Invoke();
    }

    public void Deactivate()
    {
        // Closed fires before the deactivate callback. CanCancel is reset afterwards, so
        // MakeCancellable does nothing until CanCancel is set again.
        Closed?.Invoke(this, EventArgs.Empty);

        _deactivateAction?.Invoke();

        CanCancel = false;
    }

    /// <summary>
    /// Each call builds a fresh reporter with no combined reporters.
    /// </summary>
    public IProgressReporter GetReporter()
    {
        return new GenericProgressReporter(_reportAction);
    }

    public void MakeCancellable()
    {
        if (CanCancel)
        {
            _makeCancellable?.Invoke();
        }
    }
}
