/*
 * Keeps a name-sorted list of family view models in step with a filtration service and a selection
 * service. The constructor wraps each family from the building service in a filterable wrapper and
 * hands that list to the filtration service. It then listens for criteria changes, registers with
 * the event system and runs a first filter. FilterFamilies applies the search clause, rebuilds the
 * visible list, restores a selection, raises a count event and refreshes the counters, hint and
 * timing text. Document, family and symbol change events dispose the wrappers, rebuild them from
 * the current families and filter again.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Revit.FamilyStudio.AggregatedEvents;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;
using Alreto.Revit.FamilyStudio.Services.Filtration;
using Alreto.Revit.FamilyStudio.Services.Filtration.Contractors;
using Alreto.Revit.FamilyStudio.Services.Filtration.Families;

namespace Alreto.Revit.FamilyStudio.ViewModels.CriteriaViewModels
{
    public class FiltrationViewModel : EventAggregatedObject, ICanHandle<DocumentChangedEvent>, ICanHandle<FilteredFamilyViewModelModifiedEvent>, ICanHandle<FilteredFamilySymbolModifiedEvent>
    {
        private FilterationInfoModes filterInfoMode;

        public FilterationInfoModes FilterInfoMode
        {
            get => filterInfoMode;
            set => SetProperty(ref filterInfoMode, value);
        }

        /// <summary>
        /// Backing field for FamiliesTotalCount; writing it directly skips the setter, so
        /// FilterInfoMode is not updated.
        /// </summary>
        public int familiesTotalCount;

        public int FamiliesTotalCount
        {
            get => familiesTotalCount;
            set
            {
                SetProperty(ref familiesTotalCount, value);
                // Runs after the count is stored, so the mode follows it: 0 gives EmptyFilters and
                // any other count gives FiltersBatch.
                FilterInfoMode = value == 0 ? FilterationInfoModes.EmptyFilters : FilterationInfoModes.FiltersBatch;
            }
        }

        /// <summary>
        /// Holds the elapsed filtering time as seconds-dot-milliseconds text, written at the end of
        /// FilterFamilies.
        /// </summary>
        private string _timeFiltrationCapacity = "0";

        public string TimeFiltrationCapacity
        {
            get => _timeFiltrationCapacity;
            set => SetProperty(ref _timeFiltrationCapacity, value);
        }

        private bool _showDuplicates = true;

        public bool ShowDuplicates
        {
            get => _showDuplicates;
            set => SetProperty(ref _showDuplicates, value);
        }

        private bool _isAllFilteredItemsShown = true;

        public bool IsAllFilteredItemsShown
        {
            get => _isAllFilteredItemsShown;
            set => SetProperty(ref _isAllFilteredItemsShown, value);
        }

        private string _searchHintValue;

        public string SearchHintValue
        {
            get => _searchHintValue;
            set => SetProperty(ref _searchHintValue, value);
        }

        private string _searchClause;

        public string SearchClause
        {
            get => _searchClause;
            set => SetProperty(ref _searchClause, value);
        }

        private ObservableCollection<FamilyViewModel> _filteredFamilyModels;

        public ObservableCollection<FamilyViewModel> FilteredFamilyModels
        {
            get => _filteredFamilyModels;
            set => SetProperty(ref _filteredFamilyModels, value);
        }

        private readonly IPropertyNotifyingService<ObservableCollection<FamilyViewModel>> _familyViewModelBuildingService;

        private ISelectionService<FamilyViewModel> _selectionService;

        public ISelectionService<FamilyViewModel> SelectionService
        {
            get => _selectionService;
            set => SetProperty(ref _selectionService, value);
        }

        private IFiltrationService<FilterableFamilyViewModel, FilterFamilyGuideEnum> _filterationService;

        public IFiltrationService<FilterableFamilyViewModel, FilterFamilyGuideEnum> FiltrationService
        {
            get => _filterationService;
            set => SetProperty(ref _filterationService, value);
        }

        public FiltrationViewModel(IEventAggregator eventAggregator,
                                   IFiltrationService<FilterableFamilyViewModel, FilterFamilyGuideEnum> filtrationFamilyService,
                                   ISelectionService<FamilyViewModel> selectionService, IPropertyNotifyingService<ObservableCollection<FamilyViewModel>> familyModelBuildingService) : base(eventAggregator)
        {
            _selectionService = selectionService;

            _filterationService = filtrationFamilyService;
            // ToList takes a snapshot, so the wrappers reflect the families as they are now; later
            // family changes reach the service only through HandleIfFamiliesUpdated.
            _filterationService.SourceCollection = familyModelBuildingService.NotifiableObject.Select(f => new FilterableFamilyViewModel(f)).ToList();
            _filterationService.FilterCriteriaChanged += FiltrationServiceFilterCriteriaChanged;

            // Assigned to the field, so no change notification fires before the first filter.
            _searchClause = "*";

            _familyViewModelBuildingService = familyModelBuildingService;
            // Gives the criteria-changed handler a non-null list to compare Count against.
            FilteredFamilyModels = new ObservableCollection<FamilyViewModel>();

            SubscribeToEventSystem();

            FilterFamilies();
        }

        private void UpdateSearchHintValue()
        {
            // Counts every family from the building service, not just the filtered ones.
            var familiesValue = _familyViewModelBuildingService.NotifiableObject.Count();

            if (familiesValue == 0)
            {
                SearchHintValue = $"There are zero (0) families to search";
                return;
            }

            // Exactly one family uses the singular; with 3 the hint reads "Search your 3 loadable
            // families".
            var postfixFamily = familiesValue == 1 ? "family" : "families";
            SearchHintValue = $"Search your {familiesValue} loadable {postfixFamily}";
        }

        public void FilterFamilies()
        {
            var filtrationTimeCapacity = Stopwatch.StartNew();
            // Captured before filtering so the same family can be selected again afterwards.
            var previouslySelectedFamily = SelectionService.SelectedViewModel;

            _filterationService.FilterBy(SearchClause);
            // A null filtered collection yields an empty list. The collection is replaced as a
            // whole rather than edited in place.
            FilteredFamilyModels = new ObservableCollection<FamilyViewModel>(_filterationService.FilteredCollection?.OrderBy(fm => fm.Name).ToArray() ?? Array.Empty<FamilyViewModel>());

            CheckFamilySelectionAfterFiltration(previouslySelectedFamily);

            // Raised before FamiliesTotalCount and IsAllFilteredItemsShown are refreshed below.
            EventAggregator.RaiseEvent(new CountNotifiedEvent());

            // Counts only source families that carry at least one criteria filter; with 10
            // families of which 4 have filters, the total is 4.
            FamiliesTotalCount = _filterationService.SourceCollection?.Count(tc => tc.CriteriaFilters.Any()) ?? 0;
            // With a total of 4, showing 4 families gives true and showing 3 gives false; a total
            // of 0 always gives true.
            IsAllFilteredItemsShown = FamiliesTotalCount == 0 || FilteredFamilyModels.Count == FamiliesTotalCount;

            UpdateSearchHintValue();

            filtrationTimeCapacity.Stop();
            var filtrationTimeCapacityElapsed = filtrationTimeCapacity.Elapsed;
            // Only the Seconds and Milliseconds parts are used, so 2 s 340 ms shows as "2.340".
            TimeFiltrationCapacity = $"{filtrationTimeCapacityElapsed.Seconds:0}.{filtrationTimeCapacityElapsed.Milliseconds:0}";
        }

        /// <summary>
        /// When something was selected before, the list's item with the same name and element type
        /// becomes selected; failing that, the first one with the same name; failing that, the
        /// first in the list.
        /// </summary>
        private void CheckFamilySelectionAfterFiltration(FamilyViewModel previouslySelectedFamily)
        {
            // With nothing selected before, the first filtered item is chosen, or null when the
            // collection is null or empty.
            if (previouslySelectedFamily == null)
            {
                SelectionService.SelectedViewModel = _filterationService.FilteredCollection?.FirstOrDefault();
                return;
            }

            // An empty result clears the selection, whatever was selected before.
            if (_filterationService.FilteredCollection == null || !_filterationService.FilteredCollection.Any())
            {
                SelectionService.SelectedViewModel = null;
                return;
            }

            if (previouslySelectedFamily != null &&
                _filterationService.FilteredCollection.FirstOrDefault(fvm => fvm.Name == previouslySelectedFamily.Name &&
                                                                      fvm.Element.Type == previouslySelectedFamily.Element.Type) is { } sameFamily)
            {
                SelectionService.SelectedViewModel = sameFamily;
            }
            else
            {
                // The collection is known to be non-empty here, so the final fallback always picks
                // an item.
                SelectionService.SelectedViewModel = _filterationService.FilteredCollection?.FirstOrDefault(fvm => fvm.Name == previouslySelectedFamily.Name) ?? _filterationService.FilteredCollection.FirstOrDefault();
            }
        }

        /// <summary>
        /// Unlike FilterFamilies, this keeps the service's order without sorting and leaves the
        /// selection, hint and timing untouched.
        /// </summary>
        private void FiltrationServiceFilterCriteriaChanged(object sender, FiltrationServiceChanged<FilterableFamilyViewModel, FilterFamilyGuideEnum> e)
        {
            // The list is left untouched only when it already shows the same families.
            if (_filterationService.FilteredCollection.Count == FilteredFamilyModels.Count && !_filterationService.FilteredCollection.Except(FilteredFamilyModels).Any()) return;

            FilteredFamilyModels = new ObservableCollection<FamilyViewModel>(_filterationService.FilteredCollection);

            // Gated on the stored FamiliesTotalCount but compared against a count recomputed from
            // the source collection.
            IsAllFilteredItemsShown = FamiliesTotalCount == 0 ||
                                      FilteredFamilyModels.Count == (_filterationService.SourceCollection?.Count(tc => tc.CriteriaFilters.Any()) ?? 0);

            EventAggregator.RaiseEvent(new CountNotifiedEvent());
        }

        private void HandleIfFamiliesUpdated()
        {
            // A null clause is reset to "*" before refiltering.
            if (SearchClause is null) SearchClause = "*";

            // The old wrappers are disposed before being replaced; SourceCollection must be
            // non-null here or the loop throws.
            foreach (var filteredFamilyViewModel in _filterationService.SourceCollection)
            {
                filteredFamilyViewModel.Dispose();
            }
            _filterationService.SourceCollection = _familyViewModelBuildingService.NotifiableObject.Select(f => new FilterableFamilyViewModel(f)).ToList();

            FilterFamilies();
            // FilterFamilies has already raised a count event, so listeners get it twice per
            // rebuild.
            EventAggregator.RaiseEvent(new CountNotifiedEvent());
        }

        protected override void OnDispose()
        {
            // Detaches the handler attached in the constructor.
            _filterationService.FilterCriteriaChanged -= FiltrationServiceFilterCriteriaChanged;
        }

        /// <summary>
        /// All three events go through the same full rebuild and refilter.
        /// </summary>
        public void Handle(DocumentChangedEvent @event)
        {
            HandleIfFamiliesUpdated();
        }

        public void Handle(FilteredFamilyViewModelModifiedEvent @event)
        {
            HandleIfFamiliesUpdated();
        }

        public void Handle(FilteredFamilySymbolModifiedEvent @event)
        {
            HandleIfFamiliesUpdated();
        }
    }
}
