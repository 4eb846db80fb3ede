/*
 * Holds the main window's state and answers the events other view models raise. Aggregated events
 * drive the state: a search or a return home sets State, a count notice rebuilds the "N families
 * found" text, and a tag change re-runs a shown search. Selecting a family loads its tags and
 * thumbnail state, and an empty Revit model closes the window. The commands mostly open dialogs,
 * passing on the settings, database and configuration services this class holds. Event
 * subscriptions made in the constructor are removed in OnDispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Alreto.Common.Utilities.CommonServices.License;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.AggregatedEvents;
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.FamilyStudio.Persistence.DB;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.Services.Settings;
using Alreto.Revit.FamilyStudio.Services.SharedSettingsFile;
using Serilog;

namespace Alreto.Revit.FamilyStudio.ViewModels
{
    /// <summary>
    /// The main window's view model: the search and its state, the selected family, the switch
    /// between the families page and the views page, the main progress bar and the dialogs that
    /// the main window opens.
    /// </summary>
    public class MainViewModel : ProgressableObject,
        ICanHandle<SearchAppliedEvent>,
        ICanHandle<ReturnToHomeEvent>,
        ICanHandle<RequestDemoScreenEvent>,
        ICanHandle<CountNotifiedEvent>,
        ICanHandle<TagsChangedEvent>
    {
        /// <summary>
        /// Used only to build the batch-loading and shared-library dialogs; this class reads
        /// nothing from it.
        /// </summary>
        private readonly SharedSettingService _sharedSettingService;
        private readonly ILogger _logger;
        private readonly ILicenseService _licenseService;
        private readonly IDialogService _dialogService;
        private readonly IPropertyNotifyingService<ObservableCollection<FamilyViewModel>> _familyNotifier;
        private readonly IPropertyNotifyingService<RevitState> _revitStateNotifier;
        /// <summary>
        /// Only handed on to the dialogs that browse or point to shared libraries.
        /// </summary>
        private readonly IDatabaseManager<(List<IFamily>, List<IFamily>, List<IFamily>), object> _databaseManager;
        private readonly IConfigurationManager _configurationManager;

        private MainViewModelState _state;
        private bool _isDetailedView;
        private FilterationInfoModes _infoMode;
        private string _searchResult;

        public MainViewModel(SharedSettingService sharedSettingService,
            IWindowService windowService,
            IDispatcherService dispatcherService,
            IProgressServiceLocator progressServiceLocator,
            IRevitWorkerService revitWorkerService,
            ILogger logger,
            ILicenseService licenseService,
            IEventAggregator eventAggregator,
            IDialogService dialogService,
            IRevitDataProvidingService revitDataProvidingService,
            IPropertyNotifyingService<ObservableCollection<FamilyViewModel>> familyNotifier,
            ISelectionService<FamilyViewModel> selectionService,
            IPropertyNotifyingService<RevitState> revitStateNotifier,
            IFamilyManagementService familyManagementService,
            IDatabaseManager<(List<IFamily>, List<IFamily>, List<IFamily>), object> databaseManager,
            IConfigurationManager configurationManager,
            SearchViewModel searchViewModel)
            : base(eventAggregator, windowService, dispatcherService, progressServiceLocator)
        {
            _sharedSettingService = sharedSettingService;
            _logger = logger;
            _licenseService = licenseService;
            _dialogService = dialogService;
            _familyNotifier = familyNotifier;
            _revitStateNotifier = revitStateNotifier;
            _databaseManager = databaseManager;
            _configurationManager = configurationManager;
            SearchViewModel = searchViewModel;
            SelectionService = selectionService;

            // The static page flag starts from the saved setting, so the window opens on the page
            // last used.
            _isDetailedView = ApplicationSettings.Current.IsDetailedView;
            IsDetailViewMode = _isDetailedView;

            // Both handlers are detached in OnDispose; without that, the services would keep this
            // view model alive and keep calling it.
            SelectionService.SelectionChanged += SelectionServiceOnSelectionChanged;
            _revitStateNotifier.NotifiableObjectChanged += RevitStateNotifierOnNotifiableObjectChanged;

            BrowseAllCommand = new RelayCommand(BrowseAll);
            CancelCommand = new RelayCommand(Cancel);
            ShowFoldersToSearchCommand = new RelayCommand(ShowFoldersToSearch);
            BatchLoadCommand = new RelayCommand(BatchLoad);
            ShowSharedLibrariesCommand = new RelayCommand(ShowSharedLibraries);
            AboutCommand = new RelayCommand(ShowAbout);
            ColumnsReorderedCommand = new RelayCommand<string[]>(ColumnsReordered);

            // Registers this object for the events it declares through ICanHandle; the Handle
            // methods below depend on that.
            SubscribeToEventSystem();
        }

        /// <summary>
        /// The page the main window shows, kept between sessions: false for families, true for
        /// views. The window navigates when this changes.
        /// </summary>
        public static bool IsDetailViewMode { get; private set; }

        public SearchViewModel SearchViewModel { get; }

        public ISelectionService<FamilyViewModel> SelectionService { get; }

        public MainViewModelState State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        public bool IsDetailedView
        {
            get => _isDetailedView;
            set
            {
                // SetProperty returns false when the value is unchanged, so re-setting the same
                // page writes no setting and touches no static flag.
                if (!SetProperty(ref _isDetailedView, value)) return;
                IsDetailViewMode = value;
                // The settings save is not awaited, so the setter returns at once.
                _ = ApplicationSettings.Current.UpdateProperty(SettingType.IsDetailedView, value);
            }
        }

        /// <summary>
        /// Set before a question is asked from the Revit side, so that the main window is in front
        /// of it.
        /// </summary>
        public bool WindowFocusRequested
        {
            // The getter is always false and no change is raised, so a binding can set true again
            // and again, and each set brings the window forward; setting false does nothing.
            get => false;
            set
            {
                if (value) _windowService?.BringBack();
            }
        }

        public FilterationInfoModes InfoMode
        {
            get => _infoMode;
            set => SetProperty(ref _infoMode, value);
        }

        /// <summary>
        /// The count of families the search found, as the search bar shows it.
        /// </summary>
        public string SearchResult
        {
            get => _searchResult;
            set => SetProperty(ref _searchResult, value);
        }

        public ICommand BrowseAllCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand ShowFoldersToSearchCommand { get; }
        public ICommand BatchLoadCommand { get; }
        public ICommand ShowSharedLibrariesCommand { get; }
        public ICommand AboutCommand { get; }
        public ICommand ColumnsReorderedCommand { get; }

        public void Handle(SearchAppliedEvent @event)
        {
            State = @event.State;
        }

        public void Handle(ReturnToHomeEvent @event)
        {
            // The search text is cleared before the state changes, so the home page shows an empty
            // search box.
            @event.SearchViewModel?.ClearSearch();
            State = @event.State;
        }

        /// <summary>
        /// An async void handler cannot be awaited by its caller, so a failing dialog is caught and
        /// logged here rather than escaping to the dispatcher.
        /// </summary>
        public async void Handle(RequestDemoScreenEvent @event)
        {
            try
            {
                await _dialogService.OpenDialogAsync(new OutOfLicenseViewModel());
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error on MainViewModel");
            }
        }

        public void Handle(CountNotifiedEvent @event)
        {
            // When no criterion matches, the filtration shows every family in its empty-filter mode.
            var filtration = SearchViewModel.FiltrationViewModel;
            // The count is 0 in the empty-filter mode or when the filtration or its list is
            // missing; otherwise it is the number of filtered families. For example, 3 filtered
            // families give 3.
            var count = filtration?.FilterInfoMode == FilterationInfoModes.EmptyFilters ? 0 : filtration?.FilteredFamilyModels?.Count ?? 0;
            // An invalid clause wins over any count. Otherwise a count of 0 gives
            // NoMatchingFamilies, and any other count gives XNumberOfFamiliesFound.
            InfoMode = SearchViewModel.InvalidSearchClause()
                ? FilterationInfoModes.NoSearchClause
                : count == 0 ? FilterationInfoModes.NoMatchingFamilies : FilterationInfoModes.XNumberOfFamiliesFound;
            // Only the found mode shows text, with the singular for one. For example, a count of 1
            // gives "1 family found" and 3 gives "3 families found"; the other modes blank it.
            SearchResult = InfoMode == FilterationInfoModes.XNumberOfFamiliesFound
                ? $"{count} {(count == 1 ? "family" : "families")} found"
                : string.Empty;
        }

        /// <summary>
        /// Tags are searched, so a search that is shown runs again.
        /// </summary>
        public void Handle(TagsChangedEvent @event)
        {
            // Runs the search again only while results are shown and the clause is valid, so tag
            // edits on the home page start no search.
            if (State == MainViewModelState.Active && !SearchViewModel.InvalidSearchClause())
            {
                SearchViewModel.SearchOnEnter();
            }
        }

        private async void SelectionServiceOnSelectionChanged(object sender, SelectionChangedEventArgs<FamilyViewModel> e)
        {
            // A cleared selection (null) loads nothing.
            if (e.NewSelectedItem is not { } family) return;
            try
            {
                // The steps run one after another: tags, then whether the thumbnail is blocked,
                // then the thumbnail only when automatic thumbnails are on. A failure at any step
                // skips the rest and is logged.
                await family.ReadTags();
                await family.UpdateThumbnailBlockedStatus();
                if (ApplicationSettings.Current.AutomaticThumbnails)
                {
                    await family.ShowThumbnail();
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Error on MainViewModel");
            }
        }

        /// <summary>
        /// Without an open document the add-in has nothing to work on, so the window closes with
        /// the last one.
        /// </summary>
        private void RevitStateNotifierOnNotifiableObjectChanged(object sender, RevitState state)
        {
            // Only an empty model acts here; other state changes are ignored.
            if (state.EmptyModel)
            {
                _windowService?.Close();
            }
        }

        private void ColumnsReordered(string[] columnOrder)
        {
            // The new column order is saved as a list and not awaited.
            _ = ApplicationSettings.Current.UpdateProperty(SettingType.ColumnOrder, columnOrder.ToList());
        }

        private void BrowseAll()
        {
            // Sets the clause to "*" and starts it through the same path as pressing Enter.
            SearchViewModel.SearchClause = "*";
            SearchViewModel.SearchOnEnter();
        }

        private async void ShowFoldersToSearch()
        {
            try
            {
                // If no view model is registered, no dialog opens. A new instance is disposed once
                // its dialog closes.
                if (Host.Instance.GetService<ActiveDirectoriesViewModel>() is not { } activeDirectoriesViewModel) return;
                await _dialogService.OpenDialogAsync(activeDirectoriesViewModel);
                activeDirectoriesViewModel.Dispose();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error on MainViewModel");
            }
        }

        /// <summary>
        /// With no library family to load, the dialog that points to the libraries opens instead.
        /// </summary>
        private async void BatchLoad()
        {
            try
            {
                // The check is true only when the family list exists and has at least one element
                // of type Virtual. A null list or a list with no Virtual element opens the
                // fallback dialog and returns.
                if (_familyNotifier.NotifiableObject?.Any(f => f.Element.Type == RevitEntityType.Virtual) != true)
                {
                    await _dialogService.OpenDialogAsync(new NoLoadedFamiliesForBatchLoadingVM(_dialogService, _sharedSettingService,
                        _logger, _databaseManager, _configurationManager));
                    return;
                }

                // The batch-loading view model comes from the host on each run and is disposed
                // after its dialog closes.
                if (Host.Instance.GetService<FamilyBatchLoadingViewModel>() is not { } batchLoadingViewModel) return;
                await _dialogService.OpenDialogAsync(batchLoadingViewModel);
                batchLoadingViewModel.Dispose();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error on MainViewModel");
            }
        }

        private async void ShowSharedLibraries()
        {
            try
            {
                // A new shared-libraries dialog is built on each click with the held
                // configuration, database and settings services.
                await _dialogService.OpenDialogAsync(new DatabaseSharedViewModel("Browse Shared Libraries", _configurationManager,
                    _databaseManager, _sharedSettingService));
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error on MainViewModel");
            }
        }

        private async void ShowAbout()
        {
            try
            {
                await _dialogService.OpenDialogAsync(new AboutViewModel());
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error on MainViewModel");
            }
        }

        protected override void OnDispose()
        {
            // Detaches what the constructor attached before the base cleanup runs.
            SelectionService.SelectionChanged -= SelectionServiceOnSelectionChanged;
            _revitStateNotifier.NotifiableObjectChanged -= RevitStateNotifierOnNotifiableObjectChanged;
            base.OnDispose();
        }
    }
}
