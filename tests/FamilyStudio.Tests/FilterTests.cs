/*
 * Builds one Revit session with a loaded Desk, whose 120x60 type has a Width of 1.2, and a loaded
 * Door Single. It adds a library folder holding Desk and Chair files whose one type each has a
 * Fire Rating of "60 min", then takes the FiltrationViewModel of the SearchViewModel the services
 * make. Search sets the clause and runs FilterFamilies, and Shown reads the result as sorted
 * "Name:Type" strings. Loaded entries come from the project and Virtual ones from the library, so
 * Desk appears twice. Turning a chip's IsActive on or off refilters the shown list without a new
 * search.
 */
using System.Collections.ObjectModel;
using Alreto.Common.Utilities.CommonServices;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.AggregatedEvents;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Models.Filtration;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;
using Alreto.Revit.FamilyStudio.Services.Filtration.Contractors;
using Alreto.Revit.FamilyStudio.Services.Filtration.Families;
using Alreto.Revit.FamilyStudio.ViewModels;
using Alreto.Revit.FamilyStudio.ViewModels.CriteriaViewModels;
using Autodesk.Revit.DB;
using Microsoft.Extensions.DependencyInjection;

namespace FamilyStudio.Tests;

/// <summary>
/// The family search and its chips as the main window joins them: the family list of the open
/// project and of a library folder, SearchViewModel with its FiltrationViewModel. ApplySearch shows
/// a message box in its catch (WPF), so the tests run what it runs after the demo check.
/// </summary>
public class FilterTests
{
    /// <summary>
    /// Kept so each test can resolve the same selection service, event aggregator and view models
    /// that the filtration was wired with.
    /// </summary>
    private readonly ServiceProvider _services;
    private readonly FiltrationViewModel _filtration;
    /// <summary>
    /// The project's Desk family, kept so tests can add types to it and name it by id in raised
    /// events.
    /// </summary>
    private readonly Family _desk;

    public FilterTests()
    {
        var session = new RevitSession(version: "2031");
        _desk = session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture);
        _desk.AddSymbol("120x60").AddParameter("Width", StorageType.Double, 1.2);
        session.Document.AddFamily("Door Single", BuiltInCategory.OST_Doors).AddSymbol("915x2134");
        var library = AddInServices.NewLibraryFolder();
        foreach (var (name, type) in new[] { ("Desk", "Large"), ("Chair", "Armless") })
        {
            // Each library family gets a Fire Rating string parameter set on its one new type,
            // which the "fire rating" search later matches on the library copies only.
            var family = session.Application.CreateFamilyDocument(name, BuiltInCategory.OST_Furniture);
            var rating = family.FamilyManager.AddParameter("Fire Rating", StorageType.String);
            family.FamilyManager.NewType(type);
            family.FamilyManager.Set(rating, "60 min");
            family.SaveAs(Path.Combine(library, name + ".rfa"));
            family.Close(false);
        }

        _services = AddInServices.Build();
        // Registers the folder with the add-in, so its two families join the list as Virtual
        // entries.
        AddInServices.AddLibraryFolder(_services, library);
        // The search takes the family list as it is when the search is built, so it is filled first.
        _services.GetRequiredService<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>>().InitializeNotifiableObject();
        _filtration = _services.GetRequiredService<SearchViewModel>().FiltrationViewModel;
    }

    /// <summary>
    /// Runs what ApplySearch runs after its demo check, then returns what is shown.
    /// </summary>
    private string[] Search(string clause)
    {
        _filtration.SearchClause = clause;
        _filtration.FilterFamilies();
        return Shown();
    }

    /// <summary>
    /// Sorting makes each comparison independent of the order the filtration produced.
    /// </summary>
    private string[] Shown() => _filtration.FilteredFamilyModels.Select(f => $"{f.Name}:{f.Element.Type}").OrderBy(n => n).ToArray();

    /// <summary>
    /// Single fails the test if a chip type is missing or appears twice among the service's
    /// filters.
    /// </summary>
    private CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum> Chip(FilterFamilyGuideEnum type) =>
        _filtration.FiltrationService.Filters.Single(f => f.FilterType == type);

    [Fact]
    public void SearchFindsProjectAndLibraryFamiliesByNameTypeCategoryAndParameters()
    {
        // Matching ignores case: "DESK" finds both the project Desk and its library copy.
        Assert.Equal(new[] { "Desk:Loaded", "Desk:Virtual" }, Search("DESK"));
        // A search also moves the shared selection to a shown family, here a Desk.
        Assert.Equal("Desk", _services.GetRequiredService<ISelectionService<FamilyViewModel>>().SelectedViewModel.Name);
        Assert.Equal(new[] { "Chair:Virtual" }, Search("armless"));
        Assert.Equal(new[] { "Chair:Virtual", "Desk:Loaded", "Desk:Virtual" }, Search("furniture"));
        Assert.Equal(new[] { "Chair:Virtual", "Desk:Virtual" }, Search("fire rating"));
        // Only the loaded Desk is expected to match "1.2", the Width value set on its 120x60 type.
        Assert.Equal(new[] { "Desk:Loaded" }, Search("1.2"));
        Assert.Equal(4, Search("*").Length);
        // A clause nothing matches leaves every family shown and says the filters found none.
        Assert.Equal(4, Search("zzz").Length);
        Assert.Equal(FilterationInfoModes.EmptyFilters, _filtration.FilterInfoMode);
    }

    [Fact]
    public void ABlankSearchReturnsToTheStartScreen()
    {
        var main = _services.GetRequiredService<MainViewModel>();
        main.State = MainViewModelState.Active;
        main.SearchViewModel.SearchClause = "  ";
        main.SearchViewModel.SearchOnEnterCommand.Execute(null);

        Assert.Equal(MainViewModelState.Intro, main.State);
        Assert.Equal(string.Empty, main.SearchViewModel.SearchClause);
    }

    [Fact]
    public void CriteriaChipsCountTheirMatchesAndNarrowOrWidenTheList()
    {
        // "s" reaches Chair only through its Armless type, while Desk and Door Single match by
        // name. So the name chip counts 3 (both Desks and Door Single) and the type chip counts 1.
        Assert.Equal(new[] { "Chair:Virtual", "Desk:Loaded", "Desk:Virtual", "Door Single:Loaded" }, Search("s"));
        Assert.Equal(3, Chip(FilterFamilyGuideEnum.FamilyNameFilter).CountElements);
        Assert.Equal(1, Chip(FilterFamilyGuideEnum.TypeNameFilter).CountElements);

        // Switching the type-name chip off drops Chair, the one family found only by type;
        // switching it back on restores all four.
        Chip(FilterFamilyGuideEnum.TypeNameFilter).IsActive = false;
        Assert.Equal(new[] { "Desk:Loaded", "Desk:Virtual", "Door Single:Loaded" }, Shown());
        Assert.False(_filtration.IsAllFilteredItemsShown);
        Chip(FilterFamilyGuideEnum.TypeNameFilter).IsActive = true;
        Assert.Equal(4, Shown().Length);
    }

    [Fact]
    public void ChipsCountEveryMatchOfALongList()
    {
        // Any loaded Desk will do: 10000 wrappers around it make the list long enough for the
        // parallel matching.
        var desk = _filtration.FiltrationService.SourceCollection.First(f => f.Name == "Desk" && f.Element.Type == RevitEntityType.Loaded);
        var service = new FiltrationServiceFamily(new CaseInsensitiveStringFilter())
            { SourceCollection = Enumerable.Range(0, 10000).Select(_ => new FilterableFamilyViewModel(desk)).ToList() };

        // The families are matched on several threads, each adding to the chips' counts.
        service.FilterBy("*");
        // One count per chip, in the order of Filters. With identical items each chip counts all
        // or none, so an increment lost between threads would show as a count below 10000.
        Assert.Equal(new[] { 10000, 10000, 10000, 10000, 10000, 0, 0, 10000, 0 }, service.Filters.Select(f => f.CountElements));
    }

    [Fact]
    public void VisibilityChipsHideLoadedOrLibraryFamilies()
    {
        Search("desk");
        // Of the two Desks, the duplicates chip counts one.
        Assert.Equal(1, Chip(FilterFamilyGuideEnum.DuplicatesVisibilityFilter).CountElements);

        // With loaded visibility off, only the library copy remains.
        Chip(FilterFamilyGuideEnum.LoadedVisibilityFilter).IsActive = false;
        Assert.Equal(new[] { "Desk:Virtual" }, Shown());
        Chip(FilterFamilyGuideEnum.LoadedVisibilityFilter).IsActive = true;
        // With non-loaded visibility off, the new search keeps the chip states and shows only the
        // project Desk.
        Chip(FilterFamilyGuideEnum.NonLoadedVisibilityFilter).IsActive = false;
        Assert.Equal(new[] { "Desk:Loaded" }, Search("desk"));
    }

    [Fact]
    public void ANewTypeReachesTheShownFamilyOnce()
    {
        Search("desk");
        // The type is added in Revit first. The Add event then names it by family id and by symbol
        // id.
        var symbol = _desk.AddSymbol("140x70");
        _services.GetRequiredService<IEventAggregator>().RaiseEvent(new FamilySymbolModifiedEvent
        {
            CollectionChangedAction = CollectionChangedAction.Add,
            FamilyIdToFamilySymbolsId = new() { [_desk.Id.IntegerValue] = new() { symbol.Id.IntegerValue } }
        });

        // Single also checks that the event did not add a second loaded Desk entry.
        var shown = _filtration.FilteredFamilyModels.Single(f => f.Element.Type == RevitEntityType.Loaded);
        // The existing type stays first and the new one follows it, each listed once.
        Assert.Equal(new[] { "120x60", "140x70" }, shown.Property.FamilyTypes.Select(t => t.Name).ToArray());
    }

    [Fact]
    public void TypesReportedAgainAsAddedAreListedOnce()
    {
        Search("desk");
        // A newly loaded family's view model is built with its types, which are then reported as added.
        _services.GetRequiredService<IEventAggregator>().RaiseEvent(new FamilySymbolModifiedEvent
        {
            CollectionChangedAction = CollectionChangedAction.Added,
            FamilyIdToFamilySymbolsId = new() { [_desk.Id.IntegerValue] = _desk.GetFamilySymbolIds().Select(id => (long)id.IntegerValue).ToList() }
        });

        var shown = _filtration.FilteredFamilyModels.Single(f => f.Element.Type == RevitEntityType.Loaded);
        // Reporting the existing 120x60 again as added leaves it listed once.
        Assert.Equal(new[] { "120x60" }, shown.Property.FamilyTypes.Select(t => t.Name).ToArray());
    }

    [Fact]
    public void SwitchingDuplicatesOffHidesTheLibraryCopyOfAProjectFamily()
    {
        Search("desk");
        // Duplicates off hides the library Desk, which shares its name with the project Desk.
        Chip(FilterFamilyGuideEnum.DuplicatesVisibilityFilter).IsActive = false;
        Assert.Equal(new[] { "Desk:Loaded" }, Shown());
    }

    [Fact]
    public void TheSelectionIsTheRebuiltListsItemOfTheSameFamily()
    {
        Search("desk");
        // An Updated event for the Desk rebuilds its entries in the list.
        _services.GetRequiredService<IEventAggregator>().RaiseEvent(new FamilyViewModelModifiedEvent
            { CollectionChangedAction = CollectionChangedAction.Updated, FamilyViewModelsIds = new() { _desk.Id.IntegerValue } });

        var selected = _services.GetRequiredService<ISelectionService<FamilyViewModel>>().SelectedViewModel;
        Assert.Equal("Desk", selected.Name);
        // ReferenceEquals requires the selection to be the rebuilt list's object, not the one
        // selected before the rebuild.
        Assert.Contains(_filtration.FilteredFamilyModels, f => ReferenceEquals(f, selected));
    }

    /// <summary>A family filtration whose result the test sets.</summary>
    private sealed class ScriptedFiltration : FiltrationServices<FilterableFamilyViewModel, FilterFamilyGuideEnum>
    {
        /// <summary>
        /// One name chip only, so the test can toggle Filters[0]. The override hands back
        /// FilteredCollection as it stands, making the result whatever the test set last.
        /// </summary>
        public ScriptedFiltration() => Filters = new[] { new CriteriaFilter<FilterableFamilyViewModel, FilterFamilyGuideEnum>(FilterFamilyGuideEnum.FamilyNameFilter) };
        protected override List<FilterableFamilyViewModel> FilterActiveCriteriaItems(IEnumerable<FilterableFamilyViewModel> items) => FilteredCollection;
    }

    [Fact]
    public void TheShownListFollowsTheFiltrationsResult()
    {
        // A family is selected and the filtration yields no list: nothing stays selected.
        var selection = _services.GetRequiredService<ISelectionService<FamilyViewModel>>();
        // The selection made during setup is still set, so the null checked below comes from the
        // new view model.
        Assert.NotNull(selection.SelectedViewModel);
        var service = new ScriptedFiltration { FilteredCollection = null };
        var filtration = new FiltrationViewModel(_services.GetRequiredService<IEventAggregator>(), service, selection,
            _services.GetRequiredService<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>>());
        // Building the view model over a filtration that yields null clears the shared selection.
        Assert.Null(selection.SelectedViewModel);

        // A chip change shows another family in place of the one shown.
        var families = service.SourceCollection;
        // Each chip toggle refilters with the list set just before it: first families[0], then
        // families[1]. The shown list must follow the latest result.
        service.FilteredCollection = families.Take(1).ToList();
        service.Filters[0].IsActive = false;
        service.FilteredCollection = families.Skip(1).Take(1).ToList();
        service.Filters[0].IsActive = true;
        Assert.Same(families[1], filtration.FilteredFamilyModels.Single());
    }
}
