/*
 * Filters detail entities by a search clause through four criteria: view parameter values, name,
 * tags and document owner name. SetPassedFiltersToItems runs every filter against each source
 * entity in parallel and counts matches per filter. It stores the OR of the matching filter flags
 * in the entity's ViewFilter and yields only entities with some flag set.
 * FilterActiveCriteriaItems keeps entities that carry a flag of at least one active filter.
 * Toggling a filter then edits FilteredCollection in place from the cached results, instead of
 * searching again, and raises FilterCriteriaChanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alreto.Revit.FamilyStudio.Models.DetailElements.Contractors;
using Alreto.Revit.FamilyStudio.Models.Filtration;
using Alreto.Revit.FamilyStudio.Services.Filtration.Contractors;
using Alreto.Common.Utilities.CommonServices;

namespace Alreto.Revit.FamilyStudio.Services.Filtration.DetailElements;

public sealed class FiltrationServiceView : FiltrationServices<IDetailEntity, FilterViewGuideEnum>
{
    /// <summary>
    /// Maps each filter type to its IsActive state for IsPassesFilter and IsNotPassesFilter.
    /// FilterActiveCriteriaItems fills it with active filters only, while a toggle fills it with
    /// every filter.
    /// </summary>
    private Dictionary<FilterViewGuideEnum, bool> FiltersActivated { get; set; }
    private readonly IStringFilter _stringFilter;
    public FiltrationServiceView(IStringFilter stringFilter)
    {
        _stringFilter = stringFilter;
        // Assigning through the Filters setter subscribes this class to each filter's
        // IsActiveChanged.
        Filters = InitializeFilters();
    }

    private CriteriaFilter<IDetailEntity, FilterViewGuideEnum>[] InitializeFilters() =>
        new[]
        {
            new CriteriaFilter<IDetailEntity, FilterViewGuideEnum>(FilterViewGuideEnum.ViewParameterValuesFilter,
                false,
                detailElementViewModel =>
                    _stringFilter.PassesCollection(
                        detailElementViewModel.ViewParameters.Values.Where(parameter => !parameter.Equals("<Empty>") && !parameter.Equals("<None>"))
                            .ToArray(), SearchClause)),

            new CriteriaFilter<IDetailEntity, FilterViewGuideEnum>(FilterViewGuideEnum.TitleNameFilter,
                false,
                detailElementViewModel =>
                    _stringFilter.Passes(detailElementViewModel.Name, SearchClause)),

            new CriteriaFilter<IDetailEntity, FilterViewGuideEnum>(FilterViewGuideEnum.TagNameFilter,
                false,
                detailElementViewModel =>
                    detailElementViewModel.Tags.Any(tag => _stringFilter.Passes(tag, SearchClause))),

            new CriteriaFilter<IDetailEntity, FilterViewGuideEnum>(FilterViewGuideEnum.ProjectNameFilter,
                false,
                detailElementViewModel =>
                    _stringFilter.Passes(detailElementViewModel.DocumentOwnerName, SearchClause)),
        };

    protected override IEnumerable<IDetailEntity> SetPassedFiltersToItems(string searchClause,
        System.Predicate<IDetailEntity> predicate = null)
    {
        SearchClause = searchClause;
        // The same instances are reassigned after their counts are zeroed; ToArray forces the
        // reset to finish before the loop starts.
        Filters = SetFiltersToInitial().ToArray();
        foreach (var detailEntity in SourceCollection)
        {
            // Clears flags from any earlier search; an entity that matches nothing keeps
            // ViewFilter at its default.
            var passedFilters = detailEntity.ViewFilter = default(FilterViewGuideEnum);
            Parallel.ForEach(Filters, _parallelOptions, filter =>
            {
                // A supplied predicate replaces every filter's string test, so an entity it
                // accepts gets all four flags.
                if (!(predicate?.Invoke(detailEntity) ?? filter.PredicateItemStringFilter.Invoke(detailEntity)))
                {
                    return;
                }

                // Each filter occurs once per Parallel.ForEach, and entities are processed one
                // after another, so only one thread increments a given filter's count at a time.
                filter.CountElements++;
                lock (_lockObject)
                {
                    // The lock serialises writes to the shared passedFilters. For example, if the
                    // title and tag filters both pass, ViewFilter becomes TitleNameFilter |
                    // TagNameFilter.
                    if (passedFilters == 0)
                    {
                        passedFilters = filter.FilterType;
                        return;
                    }

                    passedFilters |= filter.FilterType;
                }
            });
           
            if (passedFilters == 0)
            {
                continue;
            }

            detailEntity.ViewFilter = passedFilters;
            yield return detailEntity;
        }
    }

    protected override List<IDetailEntity> FilterActiveCriteriaItems(IEnumerable<IDetailEntity> fullFilteredCollection)
    {
        FiltersActivated = Filters.Where(x => x.IsActive)
            .ToDictionary(p => p.FilterType, p => p.IsActive);
        // AsOrdered keeps the source order even though the Where runs in parallel.
        var collection = fullFilteredCollection.AsParallel().AsOrdered().Where(IsPassesFilter).ToList();
        return !collection.Any() ? new List<IDetailEntity>() : collection;
    }

    protected override void FilterIsActiveChanged(object sender, ActivateFilterEventArgs e)
    {
        var filterViewGuide = sender as CriteriaFilter<IDetailEntity, FilterViewGuideEnum>;

        FilteredCollection ??= new();
        FiltersActivated = Filters.ToDictionary(p => p.FilterType, p => p.IsActive);

        if (e.IsActivate)
        {
            // On activation, this finds cached entities not yet shown that now pass through some
            // active filter.
            var removedInstances = SourceCollectionWithRelatedFilters.AsParallel().AsOrdered()
                .Where(x => !FilteredCollection.Contains(x) && IsPassesFilter(x)).ToArray();
            var sourceCollectionCopy = SourceCollectionWithRelatedFilters.ToList();
            if (!removedInstances.Any())
            {
                return;
            }

            foreach (var removedItem in removedInstances)
            {
                // The entity's position in the cache is used as the insertion point. For example,
                // with cache [A,B,C] and shown [A], B is inserted at index 1 giving [A,B]. C then
                // has index 2, which is not less than the count of 2, so C is appended.
                var itemIndex = sourceCollectionCopy.IndexOf(removedItem);
                if (itemIndex >= 0 && itemIndex < FilteredCollection.Count)
                {
                    FilteredCollection.Insert(itemIndex, removedItem);
                }
                else
                {
                    FilteredCollection.Add(removedItem);
                }
            }

            TriggerFilterCriteriaChanged(filterViewGuide);
            return;
        }

        // On deactivation, this removes entities whose flagged filters are now all inactive.
        FilteredCollection?.RemoveAll(IsNotPassesFilter);
        TriggerFilterCriteriaChanged(filterViewGuide);
    }

    private bool IsNotPassesFilter(IDetailEntity value) =>
        FiltersActivated.Where(x => (value.ViewFilter & x.Key) == x.Key).All(x => !x.Value);

    private bool IsPassesFilter(IDetailEntity value) =>
        FiltersActivated.Where(x => (value.ViewFilter & x.Key) == x.Key).Any(x => x.Value);
}
