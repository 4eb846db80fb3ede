/*
 * Builds the add-in's services after a Revit session exists and resolves MainViewModel, which
 * registers the main window's progress and cancellation services in the locator under
 * typeof(MainViewModel). Each test drives those services, the worker service or aggregated events.
 * It then reads the effect on ProgressVM, State, InfoMode, the search clause, the recorded dialogs
 * or the application settings.
 */
using System.Threading;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.AggregatedEvents;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.Services.Settings;
using Alreto.Revit.FamilyStudio.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace FamilyStudio.Tests;

public class MainViewModelTests
{
    private readonly ServiceProvider _services;
    private readonly IProgressServiceLocator _locator;
    private readonly IEventAggregator _aggregator;
    private readonly MainViewModel _main;

    public MainViewModelTests()
    {
        // The session is only constructed, not kept, so that a session exists before the services
        // are built.
        new RevitSession();
        _services = AddInServices.Build();
        _locator = _services.GetRequiredService<IProgressServiceLocator>();
        _aggregator = _services.GetRequiredService<IEventAggregator>();
        _main = _services.GetRequiredService<MainViewModel>();
    }

    [Fact]
    public void TheMainWindowsProgressAndCancelAreRegisteredUnderItsType()
    {
        var progress = _locator.GetProgressService(typeof(MainViewModel));

        // Activating the registered service shows the main window's progress.
        progress.Activate();
        Assert.True(_main.ProgressVM.IsVisible);
        // Cancel both requests cancellation on the service registered for the same type and hides
        // the progress.
        _main.CancelCommand.Execute(null);

        Assert.True(_locator.GetCancellationService(typeof(MainViewModel)).IsCancellationRequested());
        Assert.False(_main.ProgressVM.IsVisible);
    }

    [Fact]
    public void ACountedReportAfterAnUncountedOneShowsTheCount()
    {
        // The reporter posts to the context it is made on, as to the UI thread; this one runs each post at once.
        SynchronizationContext.SetSynchronizationContext(new InlineContext());
        var reporter = _locator.GetProgressService(typeof(MainViewModel)).GetReporter();
        // The reporter has already taken InlineContext; clearing it keeps later code on this
        // thread off that context.
        SynchronizationContext.SetSynchronizationContext(null);

        // A report with only a status message makes the progress indeterminate. A report with a
        // name, a done count and a total switches it to a count, shown as "1 of 4 families".
        reporter.Report(new UpdatableProgress { StatusMessage = "Reading families" });
        Assert.True(_main.ProgressVM.IsIndeterminate);
        reporter.Report(new UpdatableProgress { UpdatableName = "families", UpdatablesDone = 1, UpdatableTotalCount = 4 });

        Assert.False(_main.ProgressVM.IsIndeterminate);
        Assert.Equal("1 of 4 families", _main.ProgressVM.StringValue);
    }

    [Fact]
    public async Task FailedWorkReachesTheCallerWithItsProgressHidden()
    {
        var worker = _services.GetRequiredService<IRevitWorkerService>();
        var progress = _locator.GetProgressService(typeof(MainViewModel));
        // Fail throws when called instead of returning a faulted task, so each worker method must
        // catch an exception raised while it starts the work.
        Task Fail() => throw new InvalidOperationException("The work failed.");

        await Assert.ThrowsAsync<InvalidOperationException>(() => worker.DoWorkInRevitContext(Fail, false, progress));
        await Assert.ThrowsAsync<InvalidOperationException>(() => worker.DoWork(Fail, false, progress));
        // The generic DoWork is checked with a function that throws as well.
        await Assert.ThrowsAsync<InvalidOperationException>(() => worker.DoWork<int>(() => throw new InvalidOperationException(), false, progress));

        // After each failure, the progress given to the work is hidden again.
        Assert.False(_main.ProgressVM.IsVisible);
    }

    [Fact]
    public void SearchEventsSetTheStateAndADemoRequestOpensTheOutOfLicenceDialog()
    {
        // SearchAppliedEvent sets the main view model's State to the one it carries.
        _aggregator.RaiseEvent(new SearchAppliedEvent { SearchViewModel = _main.SearchViewModel, State = MainViewModelState.Active });
        Assert.Equal(MainViewModelState.Active, _main.State);

        _main.SearchViewModel.SearchClause = "door";
        // Going home sets the Intro state and empties the clause set just before.
        _aggregator.RaiseEvent(new ReturnToHomeEvent { SearchViewModel = _main.SearchViewModel, State = MainViewModelState.Intro });
        Assert.Equal(MainViewModelState.Intro, _main.State);
        Assert.Equal(string.Empty, _main.SearchViewModel.SearchClause);

        _aggregator.RaiseEvent(new CountNotifiedEvent());
        // A count notice with no search clause gives the NoSearchClause info mode.
        Assert.Equal(FilterationInfoModes.NoSearchClause, _main.InfoMode);

        _aggregator.RaiseEvent(new RequestDemoScreenEvent { SearchViewModel = _main.SearchViewModel, OutOfDemoMode = OutOfDemoMode.AllOutOfDemo });
        // The demo request opens exactly one dialog, an OutOfLicenseViewModel.
        Assert.IsType<OutOfLicenseViewModel>(Assert.Single(_services.GetRequiredService<RecordedDialogs>().Opened));
    }

    [Fact]
    public void ThePageSwitchIsKeptInTheSettings()
    {
        // Toggling from the current setting makes a change whatever value was stored.
        _main.IsDetailedView = !ApplicationSettings.Current.IsDetailedView;
        var chosen = _main.IsDetailedView;

        // Reloading reads the value back, which shows it was saved; the static IsDetailViewMode
        // must agree with it.
        ApplicationSettings.Current.Load();

        Assert.Equal(chosen, ApplicationSettings.Current.IsDetailedView);
        Assert.Equal(chosen, MainViewModel.IsDetailViewMode);
    }
}

/// <summary>
/// Post calls the callback at once on the caller's thread, so each progress report is applied
/// before Report returns.
/// </summary>
internal sealed class InlineContext : SynchronizationContext
{
    public override void Post(SendOrPostCallback callback, object state) => callback(state);
}
