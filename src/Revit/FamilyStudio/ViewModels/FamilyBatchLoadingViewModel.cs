using Alreto.Common.RevitAPI;
using Alreto.Common.RevitExtender;
using Alreto.Common.Utilities.CommonServices;
using Alreto.Common.WPFEssentials.Cancellation;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.AggregatedEvents;
using Alreto.Revit.FamilyStudio.Models.Filtration;
using Alreto.Revit.FamilyStudio.RevitLayer;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.Services.Filtration;
using Alreto.Revit.FamilyStudio.Services.Filtration.Contractors;
using Alreto.Revit.FamilyStudio.Services.Filtration.Families;
using Alreto.Revit.FamilyStudio.Views.Controls;
using Autodesk.Revit.DB;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace Alreto.Revit.FamilyStudio.ViewModels
{
    /// <summary>
    /// ViewModel for the Secondary Window Base in the Ready Families region.
    /// </summary>
    public class FamilyBatchLoadingViewModel : SecondaryWindowViewModelBase
    {
        // Fields
        private bool isUpdating;
        
        private ObservableCollection<NonLoadedFamilyMetaDataVM> _nonLoadedFamilies;
        private string _searchClause;
        private string _emptySearchClause;
        private ObservableCollection<string> _previousSearchResults = new ObservableCollection<string>();
        private bool _allFamiliesChecked;
        private bool _nothingMatching;
        private IFiltrationService<FilterableFamilyViewModel, FilterFamilyGuideEnum> _filtrationService;
        private INonLoadedFamilyConverter _nonLoadedFamilyConverter;
        private IPropertyNotifyingService<ObservableCollection<FamilyViewModel>> _familyViewModelBuildingService;

        private readonly IRevitWorkerService _revitWorkerService;
        private readonly ILogger _logger;
        private readonly IDialogService _dialogService;
        private readonly IStringFilter _stringFilter;

        private bool _closed;
        private readonly SearchViewModel _searchViewModel;

        // Properties
        public ObservableCollection<NonLoadedFamilyMetaDataVM> NonLoadedFamiliesViewModel
        {
            get => _nonLoadedFamilies;
            set
            {
                ObservableCollection<NonLoadedFamilyMetaDataVM> oldValue = _nonLoadedFamilies;

                // Both loops use All with a lambda that always returns true, so they visit every
                // item. Handlers are taken off the old collection before the swap, so replaced
                // items no longer update AllFamiliesChecked. They are then added to every item of
                // the new one.
                oldValue?.All(fs =>
                { fs.IsCheckedChanged -= FamilySymbol_IsCheckedChanged; return true; });

                SetProperty(ref _nonLoadedFamilies, value);

                NonLoadedFamiliesViewModel.All(fs =>
                    { fs.IsCheckedChanged += FamilySymbol_IsCheckedChanged; return true; } );

            }
        }
        public string SearchClause
        {
            get => _searchClause;
            set => SetProperty(ref _searchClause, value);
        }
        public string EmptySearchClause
        {
            get => _emptySearchClause;
            set => SetProperty(ref _emptySearchClause, value);
        }
        public bool AllFamiliesChecked
        {
            get => _allFamiliesChecked;
            set => SetProperty(ref _allFamiliesChecked, value);
        }
        public bool NothingMatching
        {
            get => _nothingMatching;
            set => SetProperty(ref _nothingMatching, value);
        }   
        public IFiltrationService<FilterableFamilyViewModel, FilterFamilyGuideEnum> FiltrationService
        {
            get => _filtrationService;
            set => SetProperty(ref _filtrationService, value);
        }
        public INonLoadedFamilyConverter NonLoadedFamilyConverter
        {
            get => _nonLoadedFamilyConverter;
            set => SetProperty(ref _nonLoadedFamilyConverter, value);
        }
        public ObservableCollection<string> PreviousSearchResults
        {
            get => _previousSearchResults;
            set => SetProperty(ref _previousSearchResults, value);
        }
        public IPropertyNotifyingService<ObservableCollection<FamilyViewModel>> FamilyViewModelBuildingService
        {
            get => _familyViewModelBuildingService;
            private set => SetProperty(ref _familyViewModelBuildingService, value);
        }

        // Commands
        public ICommand ToggleCheckAllCommand { get; set; }
        public ICommand BatchLoadCommand { get; set; }
        public ICommand SearchOnEnterCommand { get; set; }
        public ICommand CloseCommand { get; set; }

        // Constructors
        public FamilyBatchLoadingViewModel(INonLoadedFamilyConverter nonLoadedFamilyConverter,
                                    IEventAggregator eventAggregator,
                                    IWindowService windowService,
                                    IDispatcherService dispatcherService,
                                    IFiltrationService<FilterableFamilyViewModel, FilterFamilyGuideEnum> filtrationService,
                                    IRevitWorkerService revitWorkerService,
                                    IDialogService dialogService,
                                    IStringFilter stringFilter,
                                    ILogger logger,
                                    IPropertyNotifyingService<ObservableCollection<FamilyViewModel>> familyModelBuildingService,
                                    IProgressServiceLocator progressServiceLocator,
                                    SearchViewModel searchViewModel) :
            base(eventAggregator, windowService, dispatcherService, progressServiceLocator, "Family Batch Loading")
        {
            NonLoadedFamilyConverter = nonLoadedFamilyConverter;
            NonLoadedFamiliesViewModel = new ObservableCollection<NonLoadedFamilyMetaDataVM>();
            AllFamiliesChecked = true;
            _stringFilter = stringFilter;
            FamilyViewModelBuildingService = familyModelBuildingService;

            SearchOnEnterCommand = new RelayCommand(ApplySearch);
            ToggleCheckAllCommand = new RelayCommand(ToggleCheckAll);
            BatchLoadCommand = new RelayCommand<IDialogWindow>(LoadFamilies);
            CloseCommand = new RelayCommand<IDialogWindow>(w => Close(w, DialogResults.Cancel));

            // Initialize IFiltrationService
            _filtrationService = filtrationService;
            _logger = logger;
            _revitWorkerService = revitWorkerService;
            _dialogService = dialogService;
            ConfigureFilterationService(familyModelBuildingService);
            _closed = false;
            _searchViewModel = searchViewModel;

            dialogService.Closed += DialogService_Closed;
        }

        private void DialogService_Closed(object sender, EventArgs e)
        {
            // Cancel must run only once. This guard is shared with Close, so closing through the
            // dialog service after Close has run, or the other way round, does nothing.
            if (_closed) { return; }
            _closed = true;
            Cancel();
        }

        private async void LoadFamilies(IDialogWindow window)
        {
            try
            {
                _logger.Information("Initializing family loading.");
                IProgressService currentViewProgressService = _progressServiceLocator.GetProgressService(GetType());
                IProgressService mainViewProgressService = _progressServiceLocator.GetProgressService(typeof(MainViewModel));
                // While a batch runs, only this dialog offers cancelling. The main view's progress
                // cannot cancel the shared work.
                mainViewProgressService.CanCancel = false;
                currentViewProgressService.CanCancel = true;
                
                // Notifications from the family view model service are paused so that each
                // LoadFamily call does not rebuild the family collections. They resume on every way
                // out of the load, after the first agent is re-initialized when the loop ends.
                RevitFamilyViewModelNotifyingCenter notifyingCenter = FamilyViewModelBuildingService as RevitFamilyViewModelNotifyingCenter;
                notifyingCenter.Pause();

                IProgressReporter reporter = currentViewProgressService.GetReporter();
                ICancellationService cancellationService = _progressServiceLocator.GetCancellationService(GetType());
                StringBuilder logInfo = new StringBuilder();
              
                await RevitContextUtilities.DoInRevitContextAsync(() =>
                {
                    // Document-changed listeners stay detached for the whole batch. They are
                    // attached again after the summary, also when the transaction body throws.
                    RevitCentral.Data.DeAttachDocumentChangedListeners();
                    return new GenericDoableOperationResult();
                });

                await _revitWorkerService.DoWork(() =>
                { 
                return RevitContextUtilities.DoInRevitContextWithTransactionAsync(() =>
                {
                    try
                    {
                        // Some important helper vars
                        List<NonLoadedFamilyMetaDataVM> toLoadList = NonLoadedFamiliesViewModel.Where(fvm => fvm.IsAnyChecked).ToList();
                        // UpdatablesDone counts the families done: each family is reported, then
                        // counted. With 3 families, the reports read 0 of 3, 1 of 3, 2 of 3, and
                        // the closing "Updating search.." report reads 3 of 3.
                        UpdatableProgress updatableProgress = new UpdatableProgress
                        {
                            UpdatableTotalCount = toLoadList.Count,
                            StatusMessage = "Loading Families",
                            UpdatablesDone = 0
                        };
                        bool success = true;
                        List<(string, List<string>, bool)> loadedFamilies = new List<(string, List<string>, bool)>();
                        List<(string, List<string>, bool)> failedFamilies = new List<(string, List<string>, bool)>();
                        logInfo.AppendLine("Results of batch loading:\n");

                        foreach (NonLoadedFamilyMetaDataVM metaVM in toLoadList)
                        {
                            try
                            {
                                FamilyStudioLoadingOptions loadingOption = new FamilyStudioLoadingOptions(_dialogService, _windowService,
                                                    new FamilyLoadingViewModel("Family Already Exists")
                                                    { FamilyName = metaVM.Name });
                                updatableProgress.UpdatableName = metaVM.Name;

                                // Conditional loading for when all or not all symbols are to be loaded from a family 
                                bool familySucceeded = true;
                                // A fully ticked family is loaded in one LoadFamily call.
                                // Otherwise each ticked type is loaded on its own with
                                // LoadFamilySymbol from the same path.
                                if (metaVM.IsAllChecked)
                                {
                                    reporter.Report(updatableProgress);
                                    bool familyLoaded = RevitCentral.Data.Doc.LoadFamily(metaVM.Path, loadingOption, out _);
                                    // The &= means a family counts as loaded only if every call
                                    // for it returned true. With 3 ticked types and one false
                                    // result, the whole family is listed as failed.
                                    familySucceeded &= familyLoaded;

                                    // Cancellation is checked after each load call, not before it.
                                    // The current family or type is therefore always finished
                                    // first. The result still reports success, so an interrupted
                                    // batch is not shown as an error, and the summary then holds
                                    // only the interruption line.
                                    if (cancellationService.IsCancellationRequested())
                                    {
                                        logInfo.AppendLine("Batch loading process was interrupted..");
                                        return new GenericDoableOperationResult { OperationSucceeded = true };
                                    }
                                    
                                }
                                else
                                {
                                    // Each ticked type reports progress after its own load, with
                                    // the type and family named in the status.
                                    foreach (NonLoadedFamilySymbolMetaDataVM symbol in metaVM.FamilySymbols.Where(f => f.IsChecked))
                                    {
                                        bool typeLoaded = RevitCentral.Data.Doc.LoadFamilySymbol(metaVM.Path, symbol.Name, loadingOption, out _);
                                        updatableProgress.UpdatableName = "Type: " + symbol.Name + " in Family \"" + metaVM.Name + "\"";
                                        reporter.Report(updatableProgress);
                                        familySucceeded &= typeLoaded;
                                        if (cancellationService.IsCancellationRequested())
                                        {
                                            logInfo.AppendLine("Batch loading process was interrupted..");
                                            return new GenericDoableOperationResult { OperationSucceeded = true };
                                        }

                                    }
                                }

                                // The recorded type names are the ticked ones. When IsAllChecked
                                // is set, the third tuple item tells the summary to print "All
                                // types included" instead of the list.
                                if (familySucceeded)
                                {
                                    loadedFamilies.Add((metaVM.Name, metaVM.FamilySymbols.Where(f => f.IsChecked).Select(f => f.Name).ToList(), metaVM.IsAllChecked));
                                }
                                else
                                {
                                    failedFamilies.Add((metaVM.Name, metaVM.FamilySymbols.Where(f => f.IsChecked).Select(f => f.Name).ToList(), metaVM.IsAllChecked));

                                }
                                // The counter advances only when no exception was thrown. A family
                                // that throws is still added to the failed list, but it does not
                                // advance the progress.
                                updatableProgress.UpdatablesDone++;
                               
                            }
                            catch (Exception e)
                            {
                                _logger.Error("Error at family " + metaVM?.Name + "\n" + e.ToString() + "\nAt batch loading.");
                                failedFamilies.Add((metaVM.Name, metaVM.FamilySymbols.Where(f => f.IsChecked).Select(f => f.Name).ToList(), metaVM.IsAllChecked));
                                // Only an exception clears success. A load call that returns false
                                // puts the family in the failed list but leaves the overall result
                                // successful.
                                success = false;
                            }
                        }

                        updatableProgress.StatusMessage = "Updating search..";
                        reporter.Report(updatableProgress);
                        // One last cancellation check comes before the search data is rebuilt. If
                        // it triggers, no result lists are written.
                        if (cancellationService.IsCancellationRequested())
                        {
                            logInfo.AppendLine("Batch loading process was interrupted..");
                            return new GenericDoableOperationResult { OperationSucceeded = true };
                        }

                        // The first agent is re-initialized so the family collection includes the
                        // newly loaded families before notifications resume.
                        notifyingCenter.NotifyingAgents.First().InitializeNotifiableObject();
                        if (loadedFamilies.Count > 0)
                        {
                            logInfo.AppendLine("Successfully loaded families:\n");
                            foreach ((string, List<string>, bool) fam in loadedFamilies)
                            {
                                if (fam.Item3)
                                {
                                    logInfo.AppendLine("- Family: " + fam.Item1 + " - All types included");
                                }
                                else
                                {
                                    logInfo.AppendLine("- Family: " + fam.Item1 + " - with types:");
                                    foreach (string typeName in fam.Item2)
                                    {
                                        logInfo.AppendLine("-- Family type: " + typeName);
                                    }
                                    logInfo.AppendLine();
                                }
                            }
                        }
                        if (failedFamilies.Count > 0)
                        {
                            // The wording switches between singular and plural. A single failed
                            // family gives the singular text.
                            logInfo.AppendLine(failedFamilies.Count == 1 ? "Unable to load the following family or one of its types:\n" :
                                "Unable to load the following families or one of their types:\n");
                            logInfo.AppendLine("Make sure no family is identical to one of the families loaded in the active Revit project.\n");
                            foreach ((string, List<string>, bool) fam in failedFamilies)
                            {
                                logInfo.AppendLine("- Family: " + fam.Item1);
                            }
                        }

                        return new GenericDoableOperationResult { OperationSucceeded = success };
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e.ToString() + "\nAt batch loading.");
                        return new GenericDoableOperationResult { OperationSucceeded = false };
                    }
                    finally
                    {
                        // Cancelled and failed loads resume the notifications too.
                        notifyingCenter.Unpause();
                    }

                }, RevitCentral.Data.Doc, "Family loading");
                }, false, currentViewProgressService, mainViewProgressService)
                    .ConfigureAwait(true);
                // The summary is shown only after the transaction finishes. The dialog is then
                // closed, the page's filtration takes the rebuilt family list and the main search
                // is filtered again, so the loaded families drop out of the non-loaded view.
                await MessageBoxDisplay.ShowAsync(logInfo.ToString(), "Batch Loading",
                    MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None,
                    MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information,
                    AlretoMessageBoxOptions.OkCancel);
                Close(window, DialogResults.Yes);
                EventAggregator.RaiseEvent(new DocumentChangedEvent());
                _searchViewModel.FiltrationViewModel.FilterFamilies();
                await RevitContextUtilities.DoInRevitContextAsync(() =>
                {
                    // This reattaches the listeners that were detached before the batch. It runs
                    // after Close, so it still happens once the dialog is gone.
                    RevitCentral.Data.AttachDocumentChangedListeners();
                    return new GenericDoableOperationResult();
                });
            }
            catch(Exception e)
            {
                _logger.Error($"Error at family loading: {e}");
            }
        }
        private void FamilySymbol_IsCheckedChanged(object sender, EventArgs e)
        {
            // Recursion was happening here
            if (isUpdating) return;
            isUpdating = true;
            AllFamiliesChecked = NonLoadedFamiliesViewModel.All(fvm => fvm.IsAllChecked);
            isUpdating = false;
        }
        private void ToggleCheckAll()
        {
            _logger.Information("Toggling check all in family batch loading.");
            try
            {
                // Every type is set to the inverse of the current AllFamiliesChecked, and then the
                // flag itself is flipped. The isUpdating guard stops each per-type change from
                // recomputing AllFamiliesChecked part way through. Example: if the flag is true,
                // every type is unticked and the flag becomes false.
                if (isUpdating) return;
                isUpdating = true;
                foreach (NonLoadedFamilyMetaDataVM metaVM in NonLoadedFamiliesViewModel)
                {
                    metaVM.FamilySymbols.All(symbol =>
                    { symbol.IsChecked = !AllFamiliesChecked; return true; });
                }
                AllFamiliesChecked = !AllFamiliesChecked;
                isUpdating = false;
            }
            catch(Exception e)
            {
                _logger.Error($"Error at family loading: {e}");
            }
        }
        private void ConfigureFilterationService(IPropertyNotifyingService<ObservableCollection<FamilyViewModel>> familyModelBuildingService)
        {
            // The critical and defining part when using the generic service
            _filtrationService.SourceCollection =
                familyModelBuildingService.NotifiableObject.Where(f => f.Element.Type == Abstract.RevitEntityType.Virtual).Select(f => new FilterableFamilyViewModel(f)).ToList();
            
            // All filters read SearchClause when they run, not when they are created, so they
            // always use the current text.
            _filtrationService.Filters = GetFilters(familyModelBuildingService);

            // Register to event
            _filtrationService.FilterCriteriaChanged += FiltrationServiceFilterCriteriaChanged;
        }
        private void FiltrationServiceFilterCriteriaChanged(object sender, FiltrationServiceChanged<FilterableFamilyViewModel, FilterFamilyGuideEnum> e)
        {
            NonLoadedFamiliesViewModel = new ObservableCollection<NonLoadedFamilyMetaDataVM>(NonLoadedFamilyConverter.Convert(FiltrationService.FilteredCollection));
        }
        private void AdjustPreviousSearchPane()
        {
            // The oldest entry is dropped once more than 4 are stored, before the new one is
            // added. This keeps at most 5.
            if (PreviousSearchResults.Count > 4)
                PreviousSearchResults.RemoveAt(0);

            // A clause is remembered only if it produced results and is not already in the list.
            if (NonLoadedFamiliesViewModel.Count != 0 && !PreviousSearchResults.Contains(SearchClause))
                PreviousSearchResults.Add(SearchClause);
        }
        private void Close(IDialogWindow window, DialogResults result)
        {
            // Close is guarded with the same flag as DialogService_Closed. Cancel and Dispose run
            // at most once, and a second call does not set the dialog result again.
            if (_closed) { return; }
            _closed = true;
            Cancel();
            Dispose();
            window.SetDialogResult(result);
        }


        /// <summary>
        /// This method is immensely important as it binds the search functionality.
        /// It returns <see cref="FilterableFamilyViewModel"/> instances since
        /// these contain <see cref="CriteriaFilter{T, TCriteriaEnum}"/> instances for each property.
        /// <para>The implementation demands that some hard rules on how to design the search are to be met.</para>
        /// <para>Firstly, the search should have reusable predicates so that it can be easily contributed to. Pay attention to the local method.
        /// Secondly, a filter that is unlimited in depth should implement inner predicates in a separate class. This ensures consistency
        /// and keeping an eye for the <see cref="FilterFamilyGuideEnum.ParameterValueFilter"/> or public local methods like
        /// <see cref="FilterableFamilyViewModel.GetFamilyType(FilterableFamilyViewModel, string)"/>
        /// , which is a public local method.</para>
        /// <para>Take note that, regarding the <see cref="CriteriaFilter{T, TCriteriaEnum}.HasContent"/> property, that it is true if it should impose restrictions at its corresponding
        /// filtering expression and false otherwise.</para>
        /// <para>Finally, it is important to note that all criteria filters will be run even if no search expression is provided. This is on purpose and, even if harder to implement,
        /// important for the proper separation and definition of what gets shown and hidden. Later on filters are to be added as not all search functionality is supported either do to the workload
        /// or not fully finished implementation.</para>
        /// </summary>
        /// <param name="familyModelBuildingService"></param>
        /// <returns>An array of criteria filters. Criteria filters are a class of the utility built to allow
        /// a generic way of defining and filtering instances.
        /// </returns>
        private CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>[] GetFilters(IPropertyNotifyingService<ObservableCollection<FamilyViewModel>> familyModelBuildingService)
        {
            return new CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>[]
            {
                // This is a basic filter that allows request for filterable families with names that fit a certain criteria.
                new CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>(FilterFamilyGuideEnum.FamilyNameFilter, false,
                fam => _stringFilter.Passes(fam.Name, SearchClause)),

                // This shows through a nested loop how hierarchical filtering expressions can be written. Unlimited - limited types are the ones described above.
                new CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>(FilterFamilyGuideEnum.TypeNameFilter, false,
                fam => {
                    // Local helpers
                    bool result = false;

                    // ButVhat might happen is that one might search without any type in the rvt family and our case will jump in. A basic safeguard in-place.
                    if (!fam.Property.FamilyTypes.Any())
                        return SearchClause.Contains('*') || SearchClause.Contains('?');

                    // The loop
                    foreach (FamilySymbolViewModel type in fam.Property.FamilyTypes)
                    {
                        // The search stops at the first type whose name passes.
                        result = _stringFilter.Passes(type.Name, SearchClause);
                        if (result)
                            break;
                    }
                    return result;
                    }),

                new CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>(FilterFamilyGuideEnum.CategoryNameFilter, false,
                fam => _stringFilter.Passes(fam.Property.Category, SearchClause)),

                new CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>(FilterFamilyGuideEnum.ParameterNameFilter, false,
                fam => {
                    bool result = false;

                    if (!fam.Property.FamilyTypes.Any())
                        return SearchClause.Contains('*') || SearchClause.Contains('?');

                    // Parameter names are taken from the first type only. Types in the same family
                    // are treated as sharing one parameter set.
                    FamilySymbolViewModel firstType = fam.Property.FamilyTypes.FirstOrDefault();
                    
                    // A first type with no parameters follows the same wildcard-only rule as a
                    // family with no types.
                    if (!firstType.Parameters.Any())
                        return SearchClause.Contains('*') || SearchClause.Contains('?');

                    foreach (ParameterViewModel pvm in firstType.Parameters)
                    {
                        result = _stringFilter.Passes(pvm.RevitParameter.Name, SearchClause);
                        if (result)
                            break;
                    }
                    return result;
                    }),

                new CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>(FilterFamilyGuideEnum.ParameterValueFilter, false,
                fam => {
                    bool result = false;

                    if (!fam.Property.FamilyTypes.Any())
                        return SearchClause.Contains('*') || SearchClause.Contains('?');

                    foreach (FamilySymbolViewModel type in fam.Property.FamilyTypes)
                    {
                        // A type with no parameters ends the whole search for this family with the
                        // wildcard rule. Types after it are not checked.
                        if (!type.Parameters.Any())
                            return SearchClause.Contains('*') || SearchClause.Contains('?');

                        foreach (ParameterViewModel pvm in type.Parameters)
                        {
                            // Values are compared as strings, so the match follows each
                            // parameter's string form rather than its numeric value.
                            result = _stringFilter.Passes(pvm.ValueAsString, SearchClause);
                            if (result)
                                break;
                        }
                        // Once a match is found, the outer loop stops as well as the inner one.
                        if (result)
                            break;
                    }
                    return result;
                    }),

                new CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>(FilterFamilyGuideEnum.TagsFilter, false,
                fam => fam.Tags != null && fam.Tags.Any(t => _stringFilter.Passes(t, SearchClause))),

                // On purpose we don't research virtual families
                new CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>(FilterFamilyGuideEnum.DuplicatesVisibilityFilter, true,
                fam => fam.Element.Type != Abstract.RevitEntityType.Loaded && familyModelBuildingService.NotifiableObject.Any(f => f.Element.Type == Abstract.RevitEntityType.Loaded && f.Name == fam.Name)),
            };
        }
        public void ApplySearch()
        {
            try
            {
                _logger.Information("Initializing apply search in family batch loading.");
                AdjustPreviousSearchPane();

                // This replaces the shown list with the filtered result. The setter rewires the
                // check handlers.
                NonLoadedFamiliesViewModel = new ObservableCollection<NonLoadedFamilyMetaDataVM>(NonLoadedFamilyConverter.Convert(_filtrationService.FilterBy(SearchClause)));

                // Nothing matches when every filtered entry has no criteria filters left. This
                // also holds when the filtered collection is empty.
                NothingMatching = FiltrationService.FilteredCollection.All(x => !x.CriteriaFilters.Any());

                // The clause is kept so the empty-result message can show what was searched for.
                if (NothingMatching)
                    EmptySearchClause = SearchClause;
            }
            catch (Exception e)
            {
                // Search should not lock the widget windows
                MessageBox.Show("Please contact Alreto for the following error: " + e.Message, "Search Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                _logger.Error($"Error at applying search filters in family batch loading: {e}");
            }
        }
        /// <summary>
        /// This implements the <see cref="ViewModelBase.OnDispose"/> method.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            // The filtration service is disposed together with this view model. Afterwards it is
            // not used again here.
            FiltrationService.Dispose();
            // This removes the handler added in the constructor, so a closed view model is not
            // reached through the dialog service.
            _dialogService.Closed -= DialogService_Closed;
        }
    }
}
