/*
 * Forwards each progress report to a callback through Progress<T>, then passes the same report
 * directly to every reporter combined into it.
 */
using System.Collections.Generic;

using Alreto.Common.WPFEssentials.Extendables;

using System;

namespace Alreto.Common.WPFEssentials.Services;
internal class GenericProgressReporter : IProgressReporter
{
    private readonly List<IProgressReporter> _progressReporters;
    private readonly Action<UpdatableProgress> _reportAction;
    private readonly IProgress<UpdatableProgress> _progress;

    public GenericProgressReporter(Action<UpdatableProgress> reportAction)
    {
        _progressReporters = new();
        _reportAction = reportAction;
        // Progress<T> captures the synchronization context of the constructing thread, so the
        // callback runs there, or on the thread pool if there is none.
        var progress = new Progress<UpdatableProgress>();
        progress.ProgressChanged += _progress_ProgressChanged;
        _progress = progress;
    }

    private void _progress_ProgressChanged(object? sender, UpdatableProgress e)
    {
        _reportAction?.Invoke(e);
    }

    /// <summary>
    /// Returns this, so calls can be chained.
    /// </summary>
    public IProgressReporter CombineWith(IProgressReporter progressReporter)
    {
        _progressReporters.Add(progressReporter);
        return this;
    }

    public IProgressReporter CombineWith(IEnumerable<IProgressReporter> progressReporters)
    {
        _progressReporters.AddRange(progressReporters);
        return this;
    }

    public void Report(UpdatableProgress updatableProgress)
    {
        _progress.Report(updatableProgress);

        // Combined reporters are called synchronously on the reporting thread, in the order they
        // were added; a reporter added twice gets each report twice.
        _progressReporters.ForEach(p => p.Report(updatableProgress));
    }
}
