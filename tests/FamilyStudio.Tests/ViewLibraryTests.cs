/*
 * Tests of the view library that build a Revit session and real project files in new folders,
 * register the add-in's services, and then drive the scanner, collector, placement checks and JSON
 * library cache directly. Every test goes through Collect, which turns a document's views into
 * DetailViewModels with exported previews. Later steps work on those models: placement checks read
 * their loaded state, tag saves round-trip them through a serialized CacheJsonFile, and image
 * removal deletes their preview files. Each test makes its own session and service provider, so no
 * state is shared between tests.
 */
using Alreto.Revit.FamilyStudio.Models.Cached;
using Alreto.Revit.FamilyStudio.Models.DetailElements;
using Alreto.Revit.FamilyStudio.Models.Documents;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.FamilyStudio.RevitLayer.Collectors;
using Alreto.Revit.FamilyStudio.Services.DetailElements;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace FamilyStudio.Tests;

/// <summary>
/// The view library's own Revit work (RevitDetailElementCollector.GetDetailElements, SheetViewportPlacementEvent's
/// CopyElementFromFile and Create) and its JSON store (CachedElements) run in methods that name WPF message boxes, so
/// these tests take the steps below them.
/// </summary>
public class ViewLibraryTests
{
    /// <summary>The views GetDetailElements collects from a document, with the preview images it exports.</summary>
    private static List<DetailViewModel> Collect(IServiceProvider services, Document document, string path)
    {
        // Collect takes every element in the views category and lets GetViewsFromElements narrow
        // them, so any leaving out of unwanted view types happens in the collector rather than
        // here.
        var collector = services.GetRequiredService<RevitDetailElementCollector>();
        var views = collector.GetViewsFromElements(new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Views).ToElements());
        // The container gets the caller's path rather than document.PathName, so a test can record
        // views under a marker path for a project that was never saved.
        var container = new DocumentContainer(document.Title, path, ImageStorageAccess.GetDefaultLibraryJsonFullName());
        // Sorting by name gives the tests a fixed order to compare against, whatever order the
        // document returns its views in.
        return collector.GetDetailViewModels(views, container, document).OrderBy(v => v.Name).ToList();
    }

    [Fact]
    public async Task TheDraftingLegendAndDetailViewsOfTheProjectFilesComeWithPngPreviews()
    {
        // Details.rvt holds five views, and only three of them are drafting, legend or detail
        // views; the section and floor plan should be left out.
        var session = new RevitSession();
        var folder = RevitSession.NewFolder("projects");
        var details = session.Application.CreateProjectDocument("Details");
        details.AddView(ViewType.DraftingView, "Wall Detail");
        details.AddView(ViewType.Legend, "Door Legend");
        details.AddView(ViewType.Detail, "Sill 1.2");
        details.AddView(ViewType.Section, "North");
        details.AddView(ViewType.FloorPlan, "Level 1");
        details.SaveAs(Path.Combine(folder, "Details.rvt"));
        details.Close(false);
        // A second file saved from an application created with "2025" sits in the same folder, and
        // the single path expected below shows the scanner passes it over.
        new Application("2025").CreateProjectDocument("Later").SaveAs(Path.Combine(folder, "Later.rvt"));
        var services = AddInServices.Build();
        // The scanner reads the view folders only once the folder list file exists.
        var folderList = services.GetRequiredService<IConfigurationManager>().FilePathForDirectories;
        // The empty folder list is deleted in the finally block, so the file does not outlive this
        // test even if the scan throws.
        File.WriteAllText(folderList, "");
        List<string> paths;
        try
        {
            paths = await services.GetRequiredService<DocumentScanner>().ScanPathsFromConfigurationFolderFile(new DirectoryPath(ItemModeTypeEnum.View) { Directory = folder });
        }
        finally
        {
            File.Delete(folderList);
        }

        // Exactly one path must come back, and it must be Details.rvt, since its views are the
        // ones checked below.
        var path = Assert.Single(paths);
        var views = Collect(services, session.Application.OpenDocumentFile(path), path);

        // Sorted by name, the three kept views are Door Legend, Sill 1.2 and Wall Detail; North
        // and Level 1 are dropped.
        Assert.Equal(new[] { "Door Legend", "Sill 1.2", "Wall Detail" }, views.Select(v => v.Name));
        // The types follow the same name order: the legend, then the detail view, then the
        // drafting view.
        Assert.Equal(new List<DetailElementType> { DetailElementType.Legend, DetailElementType.DetailView, DetailElementType.DraftingView }, views.Select(v => v.DetailElementType));
        // The image path is passed as the failure message, so a missing preview reports which file
        // was expected.
        Assert.All(views, v => Assert.True(File.Exists(v.Image), v.Image));
        Assert.All(views, v => Assert.Equal(path, v.DocumentOwnerPath));
    }

    [Fact]
    public async Task AViewOfTheOpenProjectCanBePlacedOnTheActiveSheetAndALibraryViewAfterCopying()
    {
        var session = new RevitSession();
        var wall = session.Document.AddView(ViewType.DraftingView, "Wall Detail");
        var sheet = session.Document.AddSheet("A101", "Details");
        session.Document.SaveAs(Path.Combine(RevitSession.NewFolder("projects"), "House.rvt"));
        var library = session.Application.CreateProjectDocument("Library");
        library.AddView(ViewType.DraftingView, "Roof Detail");
        library.SaveAs(Path.Combine(RevitSession.NewFolder("projects"), "Library.rvt"));
        // The in-memory configuration keeps this test from depending on configuration files on
        // disk.
        var services = AddInServices.Build(configurationInMemory: true);
        var own = Assert.Single(Collect(services, session.Document, session.Document.PathName));
        var other = Assert.Single(Collect(services, library, library.PathName));
        var placement = services.GetRequiredService<DetailElementPlacement>();
        // The open project's view is loaded, so its checkbox is enabled; the library view's is not.
        Assert.Equal((true, false), (own.IsContentLoadedToProject, other.IsContentLoadedToProject));
        // Setting both to checked shows the checkbox follows IsContentLoadedToProject: the library
        // view stays unchecked.
        own.IsChecked = other.IsChecked = true;
        Assert.Equal((true, false), (own.IsChecked, other.IsChecked));

        // The active view is not yet a sheet, so the own view is refused with the wrong-placement
        // message.
        Assert.Equal("Cannot create this view because of a wrong placement view", await placement.CanCreateNewDetailElement(own));
        session.UiDoc.ActiveView = sheet;
        // An empty string means the view can be placed now that a sheet is active.
        Assert.Equal(string.Empty, await placement.CanCreateNewDetailElement(own));
        // The library view is not in the open project, so it can only be placed after it has been
        // copied in.
        Assert.Equal("Can create after copying", await placement.CanCreateNewDetailElement(other));
        // A copy takes the view from the project file the library names as its owner.
        Assert.Same(library, await RevitDocumentReceiver.GetDocumentByTitle(other));
        // The checks above change nothing in the project: it still has no viewport and keeps its
        // single drafting view.
        Assert.Empty(new FilteredElementCollector(session.Document).OfClass(typeof(Viewport)));
        Assert.Single(new FilteredElementCollector(session.Document).OfClass(typeof(ViewDrafting)));
    }

    [Fact]
    public async Task AViewOfAProjectNeverSavedCanBePlacedOnItsActiveSheet()
    {
        // The session's document is never saved, so it has no file path and the marker path stands
        // in its place.
        var session = new RevitSession("Draft");
        session.Document.AddView(ViewType.DraftingView, "Wall Detail");
        session.UiDoc.ActiveView = session.Document.AddSheet("A101", "Details");
        var services = AddInServices.Build(configurationInMemory: true);
        // The collector records a never-saved project's views under this marker path.
        var own = Assert.Single(Collect(services, session.Document, "Never Saved Before"));

        // Placement is allowed on the active sheet even though the project has no saved file.
        Assert.Equal(string.Empty, await services.GetRequiredService<DetailElementPlacement>().CanCreateNewDetailElement(own));
    }

    [Fact]
    public void AnEditedViewKeepsItsOwnTagsAndARescanKeepsTheSavedOnes()
    {
        var session = new RevitSession();
        session.Document.AddView(ViewType.DraftingView, "Wall Detail");
        session.Document.SaveAs(Path.Combine(RevitSession.NewFolder("projects"), "Tower.rvt"));
        var services = AddInServices.Build();
        // The library file starts as an empty serialized CacheJsonFile, and every Save round-trips
        // it through JSON the way the real store goes through disk.
        var file = JsonConvert.SerializeObject(new CacheJsonFile());
        // Each save of CachedElements reads the library file, adds the view's container to it and writes it back;
        // UpdateDetailEntity saves an edited view without carrying the saved tags, a rescan carries them.
        CacheJsonFile Save(DetailViewModel view, bool edited)
        {
            var library = JsonConvert.DeserializeObject<CacheJsonFile>(file);
            library.AddDocumentContainer(new DocumentContainer(session.Document.Title, session.Document.PathName, "") { DetailViewModels = { view } }, !edited);
            file = JsonConvert.SerializeObject(library);
            return library;
        }
        // Each save adds the same project's container, so the file should keep exactly one
        // container holding one view.
        Func<CacheJsonFile, IList<string>> savedTags = library => library.HashAndDocumentContainers.Values.Single().DetailViewModels.Single().Tags;
        var wall = Assert.Single(Collect(services, session.Document, session.Document.PathName));

        wall.Tags.Add("fire rated");
        Save(wall, edited: true);
        wall.Tags.Add("Parapet-2h");
        Save(wall, edited: true);
        // A fresh collect has no tags, but a rescan carries the saved ["fire rated", "Parapet-2h"]
        // into the file.
        var rescanned = Save(Assert.Single(Collect(services, session.Document, session.Document.PathName)), edited: false);
        wall.Tags.Clear();
        // An edited save with an empty tag list replaces the saved tags rather than keeping them.
        var cleared = Save(wall, edited: true);

        Assert.Equal(new[] { "fire rated", "Parapet-2h" }, savedTags(rescanned));
        Assert.Empty(savedTags(cleared));
        // After the clear, a rescan carries the now empty saved list, so the tags do not come
        // back.
        Assert.Empty(savedTags(Save(Assert.Single(Collect(services, session.Document, session.Document.PathName)), edited: false)));
    }

    [Fact]
    public void RebuildingOneProjectKeepsThePreviewOfAnotherProjectsViewOfTheSameName()
    {
        // Tower and Annex each get a legend named Door Legend, so their previews share a view
        // name.
        var session = new RevitSession("Tower");
        session.Document.AddView(ViewType.Legend, "Door Legend");
        session.Document.SaveAs(Path.Combine(RevitSession.NewFolder("projects"), "Tower.rvt"));
        var other = session.Application.CreateProjectDocument("Annex");
        other.AddView(ViewType.Legend, "Door Legend");
        other.SaveAs(Path.Combine(RevitSession.NewFolder("projects"), "Annex.rvt"));
        var services = AddInServices.Build();
        var tower = Assert.Single(Collect(services, session.Document, session.Document.PathName));
        var annex = Assert.Single(Collect(services, other, other.PathName));

        // A rebuild removes the project's old previews before it exports them again.
        CachedElements.RemoveImageFiles(new DocumentContainer(other.Title, other.PathName, "") { DetailViewModels = { annex } });

        // Removing only Annex's images leaves Tower's preview on disk, so removal goes by the
        // project's own view images and not by view name alone.
        Assert.True(File.Exists(tower.Image), tower.Image);
        Assert.False(File.Exists(annex.Image), annex.Image);
    }
}
