using System.Collections.ObjectModel;
using Alreto.Common.Utilities.CommonServices;
using Alreto.Common.Utilities.CommonServices.License;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.AggregatedEvents;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;
using Alreto.Revit.FamilyStudio.Services.Filtration.Families;
using Alreto.Revit.FamilyStudio.Services.Settings;
using Alreto.Revit.FamilyStudio.ViewModels;
using Alreto.Revit.FamilyStudio.ViewModels.CriteriaViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;

namespace FamilyStudio.Tests;

public class MainViewModelTests
{
    private sealed class RecordingDialogService : IDialogService
    {
        public readonly List<ObservableObject> Opened = new();
        public event EventHandler Closed;
        public Task<DialogResults> OpenDialogAsync(ObservableObject viewModel)
        {
            Opened.Add(viewModel);
            return Task.FromResult(DialogResults.Cancel);
        }
    }

    private sealed class NoFamilies : IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>
    {
        public ObservableCollection<FamilyViewModel> NotifiableObject { get; set; } = new();
        public event EventHandler<ObservableCollection<FamilyViewModel>> NotifiableObjectChanged;
        public void InitializeNotifiableObject() { }
        public void Pause() { }
        public void Unpause() { }
    }

    private readonly GenericProgressServiceLocator _locator = new();
    private readonly EventAggregator _aggregator = new();
    private readonly RecordingDialogService _dialogs = new();
    private readonly MainViewModel _main;

    public MainViewModelTests()
    {
        new RevitSession();
        var families = new NoFamilies();
        var selection = new SelectionService();
        var license = new QLMFamilyStudioLicenseService(new QLMLicenseService());
        var stringFilter = new CaseInsensitiveStringFilter();
        var search = new SearchViewModel(_aggregator, stringFilter, license,
            new FiltrationViewModel(_aggregator, new FiltrationServiceFamily(stringFilter), selection, families));
        _main = new MainViewModel(null, null, null, _locator, null, new LoggerConfiguration().CreateLogger(), license, _aggregator,
            _dialogs, null, families, selection, new RevitStateNotifyingService(), null, null, null, search);
    }

    [Fact]
    public void TheMainWindowsProgressAndCancelAreRegisteredUnderItsType()
    {
        var progress = _locator.GetProgressService(typeof(MainViewModel));

        progress.Activate();
        Assert.True(_main.ProgressVM.IsVisible);
        _main.CancelCommand.Execute(null);

        Assert.True(_locator.GetCancellationService(typeof(MainViewModel)).IsCancellationRequested());
        Assert.False(_main.ProgressVM.IsVisible);
    }

    [Fact]
    public void SearchEventsSetTheStateAndADemoRequestOpensTheOutOfLicenceDialog()
    {
        _aggregator.RaiseEvent(new SearchAppliedEvent { SearchViewModel = _main.SearchViewModel, State = MainViewModelState.Active });
        Assert.Equal(MainViewModelState.Active, _main.State);

        _main.SearchViewModel.SearchClause = "door";
        _aggregator.RaiseEvent(new ReturnToHomeEvent { SearchViewModel = _main.SearchViewModel, State = MainViewModelState.Intro });
        Assert.Equal(MainViewModelState.Intro, _main.State);
        Assert.Equal(string.Empty, _main.SearchViewModel.SearchClause);

        _aggregator.RaiseEvent(new CountNotifiedEvent());
        Assert.Equal(FilterationInfoModes.NoSearchClause, _main.InfoMode);

        _aggregator.RaiseEvent(new RequestDemoScreenEvent { SearchViewModel = _main.SearchViewModel, OutOfDemoMode = OutOfDemoMode.AllOutOfDemo });
        Assert.IsType<OutOfLicenseViewModel>(Assert.Single(_dialogs.Opened));
    }

    [Fact]
    public void ThePageSwitchIsKeptInTheSettings()
    {
        _main.IsDetailedView = !ApplicationSettings.Current.IsDetailedView;
        var chosen = _main.IsDetailedView;

        ApplicationSettings.Current.Load();

        Assert.Equal(chosen, ApplicationSettings.Current.IsDetailedView);
        Assert.Equal(chosen, MainViewModel.IsDetailViewMode);
    }
}
