using System.Collections.ObjectModel;
using Alreto.Common.Utilities.CommonServices;
using Alreto.Revit.FamilyStudio.Models.DetailElements;
using Alreto.Revit.FamilyStudio.Models.DetailElements.Contractors;
using Alreto.Revit.FamilyStudio.Services.Filtration.DetailElements;

namespace FamilyStudio.Tests;

/// <summary>
/// The views page filters through FiltrationServiceView; DetailElementViewModel itself is a gong
/// drag source whose members take WPF's DragDropEffects, so Mono cannot load it, and its duplicate
/// filter is a WPF collection view.
/// </summary>
public class ViewLibrarySearchTests
{
    private static DetailViewModel View(string name, string project, string tag = null, string parameterValue = "<Empty>") => new()
    {
        Name = name,
        DocumentOwnerName = project,
        Tags = tag == null ? new() : new() { tag },
        ViewParameters = new ReadOnlyDictionary<string, string>(new Dictionary<string, string> { ["Comments"] = parameterValue })
    };

    [Fact]
    public void ViewCriteriaChipsNarrowAndWidenTheFoundViews()
    {
        var wall = View("Wall Detail", "Alpha");
        var door = View("Door Legend", "Alpha", tag: "fire");
        var roof = View("Roof Section", "Beta", parameterValue: "Fire rated");
        var service = new FiltrationServiceView(new CaseInsensitiveStringFilter()) { SourceCollection = new List<IDetailEntity> { wall, door, roof } };
        var changes = 0;
        service.FilterCriteriaChanged += (_, _) => changes++;
        var tags = service.Filters.Single(f => f.FilterType == FilterViewGuideEnum.TagNameFilter);

        Assert.Equal(new IDetailEntity[] { door, roof }, service.FilterBy("FIRE"));
        Assert.Equal(1, tags.CountElements);
        Assert.Equal(FilterViewGuideEnum.ViewParameterValuesFilter, roof.ViewFilter);

        tags.IsActive = false;
        Assert.Equal(new IDetailEntity[] { roof }, service.FilteredCollection);
        tags.IsActive = true;
        Assert.Equal(new IDetailEntity[] { door, roof }, service.FilteredCollection);
        Assert.Equal(2, changes);
        // A search while a chip is off leaves out what only that chip found.
        tags.IsActive = false;
        Assert.Equal(new IDetailEntity[] { roof }, service.FilterBy("fire"));
    }
}
