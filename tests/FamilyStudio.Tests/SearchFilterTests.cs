/*
 * Checks FiltrationServiceView's wildcard search over IDetailEntity items, and the
 * CaseInsensitiveStringFilter helpers that limit a demo search to a list of allowed words. View is
 * a minimal IDetailEntity; the tests vary only its Name, Tags and DocumentOwnerName.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using Alreto.Common.Utilities.CommonServices;
using Alreto.Common.Utilities.Extensions;
using Alreto.Revit.FamilyStudio.Models.DetailElements.Contractors;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Services.Filtration.DetailElements;

namespace FamilyStudio.Tests;

public class SearchFilterTests
{
    private sealed class View : IDetailEntity
    {
        public FilterViewGuideEnum ViewFilter { get; set; }
        public bool CanCreateElement => true;
        public bool IsContentLoadedToProject => false;
        public DetailElementType DetailElementType { get; set; }
        public void SetTrueIsContentLoaded() { }
        public ObservableCollection<string> Tags { get; set; } = new();
        public string DocumentOwnerName { get; set; } = "Alpha";
        public ReadOnlyDictionary<string, string> ViewParameters { get; set; } = new(new Dictionary<string, string>());
        public int Id => 0;
        public int DocumentOwnerId => 0;
        public int HashId => 0;
        public string Image { get; set; }
        public Bitmap PreviewImage { get; set; }
        public string Name { get; set; }
        public bool ThumbnailVisible { get; set; }
        public bool IsCheckboxEnabled { get; set; }
    }

    [Fact]
    public void ViewSearchMatchesWildcardsIgnoringCaseAndStarFindsAll()
    {
        var door = new View { Name = "Door Detail" };
        var window = new View { Name = "Window Section", Tags = new() { "FIRE rated" } };
        var wall = new View { Name = "Wall Legend", DocumentOwnerName = "Beta" };
        var service = new FiltrationServiceView(new CaseInsensitiveStringFilter())
        {
            SourceCollection = new List<IDetailEntity> { door, window, wall }
        };

        // d??R matches the word Door, where each ? stands for one character and case is ignored.
        // Window and Wall contain no d followed by two characters and an r.
        Assert.Equal(new IDetailEntity[] { door }, service.FilterBy("d??R"));
        Assert.Equal(new IDetailEntity[] { wall }, service.FilterBy("W*l"));
        // Tags are searched as well as names: fire matches only the tag FIRE rated.
        Assert.Equal(new IDetailEntity[] { window }, service.FilterBy("fire"));
        // A lone * matches every item, and they come back in source order.
        Assert.Equal(new IDetailEntity[] { door, window, wall }, service.FilterBy("*"));
    }

    [Fact]
    public void DemoSearchKeepsOnlyAllowedWords()
    {
        var demoWords = new List<string> { "door", "window", "chair" };
        var filter = new CaseInsensitiveStringFilter();

        // SearchViewModel searches what is kept, and refuses the search when nothing is.
        Assert.Equal("Door WINDOW", filter.CherryPickStringPasses("Door sofa  WINDOW", demoWords, true));
        // The * is not an allowed word either, so nothing is kept.
        Assert.Equal("", filter.CherryPickStringPasses("sofa *", demoWords, true));
        // A clause with any other word is reported as partly outside the demo.
        Assert.False("Door sofa".AllWordsInsideWord(demoWords, true));
        // Word matching ignores case, so Chair counts as chair.
        Assert.True("door Chair".AllWordsInsideWord(demoWords, true));
    }
}
