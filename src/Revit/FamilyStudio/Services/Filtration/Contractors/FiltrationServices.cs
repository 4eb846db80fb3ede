/*
 * Base class for narrowing a source list by a search clause through a set of criteria filters. A
 * caller fills SourceCollection and Filters, then calls Filter or FilterBy. The clause is stored
 * and SetPassedFiltersToItems picks the items that match at least one criterion. That result is
 * cached in SourceCollectionWithRelatedFilters, and FilterActiveCriteriaItems narrows it to
 * FilteredCollection, which raises a property change. Turning a filter on or off goes through
 * FilterIsActiveChanged to the FilterCriteriaChanged event. Dispose detaches the handlers that
 * Filters and the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Alreto.Revit.FamilyStudio.Models.Base;
using Alreto.Revit.FamilyStudio.Models.Contractors;
using Alreto.Revit.FamilyStudio.Models.Filtration;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Alreto.Revit.FamilyStudio.Services.Filtration.Contractors;

public abstract class FiltrationServices<TItemModel, TTypeEnum> : ObservableObject,
    IFiltrationService<TItemModel, TTypeEnum>, IFiltrationService, IDisposable where TItemModel : IBaseElement
{
    /// <summary>
    /// Uses one degree of parallelism per processor, set in the constructor, for subclasses that
    /// run Parallel.ForEach over the filters.
    /// </summary>
    protected readonly ParallelOptions _parallelOptions;
    /// <summary>
    /// Holds the last clause given to SetPassedFiltersToItems; Filter() and FilterBy(predicate)
    /// reuse it instead of taking a new one.
    /// </summary>
    protected string SearchClause { get; set; }
    public List<TItemModel> SourceCollection { get; set; }
    private CriteriaFilter<TItemModel, TTypeEnum>[] filters;

    [Required]
    public CriteriaFilter<TItemModel, TTypeEnum>[] Filters
    {
        get => filters;
        set
        {
            // The old array's handlers are detached first. When the same filter instances are
            // assigned again, as SetFiltersToInitial callers do, each ends up with exactly one
            // subscription.
            if (filters?.Any() == true)
            {
                foreach (var filter in filters)
                {
                    filter.IsActiveChanged -= FilterIsActiveChanged;
                }
            }

            filters = value;

            foreach (var filter in filters)
            {
                filter.IsActiveChanged += FilterIsActiveChanged;
            }
        }
    }

    /// <summary>
    /// Holds the items that passed at least one criterion for the current clause. It is kept so a
    /// filter toggle can re-add items without running the search again.
    /// </summary>
    public IEnumerable<TItemModel> SourceCollectionWithRelatedFilters { get; set; }

    public List<TItemModel> FilteredCollection
    {
        get => _filteredCollection;
        set => SetProperty(ref _filteredCollection, value);
    }

    public event EventHandler<FiltrationServiceChanged<TItemModel, TTypeEnum>> FilterCriteriaChanged;
    protected object _lockObject = new();
    private List<TItemModel> _filteredCollection = new();

    protected FiltrationServices()
    {
        // The empty handler keeps FilterCriteriaChanged non-null, so TriggerFilterCriteriaChanged
        // does not throw while nothing else is subscribed.
        FilterCriteriaChanged += FamilyFiltrationService_FilterCriteriaChanged;
        _parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };
    }

    public IEnumerable<TItemModel> FilterBy(System.Predicate<TItemModel> predicate)
    {
        // ToArray runs the lazy search exactly once, so per-filter counts and item flags are
        // computed once rather than on every enumeration of the cache.
        SourceCollectionWithRelatedFilters = SetPassedFiltersToItems(SearchClause, predicate).ToArray();
        return FilteredCollection = FilterActiveCriteriaItems(SourceCollectionWithRelatedFilters);
    }

    public IEnumerable<TItemModel> FilterBy(string searchClause)
    {
        SourceCollectionWithRelatedFilters = SetPassedFiltersToItems(searchClause).ToArray();
        return FilteredCollection = FilterActiveCriteriaItems(SourceCollectionWithRelatedFilters);
    }

    /// <summary>
    /// Returns matches without updating SourceCollectionWithRelatedFilters or FilteredCollection,
    /// though SearchClause is still replaced.
    /// </summary>
    public IEnumerable<TItemModel> FilterSafety(string searchClause)
    {
        return SetPassedFiltersToItems(searchClause).ToArray();
    }

    public IEnumerable<TItemModel> Filter()
    {
        SourceCollectionWithRelatedFilters = SetPassedFiltersToItems(SearchClause).ToArray();
        return FilteredCollection = FilterActiveCriteriaItems(SourceCollectionWithRelatedFilters);
    }

    private void FamilyFiltrationService_FilterCriteriaChanged(object sender,
        FiltrationServiceChanged<TItemModel, TTypeEnum> e)
    {
    }

    protected void TriggerFilterCriteriaChanged(CriteriaFilter<TItemModel, TTypeEnum> filter)
    {
        // This throws only after Dispose has removed the constructor's handler and no other
        // subscriber remains.
        if (FilterCriteriaChanged == null)
        {
            throw new NullReferenceException("FilterCriteriaChanged event is null");
        }

        FilterCriteriaChanged(this, new FiltrationServiceChanged<TItemModel, TTypeEnum>
        {
            CriteriaFilter = filter,
        });
    }

    protected virtual void FilterIsActiveChanged(object sender, ActivateFilterEventArgs e)
    {
        // The as cast gives a null CriteriaFilter in the event args when the sender is not a
        // filter of these type arguments.
        TriggerFilterCriteriaChanged(sender as CriteriaFilter<TItemModel, TTypeEnum>);
    }

    /// <summary>
    /// CountElements is reset lazily, one filter per yielded item, so callers must enumerate the
    /// whole sequence for every count to be zeroed.
    /// </summary>
    protected IEnumerable<CriteriaFilter<TItemModel, TTypeEnum>> SetFiltersToInitial()
    {
        foreach (var filter in Filters)
        {
            filter.CountElements = 0;
            yield return filter;
        }
    }

    public void Dispose()
    {
        foreach (var filter in Filters)
        {
            filter.IsActiveChanged -= FilterIsActiveChanged;
        }

        FilterCriteriaChanged -= FamilyFiltrationService_FilterCriteriaChanged;
    }

    #region Impl

    IFilterCriteria[] IFiltrationService.Filters
    {
        get => Filters;
        // Each element is cast to the concrete generic filter type; an element of another type
        // throws InvalidCastException.
        set => Filters = value.Cast<CriteriaFilter<TItemModel, TTypeEnum>>().ToArray();
    }

    #endregion

    /// <summary>
    /// The base hook records the clause and matches nothing, so without an override Filter yields
    /// an empty FilteredCollection.
    /// </summary>
    protected virtual IEnumerable<TItemModel> SetPassedFiltersToItems(string searchClause,
        System.Predicate<TItemModel> predicate = null)
    {
        SearchClause = searchClause;
        return new List<TItemModel>();
    }

    /// <summary>
    /// The base hook treats every cached item as passing the active filters.
    /// </summary>
    protected virtual List<TItemModel> FilterActiveCriteriaItems(IEnumerable<TItemModel> fullFilteredCollection)
    {
        return fullFilteredCollection.ToList();
    }
}
