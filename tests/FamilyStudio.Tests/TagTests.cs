using System.Collections.ObjectModel;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Revit.FamilyStudio.AggregatedEvents;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Persistence.AbstractDB;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;
using Alreto.Revit.FamilyStudio.ViewModels;
using Alreto.Revit.FamilyStudio.ViewModels.CriteriaViewModels;
using Autodesk.Revit.DB;
using Microsoft.Extensions.DependencyInjection;

namespace FamilyStudio.Tests;

/// <summary>
/// Tags as the tag control gives them: added to the shown family's list, then its TagChangedCommand.
/// A library family's tags are written back through the Folders to Search configuration, whose
/// reader names a message box (WPF), so that path is not run here.
/// </summary>
public class TagTests
{
    private readonly ServiceProvider _services;
    private readonly FiltrationViewModel _search;
    private readonly Family _kiosk;

    public TagTests()
    {
        var session = new RevitSession(version: "2032");
        session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture).AddSymbol("120x60");
        session.Document.AddFamily("Chair", BuiltInCategory.OST_Furniture).AddSymbol("Armless");
        _kiosk = session.Document.AddFamily("Kiosk", BuiltInCategory.OST_GenericModel);
        _kiosk.AddSymbol("Small");
        session.Document.AddFamily("2x4 Stud", BuiltInCategory.OST_GenericModel).AddSymbol("Stud");
        _services = AddInServices.Build();
        _services.GetRequiredService<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>>().InitializeNotifiableObject();
        _search = _services.GetRequiredService<MainViewModel>().SearchViewModel.FiltrationViewModel;
    }

    private FamilyViewModel[] Search(string clause)
    {
        _search.SearchClause = clause;
        _search.FilterFamilies();
        return _search.FilteredFamilyModels.ToArray();
    }

    [Fact]
    public async Task TagsOfAProjectFamilyAreSavedSearchedAndReadBack()
    {
        var desk = Search("desk").Single();
        desk.Tags.Add("oak");
        desk.Tags.Add("office");
        desk.TagChangedCommand.Execute(null);

        Assert.Equal(new[] { "oak", "office" }, new LoadableElementPropertiesCacher().GetTags("Desk"));
        Assert.Equal("Desk", Search("OAK").Single().Name);
        // Without the project's cache file the tags come from the family's extensible storage.
        _services.GetRequiredService<ILoadableElementPropertiesCacher>().Delete();
        desk.Tags = null;
        await desk.ReadTags();
        Assert.Equal(new[] { "oak", "office" }, desk.Tags);
    }

    [Fact]
    public void ATwentyFirstTagIsDroppedAndTheLimitShown()
    {
        var chair = Search("chair").Single();
        foreach (var i in Enumerable.Range(1, 21))
            chair.Tags.Add("tag" + i);
        chair.TagChangedCommand.Execute(null);

        Assert.Equal(20, chair.Tags.Count);
        Assert.IsType<OutOfBadgeBoundaryLimitViewModel>(Assert.Single(_services.GetRequiredService<RecordedDialogs>().Opened));
        Assert.Empty(new LoadableElementPropertiesCacher().GetTags("Chair"));
    }

    [Fact]
    public void ANewTagIsStillFoundAfterARevitChangeRebuildsTheList()
    {
        var kiosk = Search("kiosk").Single();
        kiosk.Tags.Add("snacks");
        kiosk.TagChangedCommand.Execute(null);
        Search("chair");
        // A Revit change to the family (the tag's storage write is one) rebuilds the list.
        _services.GetRequiredService<IEventAggregator>().RaiseEvent(new FamilyViewModelModifiedEvent
            { CollectionChangedAction = CollectionChangedAction.Updated, FamilyViewModelsIds = new() { _kiosk.Id.IntegerValue } });

        Assert.Equal(new[] { "Kiosk" }, Search("snacks").Select(f => f.Name).ToArray());
    }

    [Fact]
    public async Task TagsOfAFamilyWhoseNameBeginsWithADigitAreKeptInTheFamily()
    {
        var stud = Search("stud").Single();
        stud.Tags.Add("timber");
        stud.TagChangedCommand.Execute(null);

        // Without the project's cache file the tags come from the family's extensible storage.
        _services.GetRequiredService<ILoadableElementPropertiesCacher>().Delete();
        stud.Tags = null;
        await stud.ReadTags();
        Assert.Equal(new[] { "timber" }, stud.Tags);
    }
}
