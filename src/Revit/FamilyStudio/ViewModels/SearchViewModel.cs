/*
 * Drives the family search box: it turns the entered clause into filtering on FiltrationViewModel,
 * keeps up to five recent clauses, and announces state changes through the event aggregator. In
 * demo mode the string filter trims the clause against a fixed word list. If nothing survives, a
 * demo screen is requested and the view returns home. If only part survives, a partial-demo notice
 * is raised and the search still runs. Once a detail view model has been created, it is refreshed
 * with the same clause. Document changes refresh the details when the main view is in detailed
 * mode, then reapply the search.
 */
using Alreto.Common.Utilities.CommonServices;
using Alreto.Common.Utilities.CommonServices.License;
using Alreto.Common.Utilities.Extensions;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Revit.FamilyStudio.AggregatedEvents;
using Alreto.Revit.FamilyStudio.ViewModels.CriteriaViewModels;
using Alreto.Revit.FamilyStudio.ViewModels.DetailElements;
using Alreto.Revit.FamilyStudio.Views.Controls;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Alreto.Revit.FamilyStudio.ViewModels
{
    public class SearchViewModel : EventAggregatedObject, ICanHandle<DocumentChangedEvent>
    {

        /// <summary>
        /// The demo-mode vocabulary, used both to decide whether a demo search is allowed and to
        /// trim the clause.
        /// </summary>
        private readonly List<string> _demoStrings = new(10)
        {
            "door", 
            "window",
            "chair", 
            "fire", 
            "control", 
            "tag", 
            "puppy", 
            "love", 
            "family", 
            "stuff"
        };

        /// <summary>
        /// Resolved from the host on first read and then cached in the field below.
        /// </summary>
        public DetailElementViewModel DetailElementViewModel =>
            _detailElementViewModel ??= Host.Instance.GetService<DetailElementViewModel>();

        private DetailElementViewModel? _detailElementViewModel;

        private string? _searchClause;
        private FiltrationViewModel _filtrationViewModel;
        private readonly ILicenseService _licenseService;
        private readonly IStringFilter _stringFilter;
        private ObservableCollection<string> _previousSearchResults = new ObservableCollection<string>();

        public string? SearchClause
        {
            get { return _searchClause; }
            set { SetProperty(ref _searchClause, value); }
        }
        public FiltrationViewModel FiltrationViewModel 
        { 
            get => _filtrationViewModel;
            set => SetProperty(ref _filtrationViewModel, value);
        }
        public ObservableCollection<string> PreviousSearchResults
        {
            get => _previousSearchResults;
            private set => SetProperty(ref _previousSearchResults, value);
        }
        
        public ICommand ToggleSearchCommand { get; set; }
        public ICommand SearchOnEnterCommand { get; set; }
        public ICommand FocusOutOfSearchCommand { get; set; }
        # region Constructor

        public SearchViewModel(IEventAggregator eventAggregator, IStringFilter stringFilter,
            ILicenseService licenseService, FiltrationViewModel filtrationViewModel) :
            base(eventAggregator)
        {
            _licenseService = licenseService;
            _stringFilter = stringFilter;
            SubscribeToEventSystem();
            FiltrationViewModel = filtrationViewModel;
            SearchOnEnterCommand = new RelayCommand(SearchOnEnter);
            FocusOutOfSearchCommand = new RelayCommand(FocusOutOfSearch);
            ToggleSearchCommand = new RelayCommand<string>(NotifyForWindowState);
        }

        # endregion

        #region Helper Methods

        private void FocusOutOfSearch()
        {
            // Leaving the box with an empty or blank clause raises SearchAppliedEvent in the Intro
            // state; a valid clause changes nothing.
            if (InvalidSearchClause())
            {
                EventAggregator.RaiseEvent(new SearchAppliedEvent { SearchViewModel = this, State = MainViewModelState.Intro });
            }
        }

        public void SearchOnEnter()
        {
            // Pressing Enter with an empty or blank clause returns home instead of searching.
            if(InvalidSearchClause())
            {
                EventAggregator.RaiseEvent(new ReturnToHomeEvent { SearchViewModel = this, State = MainViewModelState.Intro });
            }
            else ApplySearch();
        }

        public bool InvalidSearchClause()
        {
            // Null, "" and all-space strings such as "   " are invalid; a clause of tabs or other
            // whitespace counts as valid because only ' ' is checked.
            return string.IsNullOrEmpty(SearchClause) || SearchClause.All(c => c == ' ');
        }

        public void ClearSearch()
        {
            SearchClause = string.Empty;
        }

        /// <summary>
        /// The string argument is ignored; the command always returns home.
        /// </summary>
        private void NotifyForWindowState(String searchClose)
        {
             EventAggregator.RaiseEvent(new ReturnToHomeEvent { SearchViewModel = this, State = MainViewModelState.Intro });
        }

        private void ApplySearch()
        {
            try
            {
                if (InvalidSearchClause())
                {
                    // Only Handle can reach this branch, because SearchOnEnter checks the clause
                    // first; the filtered list is emptied instead of refiltered.
                    this.FiltrationViewModel.FilteredFamilyModels.Clear();
                }
                else if (OutOfLicenseSearch())
                {
                    // No part of the clause passes the demo filter, so no search runs: the demo
                    // screen is requested, then the view returns home.
                    EventAggregator.RaiseEvent(new RequestDemoScreenEvent
                        { SearchViewModel = this, OutOfDemoMode = OutOfDemoMode.AllOutOfDemo });
                    EventAggregator.RaiseEvent(new ReturnToHomeEvent
                        { SearchViewModel = this, State = MainViewModelState.Intro });
                }
                else
                {
                    if (PartiallyOutOfLicenseSearch())
                    {
                        // Part of the clause falls outside the demo list, so a notice is raised
                        // and the search continues with the trimmed clause.
                        EventAggregator.RaiseEvent(new RequestDemoScreenEvent
                            { SearchViewModel = this, OutOfDemoMode = OutOfDemoMode.PartiallyOutOfDemo });
                    }

                    // The history records the clause as typed, before any demo trimming.
                    AdjustPreviousSearchPane();// We remember the previous searches
                    var filterString = this.AdjustStringIfDemoVersion();
                    this.FiltrationViewModel.SearchClause = filterString;
                    this.FiltrationViewModel.FilterFamilies();
                    // Raised after filtering, so the count reflects the new results.
                    EventAggregator.RaiseEvent(new CountNotifiedEvent());
                    EventAggregator.RaiseEvent(new SearchAppliedEvent
                            { SearchViewModel = this, State = MainViewModelState.Active });
                }
                // Tests the field, not the property, so this never creates the detail view model;
                // it runs only once something has read DetailElementViewModel, including after the
                // blank and out-of-license branches.
                if(_detailElementViewModel is not null)
                {

                    DetailElementViewModel.SearchClause = AdjustStringIfDemoVersion();
                    // The returned task is not awaited, so ApplySearch returns before the detail
                    // search finishes and that search's exceptions do not reach the catch below.
                    DetailElementViewModel.SearchOnEnter().ConfigureAwait(false);
                }
            }
            catch (System.Exception e)
            {
                // Any failure while filtering or raising events ends here and is shown to the user
                // with the exception message instead of being thrown.
                MessageBoxDisplay.ShowAsync("Please contact Alreto for the following error: " + e.Message, "Search Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly,
                    MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel);
            }
        }

        private bool PartiallyOutOfLicenseSearch()
        {
            // True in demo mode when AllWordsInsideWord fails for the clause against the demo
            // list.
            return _licenseService.IsDemoMode() && !SearchClause.AllWordsInsideWord(_demoStrings, true);
        }

        private bool OutOfLicenseSearch()
        {
            return _licenseService.IsDemoMode() &&
                   string.IsNullOrEmpty(_stringFilter.CherryPickStringPasses(SearchClause, _demoStrings, true));
        }

        private string? AdjustStringIfDemoVersion()
        {
            // Outside demo mode the clause is used unchanged; in demo mode the result can be
            // shorter than the clause, or empty.
            if (!_licenseService.IsDemoMode()) return SearchClause;

            var result = _stringFilter.CherryPickStringPasses(SearchClause, _demoStrings, true);
            return result;
        }

        /// <summary>
        /// Drops the oldest entry once more than four are held and the clause is new, then adds the
        /// clause only if new, so at most five remain.
        /// </summary>
        private void AdjustPreviousSearchPane()
        {
            // Example: holding a, b, c, d and e, the new clause f drops a and is appended, leaving
            // b to f; repeating c changes nothing.
            if (PreviousSearchResults.Count > 4 && !PreviousSearchResults.Contains(SearchClause))
            {
                PreviousSearchResults.RemoveAt(0);
            }
            if (!PreviousSearchResults.Contains(SearchClause))
            {
                PreviousSearchResults.Add(SearchClause);
            }
        }

        # endregion

        /// <summary>
        /// An async void event handler: errors from the detail refresh are logged here, and
        /// ApplySearch catches its own errors.
        /// </summary>
        public async void Handle(DocumentChangedEvent @event)
        {
            try
            {
                // Details are refreshed only when the MainViewModel resolved from the host is in
                // detailed view.
                if (Host.Instance.GetService<MainViewModel>() is { IsDetailedView: true } viewmodel)
                {
                    await DetailElementViewModel.UpdateDetailsWithoutImage();
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error in SearchViewModel");
            }
            finally
            {
                // Runs even if the detail refresh failed, so the filtered results always follow
                // the changed document.
                ApplySearch();
            }
        }

        # region Dispose

        protected override void OnDispose() { }
        #endregion
    }
}
