/*
 * Keeps the list of loadable Revit detail views for the browser window, its filtered copy and the
 * current selection, and runs the commands that load, place and drag those views. UpdatePath reads
 * the monitored document paths and the shared cache views. RefreshModels scans each monitored
 * document inside the Revit context, removes duplicates by HashId, caches the result and assigns
 * UnfilteredDetailElements, whose setter feeds the filtration service. GetFilteredCollection and
 * FilterByName then rebuild FilteredDetailElements and the selection. Copy, create and
 * notifying-service changes all edit a copy of the list and reassign it. Filtering does nothing
 * until Initialize and WindowLoaded have run.
 */
using Autodesk.Revit.DB;
using Alreto.Common.Properties;
using Alreto.Common.RevitAPI;
using Alreto.Common.RevitExtender;
using Alreto.Common.Utilities.CommonServices;
using Alreto.Common.WPFEssentials.Cancellation;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.AggregatedEvents;
using Alreto.Revit.FamilyStudio.Arguments;
using Alreto.Revit.FamilyStudio.Helpers;
using Alreto.Revit.FamilyStudio.Models.Cached;
using Alreto.Revit.FamilyStudio.Models.DetailElements;
using Alreto.Revit.FamilyStudio.Models.DetailElements.Contractors;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.FamilyStudio.RevitLayer.Collectors;
using Alreto.Revit.FamilyStudio.RevitLayer.RevitEvents;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.Services.DetailElements;
using Alreto.Revit.FamilyStudio.Services.Filtration;
using Alreto.Revit.FamilyStudio.Services.Filtration.Contractors;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;
using Alreto.Revit.FamilyStudio.Services.Filtration.DetailElements;
using Alreto.Revit.FamilyStudio.Services.Settings;
using Alreto.Revit.FamilyStudio.Views.Controls;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Alreto.Revit.FamilyStudio.ViewModels.DetailElements
{
    public class DetailElementViewModel : ProgressableObject, IDisposable, ICanHandle<DetailViewModelsModifiedEvent>, IDragSource
    {
        private readonly DetailElementPlacement _detailElementPlacement;
        private readonly DocumentScanner _documentScanner;
        /// <summary>
        /// Full paths of the documents to scan. UpdatePath fills it from the configuration folder,
        /// and RefreshModels prunes it to files that still exist, plus the active document.
        /// </summary>
        private HashSet<string> _monitoredPathsRvtDocuments;
        private readonly RevitDetailElementCollector _revitDetailElementCollector;
        private readonly IStringFilter _stringFilter;
        private bool _isDuplicateFilterEnable;
        private bool _isNameFilterEnable;
        private readonly ILogger _logger;
        private const string CreateToolTip = "Creates new View on your active view";
        private const string ToolTipOnDisabledMoreOptionsText = "You have selected more than one view which prevents showing more options. Please select a view and then click Show More Options.";
        /// <summary>
        /// Names recorded by the duplicate predicate during one filtering pass.
        /// GetFilteredCollection gives it a fresh set before each pass.
        /// </summary>
        private HashSet<string> _seenNames;
        /// <summary>
        /// Views read from the shared cache files by UpdatePath. RefreshModels appends them after
        /// the scanned views, and the SelectedDetailItem setter checks them by HashId to decide
        /// whether tags can be edited.
        /// </summary>
        private DetailViewModel[] _sharedViews;
        private ICommand _tagChangedCommand;
        private ICommand _switchDataGridCommand;
        private ICommand _focusOutOfSearchCommand;
        private ICommand _createNewElementCommand;
        private ICommand _copyElementCommand;
        private ICommand _toggleDetailPanelCommand;
        private ICommand _scanUpdateStorageCommand;
        private ICommand _windowLoadedCommand;
        private ICommand _columnsReorderedCommand;
        private string _searchBarHintMessage;
        private MainViewModelState _state;
        private DetailElementModel _selectedDetailItem;
        private IList _selectedDetailItems;
        private string _toolTip;
        private bool _isAutomaticShowThumbnail;
        private bool _canAssignTags;
        private bool _canEnableMultiSelection;
        private bool _isMultiSelectionEnabled;
        private bool _isAllFilteredItemsShown;
        private bool _isDataGridView;
        private string _searchClause;
        private string _timeFiltrationCapacity;
        private string _lastRefreshTimeMessage;
        private string _foundedCountElements;
        /// <summary>
        /// Master list of every known entity. It is only ever replaced as a whole, never edited in
        /// place, so its setter always runs and resynchronises the filtration service.
        /// </summary>
        private ObservableCollection<IDetailEntity> _unfilteredDetailElements;
        private ObservableCollection<IDetailEntity> _filteredDetailElements;
        private bool _isElementsFound;
        private bool _isDetailPaneShown;
        private bool _isShowMoreOptionsEnabled;
        private bool _isActualDocument;
        private string _notActualDocumentTitles;
        private string _toolTipOnDisabledMoreOptions;

        /// <summary>
        /// Each command is created on first access and then reused, so bindings that read the
        /// property more than once all get the same instance.
        /// </summary>
        public ICommand TagChangedCommand => _tagChangedCommand ??= new RelayCommand(AssignTags);
        public ICommand SwitchDataGridCommand => _switchDataGridCommand ??= new RelayCommand(SwitchDataGrid);
        public ICommand FocusOutOfSearchCommand => _focusOutOfSearchCommand ??= new RelayCommand(FocusOutOfSearch);
        public ICommand CreateNewElementCommand => _createNewElementCommand ??= new RelayCommand<IDetailEntity>(CreateNewElement);
        public ICommand CopyElementCommand => _copyElementCommand ??= new RelayCommand(CopyElement);
        public ICommand ToggleDetailPanelCommand => _toggleDetailPanelCommand ??= new RelayCommand(ToggleDetailPanel);
        public ICommand ScanUpdateStorageCommand => _scanUpdateStorageCommand ??= new RelayCommand(ScanUpdateStorage);
        public ICommand WindowLoadedCommand => _windowLoadedCommand ??= new RelayCommand(WindowLoaded);
        public ICommand ColumnsReorderedCommand => _columnsReorderedCommand ??= new RelayCommand<string[]>(ColumnsReordered);
        public IDialogService DialogService { get; set; }
        public FiltrationServiceView FiltrationService { get; set; }
        /// <summary>
        /// FilterByName checks both flags. IsInitialized is set by Initialize and IsLoaded by
        /// WindowLoaded, and filtering is skipped or fails until both are true.
        /// </summary>
        private bool IsInitialized { get; set; }
        private bool IsLoaded { get; set; }

        public string SearchBarHintMessage
        {
            get => _searchBarHintMessage;
            set
            {
                SetProperty(ref _searchBarHintMessage, value);
            }
        }

        public MainViewModelState State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        public DetailElementModel SelectedDetailItem
        {
            get => _selectedDetailItem;
            set
            {
                // A null selection, for example from an empty filter result, falls back to the
                // first element of the unfiltered list, so something stays selected while the list
                // is not empty.
                if (value is null)
                {
                    if (UnfilteredDetailElements != null && UnfilteredDetailElements.Any())
                        value = UnfilteredDetailElements.Cast<DetailElementModel>().First();
                }

                // Tags can be edited when there is no selection, when the item is already loaded
                // into the project, or when its HashId matches none of the shared cache views. An
                // unloaded view that comes from the shared cache is locked.
                CanAssignTags = value is null || value.IsContentLoadedToProject == true || !_sharedViews.Any() ||
                                _sharedViews.All(x => x.HashId != value.HashId);

                SetProperty(ref _selectedDetailItem, value);
                // CanLoadViews and its tooltip depend on the selection but have no setters, so
                // their change notifications are raised here by hand.
                OnPropertyChanged(nameof(CanLoadViews));
                OnPropertyChanged(nameof(LoadViewsToolTipText));
            }
        }

        public IList SelectedDetailItems
        {
            get => _selectedDetailItems;
            set
            {
                // A null assignment from the view becomes an empty list, so the Count check below
                // and CanLoadViews never read null.
                if (value is null)
                    value = new List<DetailElementModel>();
                SetProperty(ref _selectedDetailItems, value);
                SelectedDetailItem = value.Count != 0 ? SelectedDetailItems.Cast<DetailElementModel>().First() : null;
            }
        }

        public string ToolTip
        {
            get => _toolTip;
            set => SetProperty(ref _toolTip, value);
        }

        public bool IsAutomaticShowThumbnail
        {
            get => _isAutomaticShowThumbnail;
            set => SetProperty(ref _isAutomaticShowThumbnail, value);
        }

        public bool CanAssignTags
        {
            get => _canAssignTags;
            set => SetProperty(ref _canAssignTags, value);
        }

        public bool CanEnableMultiSelection
        {
            get => _canEnableMultiSelection;
            set => SetProperty(ref _canEnableMultiSelection, value);
        }

        public bool IsMultiSelectionEnabled
        {
            get => _isMultiSelectionEnabled;
            set
            {
                SetProperty(ref _isMultiSelectionEnabled, value);
                // Multi-selection and the detail pane cannot both be shown. Turning
                // multi-selection on closes the pane and disables More Options, which also sets
                // that button's tooltip.
                if (value == true)
                    IsDetailPaneShown = false;
                IsShowMoreOptionsEnabled = value == false;
                OnPropertyChanged(nameof(CanLoadViews));
                OnPropertyChanged(nameof(LoadViewsToolTipText));
            }
        }

        public bool IsAllFilteredItemsShown
        {
            get => _isAllFilteredItemsShown;
            set => _ = SetProperty(ref _isAllFilteredItemsShown, value);
        }

        public bool IsDataGridView
        {
            get => _isDataGridView;
            set => SetProperty(ref _isDataGridView, value);
        }

        public string SearchClause
        {
            get => _searchClause;
            set => SetProperty(ref _searchClause, value);
        }

        public string TimeFiltrationCapacity
        {
            get => _timeFiltrationCapacity;

            set => _ = SetProperty(ref _timeFiltrationCapacity, value);
        }

        public string LastRefreshTimeMessage
        {
            get => _lastRefreshTimeMessage;
            set
            {
                _ = SetProperty(ref _lastRefreshTimeMessage, value);
            }
        }

        public string FoundedCountElements
        {
            get => _foundedCountElements;
            set => SetProperty(ref _foundedCountElements, value);
        }

        public ObservableCollection<IDetailEntity> UnfilteredDetailElements
        {
            get => _unfilteredDetailElements;
            private set
            {
                // The filtration service receives its own list copy before the field changes, so
                // later changes to the observable collection do not reach it. In the constructor
                // this setter therefore needs FiltrationService to be assigned first.
                FiltrationService.SourceCollection = value.Select(x => x).ToList();

                SetProperty(ref _unfilteredDetailElements, value);

                // Multi-selection is offered only when at least one element still has to be loaded
                // into the project, because loading several at once is what the mode is for.
                CanEnableMultiSelection = UnfilteredDetailElements.Any(x => !x.IsContentLoadedToProject);
            }
        }

        public ObservableCollection<IDetailEntity> FilteredDetailElements
        {
            get => _filteredDetailElements;
            private set => SetProperty(ref _filteredDetailElements, value);
        }


        public bool IsElementsFound
        {
            get => _isElementsFound;
            set => SetProperty(ref _isElementsFound, value);
        }

        public bool IsDetailPaneShown
        {
            get => _isDetailPaneShown;
            set => SetProperty(ref _isDetailPaneShown, value);
        }

        public bool IsShowMoreOptionsEnabled
        {
            get => _isShowMoreOptionsEnabled;
            set
            {
                ToolTipOnDisabledMoreOptions = value ? string.Empty : ToolTipOnDisabledMoreOptionsText;
                SetProperty(ref _isShowMoreOptionsEnabled, value);
            }
        }

        public bool IsActualDocument
        {
            get => _isActualDocument;
            set => SetProperty(ref _isActualDocument, value);
        }

        public string NotActualDocumentTitles
        {
            get => _notActualDocumentTitles;
            set => SetProperty(ref _notActualDocumentTitles, value);
        }

        public string ToolTipOnDisabledMoreOptions
        {
            get => _toolTipOnDisabledMoreOptions;
            set => SetProperty(ref _toolTipOnDisabledMoreOptions, value);
        }

        private readonly IRevitWorkerService _revitWorkerService;
        private readonly IConfigurationManager _configurationManager;

        public DetailElementViewModel(IEventAggregator eventAggregator,
            IWindowService windowService,
            IDispatcherService dispatcherService,
            IProgressServiceLocator progressServiceLocator,
            DetailElementPlacement detailElementPlacement,
            DocumentScanner documentScanner,
            RevitDetailElementCollector revitDetailElementCollector,
            IStringFilter stringFilter,
            ILogger logger,
            IRevitWorkerService revitWorkerService,
            IConfigurationManager configurationManager,
            IDialogService dialogService,
            IFiltrationService<IDetailEntity, FilterViewGuideEnum> filtrationService,
            DetailItemsNotifyingService detailItemsNotifyingService)
            : base(eventAggregator, windowService, dispatcherService, progressServiceLocator)
        {
            _detailElementPlacement = detailElementPlacement;
            _documentScanner = documentScanner;
            _revitDetailElementCollector = revitDetailElementCollector;
            _stringFilter = stringFilter;
            _logger = logger;
            _revitWorkerService = revitWorkerService;
            _configurationManager = configurationManager;
            DialogService = dialogService;
            // The cast needs the concrete FiltrationServiceView and throws InvalidCastException
            // for any other implementation. It must come before the UnfilteredDetailElements
            // assignment below, whose setter writes to FiltrationService.
            FiltrationService = (FiltrationServiceView)filtrationService;
            // The first refresh and the notifying service merge into this list.
            UnfilteredDetailElements = new ObservableCollection<IDetailEntity>();
            _selectedDetailItems = new ObservableCollection<DetailElementModel>();
            // Both subscriptions push results back into this object: filter criteria changes
            // rebuild the filtered list, and notifying-service changes merge updated entities into
            // the unfiltered list.
            FiltrationService.FilterCriteriaChanged += OnFilterCriteriaChanged;
            detailItemsNotifyingService.NotifiableObjectChanged += DetailItemsNotifyingServiceOnNotifiableObjectChanged;
            SubscribeToEventSystem();
        }
        private bool _createViewState;
        private bool _showDuplicates;
        public bool ShowDuplicates
        {
            get => _showDuplicates;
            set
            {
                // Each assignment reruns the whole duplicate filtering pass through
                // ToggleDuplicates, even when the value has not changed.
                ToggleDuplicates();
                SetProperty(ref _showDuplicates, value);
            }
        }


        #region LoadViewToolTipSection
        private const string CanLoadSeveralTooltip = "Load Views from external project to active project";
        private const string CanNotLoadSeveralTooltip = "Select Unloaded Views to enable views batch load";

        /// <summary>
        /// Batch loading needs multi-selection mode and at least one selected item that is not yet
        /// loaded. For example, three selected items that are all loaded give false.
        /// </summary>
        public bool CanLoadViews => IsMultiSelectionEnabled
                                        ? SelectedDetailItems.Count > 0 && SelectedDetailItems.Cast<DetailElementModel>().Any(x => !x.IsContentLoadedToProject)
                                        : false;

        public string LoadViewsToolTipText => CanLoadViews ? CanLoadSeveralTooltip : CanNotLoadSeveralTooltip;
        #endregion

        /// <summary>
        /// Raised by the filtration service when its criteria change. The visible list is rebuilt
        /// from the service's result, and the found count uses the source collection narrowed by
        /// the related filters, not by the search text.
        /// </summary>
        private void OnFilterCriteriaChanged(object sender, FiltrationServiceChanged<IDetailEntity, FilterViewGuideEnum> e)
        {
            FilteredDetailElements = new ObservableCollection<IDetailEntity>(FiltrationService.FilteredCollection);
            FoundedCountElements = FiltrationService.SourceCollectionWithRelatedFilters.Count().ToString();
            IsAllFilteredItemsShown = FilteredDetailElements.Count == FiltrationService.SourceCollectionWithRelatedFilters.Count();
        }

        /// <summary>
        /// Called after the tag editor changes the selected item's tags. A count above 20 drops the
        /// newest tag, so 21 tags go back to 20, shows the limit dialog and returns without
        /// caching. Otherwise the item is written to the cache and TagsChangedEvent is raised.
        /// </summary>
        private async void AssignTags()
        {
            if (SelectedDetailItem.Tags == null)
                return;

            if (SelectedDetailItem.Tags.Count() > 20)
            {
                var tags = SelectedDetailItem.Tags.Take(SelectedDetailItem.Tags.Count - 1);
                SelectedDetailItem.Tags = new ObservableCollection<string>(tags);

                var outOfBadgeBoundaryLimitViewModel = new OutOfBadgeBoundaryLimitViewModel();
                await DialogService.OpenDialogAsync(outOfBadgeBoundaryLimitViewModel);
                return;
            }

            await CachedElements.UpdateDetailEntity(SelectedDetailItem);
            EventAggregator.RaiseEvent(new TagsChangedEvent());
        }
        /// <summary>
        /// Sets the create tooltip and the selected item's CanCreateElement. There are three
        /// outcomes: multi-selection blocks creation, an unloaded item is allowed because loading
        /// happens first, and a loaded item asks the placement service. Errors are logged and shown
        /// in a message box.
        /// </summary>
        public async Task CanExecuteCheck()
        {
            try
            {
                if (this.SelectedDetailItem is null)
                    return;

                if (IsMultiSelectionEnabled)
                {
                    ToolTip = "Can't create view in Multi Selection Mode";
                    SelectedDetailItem.CanCreateElement = false;
                    return;
                }

                if (!SelectedDetailItem.IsContentLoadedToProject)
                {
                    ToolTip = "Can create view after loading into active project";
                    SelectedDetailItem.CanCreateElement = true;
                    return;
                }

                // The placement check runs on a pool thread. An empty or null string means the
                // view can be created, and any other text is the reason it cannot and becomes the
                // tooltip.
                var result = await Task.Run(() => _detailElementPlacement.CanCreateNewDetailElement(SelectedDetailItem)).ConfigureAwait(false);

                if (string.IsNullOrEmpty(result))
                {
                    ToolTip = CreateToolTip;
                    SelectedDetailItem.CanCreateElement = true;
                }
                else
                {
                    ToolTip = result;
                    SelectedDetailItem.CanCreateElement = false;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e,"Error on DetailElementViewModel");
                MessageBoxDisplay.ShowAsync(e.Message, nameof(Resources.Default),
                    MessageBoxButton.OKCancel, MessageBoxImage.None,
                    MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel);
            }
        }

        /// <summary>
        /// Merges entities reported by the notifying service into the unfiltered list. Matching is
        /// by Name and DocumentOwnerId. All edits go to a local copy, which is assigned back once
        /// at the end so the filtration service is resynchronised a single time.
        /// </summary>
        private void DetailItemsNotifyingServiceOnNotifiableObjectChanged(object sender, DetailElementCollectionChangedArgument e)
        {
            // LoadViews and CreateNewElement set _createViewState while they run, and during that
            // time incoming notifications are ignored.
            if (_createViewState)
                return;

            var detailViewModels= e.UpdatedCollection.ToList();

            var existingElements = UnfilteredDetailElements.ToList();
            detailViewModels.ForEach(detailViewModel =>
            {
                try
                {
                    IDetailEntity elem = existingElements.FirstOrDefault(j => j.Name == detailViewModel.Name && j.DocumentOwnerId == detailViewModel.DocumentOwnerId);

                    switch (e.CollectionChangedAction)
                    {
                        case CollectionChangedAction.Added:
                        {
                            // An added entity takes the selection's position. For example, with
                            // [A, B, C], B selected and the new entity matching C: index is 1, C
                            // is removed to give [A, B], then insert gives [A, new, B]. With no
                            // selection in the list it is appended instead, replacing any match.
                            var index = existingElements.IndexOf(SelectedDetailItem);
                            detailViewModel.ThumbnailVisible = true;
                            _ = detailViewModel.IsContentLoadedToProject;

                            if (index < 0)
                            {
                                if (existingElements.FirstOrDefault(k => k.Name == detailViewModel.Name && k.DocumentOwnerId == detailViewModel.DocumentOwnerId) != null)
                                {
                                    _ = existingElements.Remove(elem);
                                }
                                existingElements.Add(detailViewModel);
                            }
                            else
                            {
                                if (elem != null)
                                {
                                    _ = existingElements.Remove(elem);
                                    existingElements.Insert(index, detailViewModel);
                                }
                                else
                                {
                                    existingElements.Insert(index, detailViewModel);
                                }

                            }

                            break;
                        }
                        // Removal does nothing when no entity with the same name and owner is in
                        // the list.
                        case CollectionChangedAction.Removed:
                            if (elem != null)
                            {
                                _ = existingElements.Remove(elem);
                            }

                            break;

                        case CollectionChangedAction.Updated:
                        {
                            // Same placement as Added: replace any match and put the entity at the
                            // selection's index, or append when the selection is not found. It
                            // differs in not setting ThumbnailVisible.
                            var index = existingElements.IndexOf(SelectedDetailItem);
                            if (index < 0 || index > existingElements.Count - 1)
                            {
                                if (existingElements.FirstOrDefault(l => l.Name == detailViewModel.Name && l.DocumentOwnerId == detailViewModel.DocumentOwnerId) != null)
                                {
                                    _ = existingElements.Remove(elem);
                                }
                                existingElements.Add(detailViewModel);
                            }
                            else
                            {
                                if (elem != null)
                                {
                                    _ = existingElements.Remove(elem);
                                    existingElements.Insert(index, detailViewModel);
                                }
                                else
                                {
                                    existingElements.Insert(index, detailViewModel);
                                }
                            }

                            break;
                        }
                        // An element with the same name and owner is replaced at its own index. An
                        // element with no such match has no index (-1), so Insert throws; the catch
                        // below logs it and the item is skipped.
                        case CollectionChangedAction.None:
                        default:
                        {
                            var index = existingElements.IndexOf(elem);
                            if (elem != null)
                            {
                                _ = existingElements.Remove(elem);
                                existingElements.Insert(index, detailViewModel);
                            }
                            else
                            {
                                existingElements.Insert(index, detailViewModel);
                            }

                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error on DetailElementViewModel");
                }
            });
            // Reassigning goes through the setter, which copies the list into the filtration
            // service, and the cache is told about the same list.
            UnfilteredDetailElements = new ObservableCollection<IDetailEntity>(existingElements);
            CachedElements.UpdateDetailEntities(existingElements);

            // Filtering and the hint message are queued on the dispatcher of the calling thread
            // rather than run inline, so they happen after this handler returns.
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
            {
                _ = FilterByName().ConfigureAwait(true);
                SetHintMessage();
            }));

            return;

        }

        private void ToggleDetailPanel()
        {
            IsDetailPaneShown = !IsDetailPaneShown;
            _logger.Information($"Success opened {nameof(ToggleDetailPanel)} to {IsDetailPaneShown}");
        }

        /// <summary>
        /// Fallback used when a search finds nothing: it filters with the wildcard and the name
        /// filter off, so every element is listed again. It returns early, leaving everything
        /// unchanged, when the list is empty.
        /// </summary>
        private void ShowAllItems(string searchClause = "*")
        {

            var time = Stopwatch.StartNew();
            
            if (!UnfilteredDetailElements.Any())
                return;
            _isNameFilterEnable = false;
            // The wildcard clause is what GetFilteredCollection sends to the filtration service.
            // Afterwards the clause is set back to the caller's text, so the search box keeps what
            // the user typed while the full list is shown.
            SearchClause = "*";

            _ = GetFilteredCollection();
            FoundedCountElements = FiltrationService.SourceCollectionWithRelatedFilters.Count().ToString();
            time.Stop();
            var elapsed = time.Elapsed;
            // The elapsed time is shown as its whole seconds and millisecond parts joined by a
            // dot.
            TimeFiltrationCapacity = $"{elapsed.Seconds}.{elapsed.Milliseconds}";
            SearchClause = searchClause;
            _logger.Information($"Success {nameof(ShowAllItems)} : {UnfilteredDetailElements.Count}");
        }

        /// <summary>
        /// Saves the grid's new column order to the application settings, so it persists beyond
        /// this view model.
        /// </summary>
        private void ColumnsReordered(string[] columnOrder)
        {
            ApplicationSettings.Current.UpdateProperty(SettingType.ColumnOrderViews, columnOrder.ToList());
        }
        public void Initialize()
        {
            IsInitialized = true;
            State = MainViewModelState.Active;
        }
        /// <summary>
        /// Changes the layout and resets row state: every check mark is cleared, the list is
        /// reassigned so the filtration service gets the cleared items, and the selection goes back
        /// to the first element or to empty.
        /// </summary>
        private void SwitchDataGrid()
        {
            IsDataGridView = !IsDataGridView;
            var collection = UnfilteredDetailElements.Cast<DetailElementModel>().ToList();
            collection.ForEach(x => x.IsChecked = false);
            UnfilteredDetailElements = new ObservableCollection<IDetailEntity>(collection);

            var selectedItem = UnfilteredDetailElements.FirstOrDefault();
            SelectedDetailItems = selectedItem != null ? new ObservableCollection<DetailElementModel>(new List<DetailElementModel>(1) { selectedItem as DetailElementModel }) : new ObservableCollection<DetailElementModel>();
            _logger.Information($"Success switch {nameof(SwitchDataGrid)} to {IsDataGridView}");
        }
        private bool FilterElements(object detailEntity)
        {
            if (detailEntity is not DetailElementModel item)
            {
                return false;
            }

            if (!_isDuplicateFilterEnable && !_isNameFilterEnable)
            {
                return true;
            }

            var itemName = item.Name;
            if (_isDuplicateFilterEnable)
            {
                if (_seenNames.Contains(item.Name))
                {
                    return false;
                }

                var collect = UnfilteredDetailElements.Where(entity => entity.Name == itemName).ToArray();

                if (collect.Length != 1)
                {

                    if (collect.Where(e => e.IsContentLoadedToProject == false).ToArray().Length == collect.Length)
                    {
                        _seenNames.Add(item.Name);
                    }
                    else if (item.IsContentLoadedToProject)
                    {
                        _seenNames.Add(item.Name);
                    }
                    else
                    {
                        if (collect.FirstOrDefault(e => e.IsContentLoadedToProject == true) != null)
                            return false;
                    }
                }
            }

            if (_isNameFilterEnable)
            {
                var isCategoryOfElementPassed = _stringFilter.Passes(EnumUtils.GetDescription(item.DetailElementType).ToLowerInvariant(),
                     SearchClause.ToLowerInvariant());
                var isDocumentNamePassed = _stringFilter.Passes(item.DocumentOwnerName.ToLowerInvariant(),
                    SearchClause.ToLowerInvariant());

                if (!_stringFilter.Passes(itemName.ToLowerInvariant(), SearchClause.ToLowerInvariant()) && !isDocumentNamePassed && !isCategoryOfElementPassed)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Predicate used while duplicate filtering is on. It groups by Name across the whole
        /// unfiltered list, not just the filtered one. A unique name passes. When every copy is
        /// unloaded, all copies pass. When one copy is loaded, only loaded copies pass. For
        /// example, two "Plan" views with one loaded show just the loaded one.
        /// </summary>
        private bool Filter(object detailEntity)
        {
            if (detailEntity is not DetailElementModel item)
            {
                return false;
            }

            var itemName = item.Name;

            var collect = UnfilteredDetailElements.Where(entity => entity.Name == itemName).ToArray();

            if (collect.Length == 1)
            {
                return true;
            }

            if (collect.Where(e => e.IsContentLoadedToProject == false).ToArray().Length == collect.Length)
            {
                _seenNames.Add(item.Name);
            }
            else if (item.IsContentLoadedToProject)
            {
                _seenNames.Add(item.Name);
            }
            else
            {
                // Reaching this branch means the item is unloaded and not every copy is unloaded,
                // so a loaded copy exists and the item is hidden.
                if (collect.FirstOrDefault(e => e.IsContentLoadedToProject == true) != null)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Reapplies filtering with the duplicate predicate set from _showDuplicates, under the
        /// main window's progress indicator. When nothing remains it falls back to ShowAllItems
        /// with the current search text, and IsElementsFound tells the view that the search found
        /// nothing.
        /// </summary>
        private void ToggleDuplicates()
        {
            try
            {
                _progressServiceLocator.GetProgressService(typeof(MainViewModel)).Activate();

                _isDuplicateFilterEnable = _showDuplicates;

                var collection = GetFilteredCollection().Cast<IDetailEntity>();
                if (collection.ToArray().Any())
                {
                    IsElementsFound = true;
                    FoundedCountElements = FiltrationService.SourceCollectionWithRelatedFilters.Count().ToString();
                }
                else
                {
                    IsElementsFound = false;
                    ShowAllItems(SearchClause);
                }

                _progressServiceLocator.GetProgressService(typeof(MainViewModel)).Deactivate();
                SetHintMessage();
                _logger.Information($"Success {nameof(ToggleDuplicates)} switch to {ShowDuplicates}");
            }
            catch (Exception e)
            {
                _logger.Error(e,"Error on DetailElementViewModel");
            }
        }

        /// <summary>
        /// Single point that rebuilds FilteredDetailElements. The filtration service filters by the
        /// search clause, the duplicate predicate is attached to the collection's default view, and
        /// the first result becomes the selection. A null clause is treated as the wildcard.
        /// </summary>
        private ICollectionView GetFilteredCollection()
        {
            if(SearchClause == null)
                SearchClause = "*";
            _seenNames = new HashSet<string>();
            FilteredDetailElements = new ObservableCollection<IDetailEntity>(FiltrationService.FilterBy(SearchClause));
            // The default view of a new collection is new on every call, so the predicate must be
            // attached again each time rather than once.
            var collectionView = CollectionViewSource.GetDefaultView(FilteredDetailElements);
            collectionView.Filter = _isDuplicateFilterEnable ? Filter : null;
            collectionView.Refresh();

            // Compares what survives the view predicate with the service's related-filter count.
            // For example, 40 source items with 35 shown after duplicate hiding gives false.
            IsAllFilteredItemsShown = collectionView.Cast<IDetailEntity>().Count() == FiltrationService.SourceCollectionWithRelatedFilters.Count();
            SelectedDetailItem = FilteredDetailElements.FirstOrDefault() as DetailElementModel;
            return collectionView;
        }


        /// <summary>
        /// Only the first load scans: it reads paths, including the shared cache, and then
        /// refreshes. IsLoaded is set only after that refresh, so FilterByName returns early during
        /// it and the first refresh shows the list unfiltered.
        /// </summary>
        private async void WindowLoaded()
        {
            if (!IsLoaded)
            {
                UpdatePath(true);
                await RefreshStorage().ConfigureAwait(false);
            }

            IsLoaded = true;
            _logger.Information("Success WindowLoaded");
        }

        /// <summary>
        /// Asks the active directories view model, resolved from the host's service provider, to
        /// move its view paths. Failures are only logged, so a scan still counts as successful.
        /// </summary>
        private async Task TranslateViewPaths()
        {
            try
            {
                await Host.Instance.GetService<ActiveDirectoriesViewModel>().MoveViewPath();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on ActiveDirectoriesViewModel with path translation");
            } 
        }

        /// <summary>
        /// Refresh without regenerating thumbnails and without the shared cache missing-file check.
        /// RefreshModels is told not to filter, and FilterByName is then called once inside the
        /// same Revit context.
        /// </summary>
        public async Task UpdateDetailsWithoutImage()
        {
            try
            {
                var cancellationService = _progressServiceLocator.GetCancellationService(typeof(MainViewModel));
                var progressService = _progressServiceLocator.GetProgressService(typeof(MainViewModel));

                UpdatePath();

                // Scanning and filtering run through the Revit worker so that document access
                // happens in the Revit API context. The progress service comes from the main
                // window.
                await _revitWorkerService.DoWorkInRevitContext(async () =>
                {
                    await RefreshModels(false, progressService.GetReporter(), cancellationService, false).ConfigureAwait(true);
                    await FilterByName().ConfigureAwait(true);
                }, false, progressService);
               
                SetHintMessage();

                cancellationService.Reset();
                _logger.Information($"Success update storage paths: {_monitoredPathsRvtDocuments.Count()}");
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error on DetailElementViewModel");
            }
        }

        /// <summary>
        /// Full rescan bound to the scan button. Paths are read including the shared cache,
        /// thumbnails are regenerated, and directory path translation runs afterwards on a pool
        /// thread. Any error is logged and shown in a message box.
        /// </summary>
        private async void ScanUpdateStorage()
        {
            try
            {
                var cancellationService = _progressServiceLocator.GetCancellationService(typeof(MainViewModel));
                var progressService = _progressServiceLocator.GetProgressService(typeof(MainViewModel));

                UpdatePath(true);
                await _revitWorkerService.DoWorkInRevitContext(async () => await RefreshModels(true, progressService.GetReporter(), cancellationService, true).ConfigureAwait(true), false, progressService);

                cancellationService.Reset();

                await Task.Run(TranslateViewPaths).ConfigureAwait(false);
                
                _logger.Information($"Success update storage paths: {_monitoredPathsRvtDocuments.Count}");
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error on DetailElementViewModel");
                MessageBoxDisplay.ShowSync(e.Message, nameof(Resources.Default),
                    MessageBoxButton.OKCancel, MessageBoxImage.None,
                    MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 500);
            }
        }

        /// <summary>
        /// Refresh without image updates, used on window load. Errors that escape RefreshModels are
        /// shown in a message box, but RefreshModels handles its own exceptions inside its try
        /// block.
        /// </summary>
        public async Task RefreshStorage(IProgressReporter progress = null, ICancellationService cancellationService = null, bool isFilterElements = true)
        {
            try
            {
                await RefreshModels(false, progress, cancellationService, isFilterElements);
                _logger.Information($"Success refresh storage paths: {_monitoredPathsRvtDocuments.Count}");
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error on DetailElementViewModel");
                MessageBoxDisplay.ShowSync(e.Message, nameof(Resources.Default),
                    MessageBoxButton.OKCancel, MessageBoxImage.None,
                    MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 500);
            }
        }
        /// <summary>
        /// Synchronously rebuilds the monitored path set and the shared cache views, blocking the
        /// calling thread on both reads. A null scan result becomes an empty set. On an exception
        /// the error is logged and _sharedViews keeps its previous value.
        /// </summary>
        public void UpdatePath(bool isIncludeSharedDatabaseToUpdate = false, DirectoryPath concreteDirectoryPath = null)
        {
            try
            {
                var task = Task.Run(() => _documentScanner.ScanPathsFromConfigurationFolderFile(concreteDirectoryPath));
                _ = task.ConfigureAwait(false);
                task.Wait();
                _monitoredPathsRvtDocuments = task.Result?.ToHashSet();

                if (_monitoredPathsRvtDocuments == null)
                    _monitoredPathsRvtDocuments = new HashSet<string>();

                // Each cache file holds document containers keyed by hash, and each container has
                // its own views. These are flattened into one array of shared views.
                ICollection<CacheJsonFile> cacheJsonFiles = Task.Run(_documentScanner.GetCacheJsonFileFromSharedPathConfigureFile).Result;

                var sharedViews = cacheJsonFiles.SelectMany(x => x.HashAndDocumentContainers.Select(e => e.Value))
                    .SelectMany(z => z.DetailViewModels).ToArray();


                var deletedSharedFilePath = new List<string>();
                if (isIncludeSharedDatabaseToUpdate && cacheJsonFiles.Any())
                {
                    var filesPath = cacheJsonFiles.SelectMany(x => x.HashAndDocumentContainers.Select(e => e.Value)).Select(z => z.Path).Distinct().ToList();

                    filesPath.ForEach(path =>
                    {
                         if (!File.Exists(path))
                        {
                            deletedSharedFilePath.Add(path);
                        }
                    });

                }

                // A shared view shows its thumbnail only when its image file is still on disk.
                if (sharedViews.Any())
                    foreach (var detailViewModel in sharedViews)
                    {
                        detailViewModel.ThumbnailVisible = File.Exists(detailViewModel.Image);
                    }

                _sharedViews = sharedViews.ToArray();
                _logger.Information($"Path updated {_monitoredPathsRvtDocuments.Count}");
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error on DetailElementViewModel");
            }
        }

        /// <summary>
        /// Copies every item in SelectedDetailItems into the active project and merges each copy
        /// into the list. The current Revit view is recorded first and restored at the end. It
        /// returns the first copy, or null when none succeeded or the operation failed early.
        /// </summary>
        private async Task<DetailElementModel> LoadViews()
        {
            var copiedElements = new List<DetailElementModel>();
            try
            {
                var viewFromGenericDoableOperation = await SheetViewportPlacementEvent.GetCurrentView();

                View view = viewFromGenericDoableOperation.Return;
                // Blocks notifying-service merges while copies are made, because this method
                // merges its own results below.
                _createViewState = true;

                // The selection is copied to an array before any awaits, so a selection change
                // during the copy does not change which items are processed.
                var detailEntitiesToCopy = SelectedDetailItems.Cast<DetailElementModel>().ToArray();
                
                var cancellationService = _progressServiceLocator.GetCancellationService(typeof(MainViewModel));

                var progressService = _progressServiceLocator.GetProgressService(typeof(MainViewModel));
                var progress = progressService.GetReporter();

                var updatableProgress = new UpdatableProgress
                {
                    UpdatableTotalCount = detailEntitiesToCopy.Length,
                    StatusMessage = "Loading views into current project..."
                };

                progressService.CanCancel = true;

                await _revitWorkerService.DoWorkInRevitContext(async () =>
                {
                    foreach (var source in detailEntitiesToCopy)
                    {
                        _logger.Information($" LoadViews Start with {source.Name}");
                        try
                        {
                            // The done count goes up before the copy, so the report names the item
                            // being processed. With three items the reports read 1, 2 and 3 of 3.
                            updatableProgress.UpdatablesDone++;
                            updatableProgress.UpdatableName = source.Name;
                            progress?.Report(updatableProgress);

                            var copiedElement = await _detailElementPlacement.CopyDetailElement(source).ConfigureAwait(true);
                            if (copiedElement != null)
                            {
                                copiedElements.Add(copiedElement);
                                _logger.Information("Success CreateNewElement");
                            }
                           

                            // Cancellation is checked after each copy, so the copy already in
                            // progress completes and stays in the merge list.
                            if (cancellationService != null)
                            {
                                if (cancellationService.IsCancellationRequested())
                                {
                                    break;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e, "Error on DetailElementViewModel");
                        }
                    }
                }, false, progressService);

                // Each copy is merged, cached and filtered on its own, so filtering runs once per
                // copied element. A failure on one copy is logged and the rest are still merged.
                foreach (var copiedElement in copiedElements)
                {
                    try
                    {
                        UnfilteredDetailElements ??= new ObservableCollection<IDetailEntity>();

                        var detailEntities = UnfilteredDetailElements.ToList();

                        var elem = detailEntities.FirstOrDefault(e => e.Id == copiedElement.Id && e.DocumentOwnerId == copiedElement.DocumentOwnerId);

                        var index = detailEntities.IndexOf(SelectedDetailItem);
                        // A copy replaces the element with the same Id and owner at the selection's
                        // index. When the selection is not in the list, the copy is appended even if
                        // such an element exists.
                        if (index < 0 || index > detailEntities.Count - 1)
                        {
                            detailEntities.Add(copiedElement);
                        }
                        else
                        {
                            if (elem != null)
                            {
                                _ = detailEntities.Remove(elem);
                                detailEntities.Insert(index, copiedElement);
                            }
                            else
                            {
                                detailEntities.Insert(index, copiedElement);
                            }
                        }
                        await CachedElements.UpdateDetailEntities(detailEntities);
                        UnfilteredDetailElements = new ObservableCollection<IDetailEntity>(detailEntities);
                        await FilterByName().ConfigureAwait(false);
                        SetHintMessage();
                        _logger.Information("Success added new collection");
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Error on DetailElementViewModel");
                    }
                }

                cancellationService.Reset();

                // Switches Revit back to the view that was active before copying, since placing
                // copies can change the active view.
                await SheetViewportPlacementEvent.AttemptToChangeView(view);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException ae)
            {
                _logger.Warning(ae, "User cancel element creation DetailElementViewModel");
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error on DetailElementViewModel");
                _progressServiceLocator.GetProgressService(typeof(MainViewModel)).Deactivate();
                MessageBoxDisplay.ShowAsync(e.StackTrace + e.Message, "Create element warning",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation,
                    MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel);
            }
            finally
            {
                // Progress, window restore and selecting the first copy are queued on the
                // window's dispatcher, as this may run on a worker thread. _createViewState is
                // cleared right away, before those queued actions run.
                _dispatcherService.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        _progressServiceLocator.GetProgressService(typeof(MainViewModel)).Deactivate();
                        _windowService.BringBack();
                        if (copiedElements.FirstOrDefault() != null)
                        {
                            SelectedDetailItem = copiedElements.FirstOrDefault();
                        }
                    }
                ));
                _createViewState = false;
            }
            
            return copiedElements.FirstOrDefault();
        }

        /// <summary>
        /// LoadViews runs on a pool thread, which is why its final UI actions go through the
        /// dispatcher service.
        /// </summary>
        private async void CopyElement()
        {
            await Task.Run(LoadViews).ConfigureAwait(true);
        }

        /// <summary>
        /// Places the entity in the active project with the window minimised. The created element
        /// is marked loaded with a visible thumbnail, merged into the list, cached and filtered.
        /// Merge errors are logged without undoing the placement.
        /// </summary>
        private async Task CreateView(IDetailEntity detailEntity)
        {
            try
            {
                _logger.Information(" CreateNewElement Start with " +detailEntity.Name);

                _windowService.Minimize();

                if (_windowService != null)
                {
                    var createdElement = await _detailElementPlacement.CreateNewDetailElement((DetailElementModel)detailEntity, _windowService).ConfigureAwait(true);

                    if (createdElement != null)
                    {
                        createdElement.ThumbnailVisible = true;
                        createdElement.SetTrueIsContentLoaded();
                        _ = createdElement.IsContentLoadedToProject;
                        try
                        {
                            UnfilteredDetailElements ??= new ObservableCollection<IDetailEntity>();

                            var detailEntities = UnfilteredDetailElements.ToList();

                            var elem = detailEntities.FirstOrDefault(e => e.Name == createdElement.Name && e.DocumentOwnerId == createdElement.DocumentOwnerId);

                            // The created element takes the position of an existing entry with the
                            // same name and owner, otherwise the selection's position. For
                            // example, with [A, B, C] and a match for C, C is removed and the
                            // element is inserted at index 2, giving [A, B, new].
                            var index = detailEntities.IndexOf(elem ?? SelectedDetailItem);
                            if (index < 0 || index > detailEntities.Count - 1)
                            {
                                detailEntities.Add(createdElement);
                            }
                            else
                            {
                                if (elem != null)
                                {
                                    _ = detailEntities.Remove(elem);
                                    detailEntities.Insert(index, createdElement);
                                }
                                else
                                {
                                    detailEntities.Insert(index, createdElement);
                                }
                            }

                            await CachedElements.UpdateDetailEntities(detailEntities);


                            UnfilteredDetailElements = new ObservableCollection<IDetailEntity>(detailEntities);
                            await FilterByName().ConfigureAwait(false);
                            SetHintMessage();

                            _logger.Information("Success added new collection");
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e, "Error on DetailElementViewModel");
                        }
                    }
                }
                _logger.Information("Success CreateNewElement");
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error on CreateNewElement");
            }
        }

        /// <summary>
        /// Entry point for the create command and for drag and drop. An unloaded entity is first
        /// loaded through LoadViews, which copies the current SelectedDetailItems, and its first
        /// copy becomes the entity to place. When that returns null, the current selection is
        /// placed instead.
        /// </summary>
        public async void CreateNewElement(IDetailEntity detailEntity)
        {
            try
            {
                if (!detailEntity.IsContentLoadedToProject)
                {
                    detailEntity = await LoadViews().ConfigureAwait(true);
                }

                // Set after LoadViews, whose finally block clears it, so that notifications stay
                // blocked during placement too.
                _createViewState = true;
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                {
                    _progressServiceLocator.GetProgressService(typeof(MainViewModel)).Activate();
                    _windowService.Minimize();
                }
                ));

                await CreateView(detailEntity ?? SelectedDetailItem);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException ae)
            {
                _logger.Warning(ae, "User cancel element creation DetailElementViewModel");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on DetailElementViewModel");
                _progressServiceLocator.GetProgressService(typeof(MainViewModel)).Deactivate();
                MessageBoxDisplay.ShowAsync(ex.StackTrace + ex.Message, "Create element warning",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation,
                    MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel);
            }
            finally
            {
                // Restoring progress and the window is queued on the current thread's dispatcher,
                // while the flag is cleared immediately.
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                {
                    _progressServiceLocator.GetProgressService(typeof(MainViewModel)).Deactivate();
                    _windowService.BringBack();
                }
                ));

                _createViewState = false;
            }
        }
        /// <summary>
        /// Leaving an empty or blank search box returns the window to its intro state.
        /// </summary>
        private void FocusOutOfSearch()
        {
            if (!IsSearchClauseValid())
                State =  MainViewModelState.Intro;
        }

        /// <summary>
        /// A blank clause keeps the window active without filtering. Any other text marks elements
        /// as found before filtering, and FilterByName corrects this when nothing matches.
        /// </summary>
        public async Task SearchOnEnter()
        {
            try
            {
                if (!IsSearchClauseValid())
                {
                    State = MainViewModelState.Active;
                    return;
                }

                IsElementsFound = true;
                await FilterByName().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Handled error on DetailElementViewModel");
            }
        }
        /// <summary>
        /// Whitespace-only text counts as empty, so "   " is not a valid search.
        /// </summary>
        private bool IsSearchClauseValid()
        {
            var isNullOrEmpty = string.IsNullOrEmpty(SearchClause);
            var isNullOrWhiteSpace = string.IsNullOrWhiteSpace(SearchClause);

            if (!isNullOrEmpty && !isNullOrWhiteSpace)
                return true;

            return false;
        }

        /// <summary>
        /// Scans every monitored document and rebuilds the unfiltered list. IsActualDocument and
        /// NotActualDocumentTitles report cached documents whose data is out of date or whose
        /// images are missing. Exceptions are shown in a message box and logged, not rethrown.
        /// </summary>
        public async Task RefreshModels(bool isUpdateImage, IProgressReporter progress = null, ICancellationService cancellationService = null, bool isFilterElements = true, string jsonLibraryPath = null)
        {
            IsActualDocument = true;

            // Get the document which is active
            var documentCurrent = RevitCentral.Data.Doc;
            var pathCurrent = documentCurrent.RetrieveLocalPath();

            var detailElementOutPaneList = UnfilteredDetailElements.ToList();
            // Paths whose file is gone are dropped, except the active document's own PathName,
            // which is kept even when it is not a file on disk.
            _monitoredPathsRvtDocuments = _monitoredPathsRvtDocuments.Where(path => File.Exists(path) || path == RevitCentral.Data.Doc.PathName).ToHashSet();
            var outPaneDocumentContainer = await CachedElements.GetDocumentContainer(documentCurrent.Title, pathCurrent);

            if (outPaneDocumentContainer != null)
            {
                detailElementOutPaneList.RemoveAll(e => e.DocumentOwnerId == outPaneDocumentContainer.HashId);
            }

            var list = new List<IDetailEntity>();
            try
            {
                var count = _monitoredPathsRvtDocuments.Count;
                NotActualDocumentTitles = string.Empty;
                IsActualDocument = true;

                var i = 1;
                var updatableProgress = new UpdatableProgress
                {
                    UpdatableTotalCount = count,
                    StatusMessage = "Scanning views in project..."
                };

                _ = _monitoredPathsRvtDocuments.FirstOrDefault(path => (string.IsNullOrEmpty(path) || File.Exists(path)) && path == RevitCentral.Data.Doc.RetrieveLocalPath());

                // One progress step per document. Only elements owned by the scanned path are
                // kept, so entries that the collector returns for other documents are not added
                // twice.
                foreach (var pathsRfaAndRvtDocument in _monitoredPathsRvtDocuments)
                {
                    var fileName = Path.GetFileName(pathsRfaAndRvtDocument);

                    updatableProgress.UpdatablesDone++;
                    updatableProgress.UpdatableName = fileName;
                    progress?.Report(updatableProgress);

                    var detailElementResult = await _revitDetailElementCollector.GetDetailElements(isUpdateImage, pathsRfaAndRvtDocument, jsonLibraryPath?? Services.DetailElements.ImageStorageAccess.GetDefaultLibraryJsonFullName()).ConfigureAwait(true);
                    var detailElementRvtDocument = detailElementResult.Return;

                    if (detailElementResult.OperationSucceeded)
                        list.AddRange(detailElementRvtDocument.Where(x=> x.DocumentOwnerPath == pathsRfaAndRvtDocument));

                    // For a path with no file on disk, such as the kept active document path, the
                    // elements owned by the current document's local path are added unless an
                    // element with the same Id is already listed.
                    if (!File.Exists(pathsRfaAndRvtDocument))
                    {
                        var currentDocumentElements = detailElementRvtDocument.Where(x => x.DocumentOwnerPath == pathCurrent);
                        foreach (var detailElem in currentDocumentElements)
                        {
                            if (!list.Any(de => de.Id == detailElem.Id))
                            {
                                list.Add(detailElem);
                            }
                        }
                    }

                    i++;

                    // Cancelling stops after the current document. The documents scanned so far
                    // still go through deduplication and caching below.
                    if (cancellationService != null)
                    {
                        if (cancellationService.IsCancellationRequested())
                        {
                            break;
                        }
                    }
                }

                // Staleness is checked only for cached containers whose path is still monitored. A
                // container flagged not actual, or one with any view image missing, adds its title
                // on its own line.
                var result = await CachedElements.ExtractAllDetailElements();

                foreach (var documentContainer in result.HashAndDocumentContainers.Select(e => e.Value).Where(x=> _monitoredPathsRvtDocuments.Contains(x.Path)).ToArray())
                {
                    if (documentContainer.IsActual)
                    {
                        if (documentContainer.DetailViewModels.Where(e => !File.Exists(e.Image)).ToArray().Any())
                        {
                            IsActualDocument = false;
                            NotActualDocumentTitles += documentContainer.TitleName + "\n";
                        }
                    }
                    else
                    {
                        IsActualDocument = false;
                        NotActualDocumentTitles += documentContainer.TitleName + "\n";
                    }
                }


                foreach (var detailViewModel in list)
                {
                    detailViewModel.ThumbnailVisible = File.Exists(detailViewModel.Image);
                }

                // Grouping by HashId keeps the first entity of each hash in list order, so the
                // document scanned first wins. The stable descending sort then puts loaded
                // entities before unloaded ones without reordering within each group.
                var groupedList = from x in list
                                  group x by x.HashId into y
                                  select y.First();

                list = groupedList.OrderByDescending(e => e.IsContentLoadedToProject).ToList();


                // Only scanned entities are cached. Shared views are appended afterwards, so they
                // never enter the cache from here.
                await CachedElements.UpdateDetailEntities(list);

                if (_sharedViews.Any())
                    list.AddRange(_sharedViews);

                // Scanned entities come before shared views in the list, so when both have the
                // same HashId the scanned one is kept.
                var groupedWithSharedViews = from x in list
                              group x by x.HashId into y
                              select y.First();

                var allElements = groupedWithSharedViews.OrderByDescending(e => e.IsContentLoadedToProject).ToList();

                UnfilteredDetailElements = new ObservableCollection<IDetailEntity>(allElements);

                if (isFilterElements)
                {
                    await FilterByName().ConfigureAwait(true);
                }
                SetHintMessage();

                // The refresh time is shown in UTC using the "f" pattern, a full date with a short
                // time.
                LastRefreshTimeMessage = $"{DateTime.Now.ToUniversalTime():f}";
                updatableProgress.StatusMessage = string.Empty;
                updatableProgress.UpdatableName = string.Empty;
            }
            catch (Exception e)
            {
                _ = MessageBoxDisplay.ShowAsync(
                    "Refresh occurs an error: " + e.Message + ", " + e.StackTrace + ". Please try again",
                    nameof(Resources.Default),
                    MessageBoxButton.OKCancel, MessageBoxImage.None,
                    MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel);

                _logger.Error(e, "Error on DetailElementViewModel : RefreshModels");
            }
        }

        /// <summary>
        /// Sets the search box hint from the unfiltered count and returns that count. A null list
        /// returns 0 and leaves the hint as it is. A count of 1 reads "Search your 1 loadable
        /// view", and larger counts use "views".
        /// </summary>
        public int SetHintMessage()
        {
            if (_unfilteredDetailElements == null)
                return 0;

            if (!_unfilteredDetailElements.Any())
            {
                SearchBarHintMessage = "There are zero (0) views to search";
                return 0;
            }

            var message = _unfilteredDetailElements.Count == 1 ? "view" : "views";
            SearchBarHintMessage = $"Search your {_unfilteredDetailElements.Count} loadable {message}";
            return _unfilteredDetailElements.Count;
        }

        /// <summary>
        /// Synchronous filtering wrapped in a completed Task. It does nothing before the window has
        /// loaded, on an empty list or on an empty clause. When the view model is not initialized,
        /// the exception it throws is caught and logged below.
        /// </summary>
        [ExecutionTime<DetailElementViewModel>(nameof(TimeFiltrationCapacity))]
        public Task FilterByName()
        {
            try
            {
                var time = Stopwatch.StartNew();

                var searchClause = SearchClause;

                if (!IsLoaded || !UnfilteredDetailElements.Any())
                {
                    return Task.CompletedTask;
                }

                if (string.IsNullOrEmpty(searchClause))
                {
                    return Task.CompletedTask;
                }

                // The count is reset before the initialization check, so a failed call still shows
                // zero found.
                FoundedCountElements = "0";
                if (!IsInitialized)
                    throw new Exception("Please Initialize DetailElementViewModel before filtering");

                _isNameFilterEnable = true;
                var collectionView = GetFilteredCollection();

                _isNameFilterEnable = true;
                if (collectionView.Cast<IDetailEntity>().ToArray().Any())
                {
                    IsElementsFound = true;
                    FoundedCountElements = FiltrationService.SourceCollectionWithRelatedFilters.Count().ToString();
                }
                else
                {
                    IsElementsFound = false;
                    ShowAllItems(searchClause);
                }

                time.Stop();
                var elapsed = time.Elapsed;
                TimeFiltrationCapacity = $"{elapsed.Seconds}.{elapsed.Milliseconds}";
            }
            catch (Exception e)
            {
                _logger.Error(e,"Error on DetailElementViewModel");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The dragged data is always the current selection, not necessarily the row under the
        /// pointer. With no selection the drag data and effects are left unset.
        /// </summary>
        public void StartDrag(IDragInfo dragInfo)
        {
            try
            {
                if (this.SelectedDetailItem is null)
                    return;

                dragInfo.Data = this.SelectedDetailItem;
                dragInfo.Effects = DragDropEffects.Move;
            }
            catch (Exception e)
            {
                _logger.Error(e,"Error on DetailElementViewModel");

            }
        }

        /// <summary>
        /// Every drag is allowed. StartDrag decides whether any data is actually attached.
        /// </summary>
        public bool CanStartDrag(IDragInfo dragInfo)
        {
            return true;
        }

        /// <summary>
        /// After a drop lands on a drop target, creation is switched off so the matching
        /// DragDropOperationFinished does nothing.
        /// </summary>
        public void Dropped(IDropInfo dropInfo)
        {
            dropInfo.Effects = DragDropEffects.None;
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            IsDroppedCreationEnabled = false;
        }

        private bool IsDroppedCreationEnabled { get; set; } = true;

        /// <summary>
        /// Creates the dragged view when the drag carried an entity with a non-None effect. A drop
        /// that Dropped has already handled skips creation once and turns it back on, so the next
        /// drag behaves normally.
        /// </summary>
        public async void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
            var data = dragInfo.Data;
            if (data is not IDetailEntity detailEntity || dragInfo.Effects == DragDropEffects.None)
                return;
            if (!IsDroppedCreationEnabled)
            {
                IsDroppedCreationEnabled = true;
                return;
            }

            try
            {
                // The create command is queued on the current dispatcher rather than run here, so
                // the drag operation finishes before placement starts.
                Dispatcher.CurrentDispatcher.InvokeAsync(() => CreateNewElementCommand.Execute(detailEntity));
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error on DetailElementViewModel");
            }
        }

        public void DragCancelled()
        {}

        public bool TryCatchOccurredException(Exception exception) => true;

        /// <summary>
        /// Replacing the list with an empty one goes through the setter and also empties the
        /// filtration service's source.
        /// </summary>
        public void Dispose()
        {
            UnfilteredDetailElements = new ObservableCollection<IDetailEntity>();
        }

        void ICanHandle<DetailViewModelsModifiedEvent>.Handle(DetailViewModelsModifiedEvent @event)
        {
        }
    }
}
