/*
 * Filters family view models by a search string and by filters the user can switch on and off.
 * SetPassedFiltersToItems first runs each filter's predicate against every source family, in
 * parallel. It records on each family which filters it matched and counts the matches per filter.
 * FilterActiveCriteriaItems then keeps the families that match at least one active criteria filter
 * and pass the visibility rules in FilterForVisibility. FilterIsActiveChanged reruns that
 * selection whenever a filter is toggled. The predicates read SearchClause when they run, so it
 * must be set before matching.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alreto.Common.Utilities.CommonServices;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Models.Filtration;
using Alreto.Revit.FamilyStudio.Services.Filtration.Contractors;
using Alreto.Revit.FamilyStudio.ViewModels;

namespace Alreto.Revit.FamilyStudio.Services.Filtration.Families;

public sealed class FiltrationServiceFamily: FiltrationServices<FilterableFamilyViewModel, FilterFamilyGuideEnum>
{
	private readonly IStringFilter _stringFilter;

	/// <summary>
	/// Decides visibility from the visibility filters this family matched, not from every filter.
	/// For example, a Virtual family named "Door" with a Loaded "Door" in the source matches both
	/// Duplicates and NonLoaded, so it shows only while both are active.
	/// </summary>
	private bool FilterForVisibility(FilterableFamilyViewModel f)
	{
		CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum> nonLoadedVisibilityFilter = f.VisibilityFilters.FirstOrDefault(filter => filter.FilterType == FilterFamilyGuideEnum.NonLoadedVisibilityFilter);
		CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum> duplicateVisibilityFilter = f.VisibilityFilters.FirstOrDefault(filter => filter.FilterType == FilterFamilyGuideEnum.DuplicatesVisibilityFilter);
		
		// When the family matched NonLoaded and also matched Duplicates, both must be active;
		// otherwise any active visibility filter the family matched is enough.
		if ( nonLoadedVisibilityFilter != null)
		{
			return
				duplicateVisibilityFilter != null
					? duplicateVisibilityFilter.IsActive && nonLoadedVisibilityFilter.IsActive
					: f.VisibilityFilters.Any(filter => filter.IsActive);
		}
		
		// Reached only when NonLoaded was not matched; this branch covers a family that matched no
		// Duplicates filter either.
		if (duplicateVisibilityFilter == null)
		{
			// If the service holds no visibility filter besides Duplicates, such a family is
			// always shown. Otherwise one of its matched visibility filters must be active, so a
			// family that matched none is hidden.
			return Filters.Any(e => e.IsVisibilityFilter && e.FilterType != FilterFamilyGuideEnum.DuplicatesVisibilityFilter)
				? f.VisibilityFilters.Any(filter => filter.IsActive)
				: true;
		}

		// The family matched Duplicates but not NonLoaded, so its visibility follows the
		// Duplicates filter alone.
		return duplicateVisibilityFilter.IsActive;
	}

	/// <summary>
	/// True when any criteria filter (name, type, category, parameter or tag) that this family
	/// matched is switched on.
	/// </summary>
	private Func<FilterableFamilyViewModel, bool> CriteriaFiltersSelectionActivated { get; } = (f) =>
		f.CriteriaFilters.Any(filter => filter.IsActive);
	
	public FiltrationServiceFamily(IStringFilter stringFilter)
	{
		_stringFilter = stringFilter;
		// The predicates capture this instance, so they use the SearchClause current at match
		// time, not at construction.
		Filters = InitializeFilters();
	}
	
	private CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>[] InitializeFilters()
	{
		return
		[
			new CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>(
				predicateItemStringFilter: fam => _stringFilter.Passes(fam.Name, SearchClause),
				filterType: FilterFamilyGuideEnum.FamilyNameFilter),
			new CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>(
				predicateItemStringFilter: fam =>
				{
					bool result = false;
					// A family with no types matches only when the search clause holds a '*' or
					// '?' wildcard. The parameter filters below apply the same rule.
					if (!fam.Property.FamilyTypes.Any())
						return SearchClause.Contains('*') || SearchClause.Contains('?');
					
					foreach (var type in fam.Property.FamilyTypes)
					{
						result =  _stringFilter.Passes(type.Name, SearchClause);
						if (result == true)
							break;
					}

					return result;
				},
				filterType: FilterFamilyGuideEnum.TypeNameFilter),
			new CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>(
				predicateItemStringFilter: fam => _stringFilter.Passes(fam.Property.Category, SearchClause),
				filterType: FilterFamilyGuideEnum.CategoryNameFilter),
			new CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>(
				predicateItemStringFilter: fam =>
				{
					bool result = false;
					if (!fam.Property.FamilyTypes.Any())
						return SearchClause.Contains('*') || SearchClause.Contains('?');

					// Only the first type's parameter names are checked; other types are not
					// searched by name.
					FamilySymbolViewModel firstFamType = fam.Property.FamilyTypes.FirstOrDefault();
					if (!firstFamType.Parameters.Any())
						return SearchClause.Contains('*') || SearchClause.Contains('?');
					
					foreach (var type in firstFamType.Parameters)
					{
						result = _stringFilter.Passes(type.RevitParameter.Name, SearchClause);
						if (result == true)
							break;
					}
						
					return result;
				},
				filterType: FilterFamilyGuideEnum.ParameterNameFilter),
			new CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>(
				predicateItemStringFilter: fam =>
				{
					bool result = false;
					if (!fam.Property.FamilyTypes.Any())
						return SearchClause.Contains('*') || SearchClause.Contains('?');
					
					foreach (var type in fam.Property.FamilyTypes)
					{
						// A type without parameters ends the search at once with the wildcard
						// rule. Any type after it is never checked.
						if (!type.Parameters.Any())
							return SearchClause.Contains('*') || SearchClause.Contains('?');

						// Placeholder values "<Empty>" and "<None>" are never matched against the
						// search clause.
						foreach (var parameter in type.Parameters.Where(parameter => !parameter.ValueAsString.Equals("<Empty>") && !parameter.ValueAsString.Equals("<None>")))
						{
							result = _stringFilter.Passes(parameter.ValueAsString, SearchClause);
							if (result == true)
								break;
						}

						if (result == true)
							break;
					}

					return result;
				},
				filterType: FilterFamilyGuideEnum.ParameterValueFilter),
			new CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>(
				predicateItemStringFilter: fam =>
					fam.Element.Tags != null && fam.Element.Tags.Any(t => _stringFilter.Passes(t, SearchClause)),
				filterType: FilterFamilyGuideEnum.TagsFilter),
			new CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>(
				predicateItemStringFilter: fam =>
					fam.Element.Type != RevitEntityType.Loaded &&
					SourceCollection.Any(f =>  f.Element.Type == RevitEntityType.Loaded && f.Name == fam.Name),
				filterType: FilterFamilyGuideEnum.DuplicatesVisibilityFilter,
				isVisibilityFilter: true),			
			new CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>(
				predicateItemStringFilter: fam =>
					fam.Element.Type == RevitEntityType.Loaded,
				filterType: FilterFamilyGuideEnum.LoadedVisibilityFilter, 
				isVisibilityFilter: true),		
			new CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>(
				predicateItemStringFilter: fam => 
					fam.Element.Type == RevitEntityType.Virtual,
				filterType: FilterFamilyGuideEnum.NonLoadedVisibilityFilter,
				isVisibilityFilter: true),
		];
	}
	
	/// <summary>
	/// When no family matched any criteria filter, the whole source is returned and the visibility
	/// rules are skipped.
	/// </summary>
	protected override List<FilterableFamilyViewModel> FilterActiveCriteriaItems(IEnumerable<FilterableFamilyViewModel> fullFilteredCollection)
	{
		if (fullFilteredCollection is not FilterableFamilyViewModel[] fullFilteredCollectionArray)
			fullFilteredCollectionArray = fullFilteredCollection.ToArray();
		
		if (fullFilteredCollectionArray.All(x => !x.CriteriaFilters.Any()))
			return SourceCollection;
		
		// Null items are dropped. Because of AsParallel without ordering, the result may not keep
		// the input order.
		var criteriaFilteredCollection = fullFilteredCollectionArray
			.AsParallel()
			.Where(x => x != null && FilterForVisibility(x) && CriteriaFiltersSelectionActivated(x))
			.ToList();
        
		if (!criteriaFilteredCollection.Any())
			return [];
		
		return criteriaFilteredCollection;
	}
	
	/// <summary>
	/// If a predicate is passed, it is used in place of every filter's own predicate. Each family
	/// then matches either all filters or none.
	/// </summary>
	protected override IEnumerable<FilterableFamilyViewModel> SetPassedFiltersToItems(string searchClause, Predicate<FilterableFamilyViewModel> predicate = null)
	{
		SearchClause = searchClause;
		// Resetting the filters first keeps CountElements from adding to the counts of an earlier
		// search.
		Filters = SetFiltersToInitial().ToArray();
		
		var criteriaFilteredCollection = new ConcurrentBag<FilterableFamilyViewModel>();
		
		var parallelOptions = new ParallelOptions
		{
			MaxDegreeOfParallelism = Environment.ProcessorCount,
		};
		
		// Results go into a ConcurrentBag, so the returned families are in no set order.
		Parallel.ForEach(SourceCollection, parallelOptions, family =>
	    {
		    List<CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>> criteriaFilters = new();
		    List<CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>> visibilityFilters = new();

		    foreach (var filter in Filters)
		    {
			    // One filter instance is shared by all threads, so its count is changed under the
			    // shared lock.
			    if (predicate?.Invoke(family) ?? filter.PredicateItemStringFilter(family))
			    {
				    // Families are matched on several threads, so the shared count is locked.
				    lock (_lockObject)
					    filter.CountElements++;
				    
				    if (filter.IsVisibilityFilter)
						visibilityFilters.Add(filter);
				    else
						criteriaFilters.Add(filter);
			    }
		    }

		    // These lists replace any matches from an earlier search. FilterForVisibility and
		    // CriteriaFiltersSelectionActivated read them later.
		    family.CriteriaFilters = criteriaFilters;
		    family.VisibilityFilters = visibilityFilters;
            criteriaFilteredCollection.Add(family);
        });

		return criteriaFilteredCollection;
	}

	protected override void FilterIsActiveChanged(object sender, ActivateFilterEventArgs e)
	{
		// Any sender that is not a family criteria filter, null included, throws here before the
		// collection is rebuilt.
		if (sender is not CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum> filter)
			throw new NullReferenceException("Filter is null");

		// The whole filtered list is rebuilt from the stored match results instead of adding or
		// removing only the toggled items.
		FilteredCollection = FilterActiveCriteriaItems(SourceCollectionWithRelatedFilters);
		
		TriggerFilterCriteriaChanged(filter);
	}
	
	/// <summary>
	/// Hides the base member of the same name. When activating, it adds source items that now pass.
	/// When deactivating, it removes items that now fail. The change event is raised only when some
	/// item was added or removed.
	/// </summary>
	private new void SetPassedFiltersToItems(bool isActivated, CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum> filter, Func<FilterableFamilyViewModel, bool> criteriaFiltersActivatedFunc, Func<FilterableFamilyViewModel, bool> criteriaFiltersDeactivatedFunc)
	{
		if (isActivated == true)
		{
			var activatedRelatedItems = SourceCollectionWithRelatedFilters
				.AsParallel()
				.Where(x => !FilteredCollection.Contains(x) && criteriaFiltersActivatedFunc(x))
				.ToArray();
			
			var sourceCollection = SourceCollectionWithRelatedFilters.ToList();
			
			if (!activatedRelatedItems.Any())
				return;
			
			foreach (var item in activatedRelatedItems)
			{
				int index = sourceCollection.IndexOf(item);

				// Each item is placed at its position in the source, or appended when that
				// position is past the current end. For example, an item at source index 5 is
				// appended to a list of 3.
				if (index >= 0 && index < FilteredCollection.Count)
					FilteredCollection.Insert(index, item);
				else
					FilteredCollection.Add(item);
			}
			
			TriggerFilterCriteriaChanged(filter);
			return;
		}
		
		var excludedByCriteria = FilteredCollection.Where(criteriaFiltersDeactivatedFunc).ToArray();
		
		if (!excludedByCriteria.Any())
			return;
		
		// Rebuilding through AsParallel may change the order of the items that remain.
		FilteredCollection = FilteredCollection
			.AsParallel()
			.Where(x => !excludedByCriteria.Contains(x))
			.ToList();
		
		TriggerFilterCriteriaChanged(filter);
	}
}
