using Alreto.Revit.FamilyStudio.Models.DetailElements;
using Alreto.Revit.FamilyStudio.Models.Documents;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.FamilyStudio.RevitLayer.Collectors;
using Alreto.Revit.FamilyStudio.Services.DetailElements;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Microsoft.Extensions.DependencyInjection;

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
        var collector = services.GetRequiredService<RevitDetailElementCollector>();
        var views = collector.GetViewsFromElements(new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Views).ToElements());
        var container = new DocumentContainer(document.Title, path, ImageStorageAccess.GetDefaultLibraryJsonFullName());
        return collector.GetDetailViewModels(views, container, document).OrderBy(v => v.Name).ToList();
    }

    [Fact]
    public async Task TheDraftingLegendAndDetailViewsOfTheProjectFilesComeWithPngPreviews()
    {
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
        new Application("2025").CreateProjectDocument("Later").SaveAs(Path.Combine(folder, "Later.rvt"));
        var services = AddInServices.Build();
        // The scanner reads the view folders only once the folder list file exists.
        var folderList = services.GetRequiredService<IConfigurationManager>().FilePathForDirectories;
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

        var path = Assert.Single(paths);
        var views = Collect(services, session.Application.OpenDocumentFile(path), path);

        Assert.Equal(new[] { "Door Legend", "Sill 1.2", "Wall Detail" }, views.Select(v => v.Name));
        Assert.Equal(new List<DetailElementType> { DetailElementType.Legend, DetailElementType.DetailView, DetailElementType.DraftingView }, views.Select(v => v.DetailElementType));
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
        var services = AddInServices.Build(configurationInMemory: true);
        var own = Assert.Single(Collect(services, session.Document, session.Document.PathName));
        var other = Assert.Single(Collect(services, library, library.PathName));
        var placement = services.GetRequiredService<DetailElementPlacement>();

        Assert.Equal("Cannot create this view because of a wrong placement view", await placement.CanCreateNewDetailElement(own));
        session.UiDoc.ActiveView = sheet;
        Assert.Equal(string.Empty, await placement.CanCreateNewDetailElement(own));
        Assert.Equal("Can create after copying", await placement.CanCreateNewDetailElement(other));
        // A copy takes the view from the project file the library names as its owner.
        Assert.Same(library, await RevitDocumentReceiver.GetDocumentByTitle(other));
        Assert.Empty(new FilteredElementCollector(session.Document).OfClass(typeof(Viewport)));
        Assert.Single(new FilteredElementCollector(session.Document).OfClass(typeof(ViewDrafting)));
    }
}
