/*
 * Exercises the add-in's Revit layer against a RevitSession whose project holds families built in
 * it or saved as library files and read back. Each test builds the services and resolves a family,
 * type, converter or list service. It checks the operation result and what Revit received: posted
 * placement requests, elements and parameter values, selections, transactions, open documents and
 * written files. Loaded wraps a project Family as a loaded IFamily; LibraryChair gives a Chair
 * read from a .rfa file. Work that is not awaited is checked by polling with a bounded delay or by
 * running queued posts by hand.
 */
using System.Collections.ObjectModel;
using Alreto.Common.RevitAPI.Extensions;
using Alreto.Common.RevitExtender.Alreto.Common.RevitAPI.Extensions;
using System.Threading;
using Alreto.Common.RevitExtender;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.AggregatedEvents;
using Alreto.Revit.FamilyStudio.Models;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Persistence.AbstractDB;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.ViewModels;
using Alreto.Revit.FamilyStudio.ViewModels.DragDrop;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Extensions.DependencyInjection;

namespace FamilyStudio.Tests;

public class RevitLayerTests
{
    private static IFamily Loaded(Family family) => new FamilyObject(family, RevitEntityType.Loaded);

    /// <summary>
    /// Each call saves into a new folder, so no two chairs share a file.
    /// </summary>
    private static IFamily LibraryChair(RevitSession session, params string[] types) =>
        AddInServices.ReadFamilyFile(AddInServices.SaveFamilyFile(session.Application, RevitSession.NewFolder("lib"), "Chair", types));

    [Fact]
    public void TheOpenProjectsEditableFamiliesComeWithTheirTypesAndParameters()
    {
        var session = new RevitSession();
        var desk = session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture);
        desk.AddSymbol("120x60").AddParameter("Width", StorageType.Double, 1.2);
        desk.AddSymbol("140x70").AddParameter("Width", StorageType.Double, 1.4);
        session.Document.AddFamily("Chair", BuiltInCategory.OST_Furniture).AddSymbol("Standard");
        var locked = session.Document.AddFamily("Locked", BuiltInCategory.OST_Furniture);
        locked.AddSymbol("Only");
        // Locked is made non-editable, and the list below leaves it out.
        locked.SetEditable(false);

        var families = AddInServices.Build().GetRequiredService<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>>();
        families.InitializeNotifiableObject();

        // Names come out sorted, Chair before Desk, though Desk was added first.
        Assert.Equal(new[] { "Chair", "Desk" }, families.NotifiableObject.Select(f => f.Name));
        var deskTypes = families.NotifiableObject[1].Property.FamilyTypes;
        Assert.Equal(new[] { "120x60", "140x70" }, deskTypes.Select(t => t.Name));
        // The second Desk type carries its own Width value, 1.4, not the first type's 1.2.
        Assert.Equal(1.4, Assert.Single(deskTypes[1].Parameters, p => p.RevitParameter.Name == "Width").RevitParameter.Value.DoubleValue);
        // LoadedContent is set on a family that the list read from the project.
        Assert.True(families.NotifiableObject[1].Property.LoadedContent);
    }

    [Fact]
    public async Task PlacingATypeAsksRevitToPlaceItLoadingALibraryTypeFirst()
    {
        var session = new RevitSession();
        var desk = session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture).AddSymbol("120x60");
        var chair = LibraryChair(session, "Small", "Large");
        var types = AddInServices.Build().GetRequiredService<IFamilySymbolManagementService>();

        // A project type is placed as it is.
        Assert.True((await types.PlaceFamilyTypeAsync(Loaded(desk.Family).FamilyTypes[0])).OperationSucceeded);
        // The library chair is loaded before its Large type is placed.
        Assert.True((await types.PlaceFamilyTypeAsync(chair.FamilyTypes[1])).OperationSucceeded);

        // Revit is only asked to place; the requests are read, in order, from the UI document's
        // posted list.
        var requests = session.UiDoc.PostedPlacementRequests.Cast<FamilySymbol>();
        Assert.Equal(new[] { "Desk 120x60", "Chair Large" }, requests.Select(t => t.FamilyName + " " + t.Name));
        Assert.Equal(2.5, requests.Last().LookupParameter("Width").AsDouble());
    }

    [Fact]
    public async Task ALibraryTypeMissingFromItsLoadedFamilyIsLoadedAndPlaced()
    {
        var session = new RevitSession();
        // The project already has Chair, but only its Small type.
        session.Document.AddFamily("Chair", BuiltInCategory.OST_Furniture).AddSymbol("Small");
        var chair = LibraryChair(session, "Small", "Large");

        Assert.True((await AddInServices.Build().GetRequiredService<IFamilySymbolManagementService>().PlaceFamilyTypeAsync(chair.FamilyTypes[1])).OperationSucceeded);

        // One request only: the Large type missing from the project's Chair is loaded and then
        // placed.
        var placed = Assert.IsType<FamilySymbol>(Assert.Single(session.UiDoc.PostedPlacementRequests));
        Assert.Equal(("Chair", "Large"), (placed.FamilyName, placed.Name));
    }

    [Fact]
    public async Task DraggingAFamilysTypeIntoRevitAsksRevitToPlaceIt()
    {
        var session = new RevitSession();
        var desk = session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture);
        desk.AddSymbol("120x60");
        desk.AddSymbol("140x70");
        var services = AddInServices.Build();
        // MainViewModel registers the main window's progress service that the placement reports to.
        services.GetRequiredService<MainViewModel>();
        var families = services.GetRequiredService<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>>();
        families.InitializeNotifiableObject();

        // Drags the second Desk type, 140x70, onto Revit with the model-family drop handler.
        UIApplication.DoDragDrop(families.NotifiableObject.Single().Property.FamilyTypes[1], new ModelFamilyInRevitDropHandler(false));

        // The drop handler places without being awaited.
        for (var i = 0; i < 100 && session.UiDoc.PostedPlacementRequests.Count == 0; i++)
            await Task.Delay(50);
        // The wait above allows at most 100 × 50 ms = 5 s; after it, exactly one request, for Desk
        // 140x70, must be there.
        var placed = Assert.IsType<FamilySymbol>(Assert.Single(session.UiDoc.PostedPlacementRequests));
        Assert.Equal(("Desk", "140x70"), (placed.FamilyName, placed.Name));
    }

    [Fact]
    public async Task ATypeIsRenamedDuplicatedAndDeletedWithItsInstances()
    {
        var session = new RevitSession();
        var symbol = session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture).AddSymbol("120x60");
        var instance = session.Document.AddFamilyInstance(symbol);
        var types = AddInServices.Build().GetRequiredService<IFamilySymbolManagementService>();
        var type = Loaded(symbol.Family).FamilyTypes[0];

        // Rename, Duplicate and GetInstances run in turn on the same type, so the copy is made
        // after the rename.
        Assert.True((await types.Rename(type, "140x70")).OperationSucceeded);
        var copy = await types.Duplicate(type, "140x70-01");
        Assert.Equal(new[] { instance.Id }, (await types.GetInstances(type)).Return.Select(e => e.Id));
        // Deleting the original type takes its instance with it.
        var deleted = await types.DeleteFamilySymbols(new List<IFamilySymbol> { type });

        Assert.True(copy.OperationSucceeded);
        // Only the copy remains in the family.
        Assert.Equal(new[] { "140x70-01" }, symbol.Family.GetFamilySymbolIds().Select(id => session.Document.GetElement(id).Name));
        Assert.Equal("140x70-01", copy.Return.Name);
        Assert.True(deleted.Return.AllDeleted);
        Assert.False(instance.IsValidObject);
        // Duplicating under a name the family already uses fails.
        Assert.False((await types.Duplicate(copy.Return, "140x70-01")).OperationSucceeded);
    }

    [Fact]
    public void WorkOnLibraryTypesEndsWithoutTouchingRevit()
    {
        var session = new RevitSession();
        var chair = LibraryChair(session, "Small");
        var types = AddInServices.Build().GetRequiredService<IFamilySymbolManagementService>();
        var small = chair.FamilyTypes[0];

        // The three calls on a library type are started together.
        var duplicate = types.Duplicate(small, "Small-01");
        var selection = types.SelectInstancesOfType(small, true);
        var instances = types.GetInstances(small);

        // All three must finish within 5000 ms.
        Assert.True(Task.WaitAll(new Task[] { duplicate, selection, instances }, 5000));
        // Duplicating a library type hands back the same type object.
        Assert.Same(small, duplicate.Result.Return);
        // None of the calls loaded a Family into the project.
        Assert.Empty(new FilteredElementCollector(session.Document).OfClass(typeof(Family)));
    }

    [Fact]
    public async Task InstancesAreSelectedInTheWholeProjectOrInTheActiveViewOnly()
    {
        var session = new RevitSession();
        var here = session.Document.AddView(ViewType.DraftingView, "Here");
        var there = session.Document.AddView(ViewType.DraftingView, "There");
        var family = session.Document.AddFamily("Marker", BuiltInCategory.OST_DetailComponents);
        var small = family.AddSymbol("Small");
        var smallHere = session.Document.AddFamilyInstance(small, here).Id;
        var smallThere = session.Document.AddFamilyInstance(small, there).Id;
        var largeHere = session.Document.AddFamilyInstance(family.AddSymbol("Large"), here).Id;
        // Arrow also has a Small type in view Here, so type names alone cannot tell the families
        // apart.
        session.Document.AddFamilyInstance(session.Document.AddFamily("Arrow", BuiltInCategory.OST_DetailComponents).AddSymbol("Small"), here);
        // Here becomes the active view for the active-view selections.
        session.UiApp.ActivateDocument(session.Document, here);
        var services = AddInServices.Build();
        var types = services.GetRequiredService<IFamilySymbolManagementService>();
        var marker = Loaded(family);

        // The project-wide selection takes the Marker Small instances in both views and sets them
        // as Revit's selection.
        Assert.Equal(new[] { smallHere, smallThere }, (await types.SelectInstancesOfType(marker.FamilyTypes[0], false)).Return);
        Assert.Equal(new[] { smallHere, smallThere }, session.UiDoc.Selection.GetElementIds());
        // Limited to the active view, only the instance in Here remains.
        Assert.Equal(new[] { smallHere }, (await types.SelectInstancesOfType(marker.FamilyTypes[0], true)).Return);

        // The type's "family instances in the active view" command, with the main window's progress service
        // that MainViewModel registers; the selection is made before the command returns.
        services.GetRequiredService<MainViewModel>();
        var typeViewModel = services.GetRequiredService<IFamilyVMConverter>().ToFamilyTypeViewModel(marker.FamilyTypes[0]);
        typeViewModel.SelectFamilyInstancesInActiveViewCommand.Execute(null);
        // The type view model's command selects by family in the active view: both Marker
        // instances in Here, Small and Large, but not Arrow.
        Assert.Equal(new[] { smallHere, largeHere }, session.UiDoc.Selection.GetElementIds());

        // The family's "default type" command with no type flagged as the default selects nothing.
        var familyViewModel = services.GetRequiredService<IFamilyVMConverter>().ToFamilyViewModel(marker);
        // Clears the one type flagged as selected, leaving no default type.
        familyViewModel.Property.FamilyTypes.Single(t => t.IsSelected).IsSelected = false;
        // The command is async void: its exception is posted to the UI thread, which runs it after the command.
        var uiThread = new QueuedContext();
        SynchronizationContext.SetSynchronizationContext(uiThread);
        familyViewModel.SelectInstancesOfDefaultTypeInProjectCommand.Execute(null);
        SynchronizationContext.SetSynchronizationContext(null);
        // Runs the posted callbacks after the command has returned, as the UI thread would.
        foreach (var (callback, state) in uiThread.Posts) callback(state);
        // The selection is the one made before, unchanged.
        Assert.Equal(new[] { smallHere, largeHere }, session.UiDoc.Selection.GetElementIds());
    }

    [Fact]
    public void AParameterValueIsWrittenToTheTypeAndKeptOnlyWhenRevitTakesIt()
    {
        var session = new RevitSession();
        var symbol = session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture).AddSymbol("120x60");
        symbol.AddParameter("Finish", StorageType.String, "Oak");
        // Code is read-only in Revit.
        symbol.AddParameter("Code", StorageType.String, "D-1", isReadOnly: true);
        var parameters = AddInServices.Build().GetRequiredService<IFamilyVMConverter>().ToFamilyTypeViewModel(Loaded(symbol.Family).FamilyTypes[0]).Parameters;

        parameters.Single(p => p.RevitParameter.Name == "Finish").ValueAsString = "Walnut";
        parameters.Single(p => p.RevitParameter.Name == "Code").ValueAsString = "D-2";

        // Finish is written to the symbol, and the view model takes the new value from Revit.
        Assert.Equal("Walnut", symbol.LookupParameter("Finish").AsString());
        Assert.Equal("Walnut", parameters.Single(p => p.RevitParameter.Name == "Finish").RevitParameter.Value.StringValue);
        Assert.Equal("D-1", symbol.LookupParameter("Code").AsString());
        // The refused write leaves D-1 both in Revit and in the view model.
        Assert.Equal("D-1", parameters.Single(p => p.RevitParameter.Name == "Code").RevitParameter.Value.StringValue);
    }

    [Fact]
    public void TheProjectsMaterialsAreListedForMaterialParameters()
    {
        var session = new RevitSession();
        session.Document.AddMaterial("Concrete");
        var oak = session.Document.AddMaterial("Oak");
        var symbol = session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture).AddSymbol("120x60");
        // An ElementId parameter of material spec that starts with no material.
        symbol.AddParameter("Top", StorageType.ElementId, ElementId.InvalidElementId, SpecTypeId.Reference.Material);
        var services = AddInServices.Build();
        var materials = services.GetRequiredService<IPropertyNotifyingService<ObservableCollection<MaterialViewModel>>>();

        materials.InitializeNotifiableObject();
        var top = Assert.Single(services.GetRequiredService<IFamilyVMConverter>().ToFamilyTypeViewModel(Loaded(symbol.Family).FamilyTypes[0]).Parameters);
        top.ValueAsMaterial = materials.NotifiableObject.Single(m => m.Name == "Oak");

        // The project's materials are listed by name, in order.
        Assert.Equal(new[] { "Concrete", "Oak" }, materials.NotifiableObject.Select(m => m.Name));
        Assert.Equal(oak.Id, symbol.LookupParameter("Top").AsElementId());
        // The view model keeps the material as its integer id.
        Assert.Equal(oak.Id.IntegerValue, top.RevitParameter.Value.ElementID);
    }

    [Fact]
    public void AYesParameterShowsChecked()
    {
        var session = new RevitSession();
        var symbol = session.Document.AddFamily("Lamp", BuiltInCategory.OST_Furniture).AddSymbol("Floor");
        symbol.AddParameter("Dimmable", StorageType.Integer, 1, SpecTypeId.Boolean.YesNo);

        var dimmable = Assert.Single(AddInServices.Build().GetRequiredService<IFamilyVMConverter>().ToFamilyTypeViewModel(Loaded(symbol.Family).FamilyTypes[0]).Parameters);

        Assert.True(dimmable.ValueAsBool);
    }

    [Fact]
    public void ShowingATypeOrReselectingItsMaterialWritesNothing()
    {
        var session = new RevitSession();
        var oak = session.Document.AddMaterial("Oak");
        var symbol = session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture).AddSymbol("120x60");
        symbol.AddParameter("Top", StorageType.ElementId, oak.Id, SpecTypeId.Reference.Material);
        var services = AddInServices.Build();
        var materials = services.GetRequiredService<IPropertyNotifyingService<ObservableCollection<MaterialViewModel>>>();
        materials.InitializeNotifiableObject();
        var commits = new List<string>();
        // Collects the name of each transaction committed in the document.
        session.Application.DocumentChanged += (_, e) => commits.AddRange(e.GetTransactionNames());

        var top = Assert.Single(services.GetRequiredService<IFamilyVMConverter>().ToFamilyTypeViewModel(Loaded(symbol.Family).FamilyTypes[0]).Parameters);
        // Oak is already the value, so choosing it again must commit no transaction.
        top.ValueAsMaterial = materials.NotifiableObject.Single(m => m.Name == "Oak");

        Assert.Empty(commits);
        Assert.Equal("Oak", top.ValueAsMaterial.Name);
    }

    [Fact]
    public void HiddenEmptyParametersStayHiddenAndTheOthersShownAfterTheTypeRefreshes()
    {
        var session = new RevitSession();
        var symbol = session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture).AddSymbol("120x60");
        symbol.AddParameter("Finish", StorageType.String, "Oak");
        symbol.AddParameter("Note", StorageType.String, "");
        var services = AddInServices.Build();
        var type = services.GetRequiredService<IFamilyVMConverter>().ToFamilyTypeViewModel(Loaded(symbol.Family).FamilyTypes[0]);

        // Hides the empty Note; the refresh below must keep that choice.
        type.HideEmptyParameters = true;
        // The event the families list raises when the type changes (it raises it through the main window's dispatcher, absent here).
        services.GetRequiredService<IEventAggregator>().RaiseEvent(new FamilySymbolModifiedEvent
        {
            CollectionChangedAction = CollectionChangedAction.Updated,
            FamilyIdToFamilySymbolsId = new() { [symbol.Family.Id.IntegerValue] = new() { symbol.Id.IntegerValue } }
        });

        // After the Updated event, Finish is still visible and Note is still hidden.
        Assert.Equal(new[] { ("Finish", true), ("Note", false) }, type.Parameters.Select(p => (p.RevitParameter.Name, p.IsVisible)));
    }

    [Fact]
    public async Task ALibraryFamilyIsLoadedIntoTheProjectWithItsTypes()
    {
        var session = new RevitSession();
        var chair = LibraryChair(session, "Small", "Large");
        var services = AddInServices.Build();
        // The loading options get the dialog service and a Family Already Exists dialog named for
        // the chair.
        var options = new FamilyStudioLoadingOptions(services.GetRequiredService<IDialogService>(), null, new FamilyLoadingViewModel("Family Already Exists") { FamilyName = chair.Name });

        var loaded = await services.GetRequiredService<IFamilyManagementService>().LoadFamily(chair, options);

        Assert.True(loaded.OperationSucceeded);
        Assert.Equal(RevitEntityType.Loaded, loaded.Return.Type);
        // Both types come back in file order, and the result is now a Loaded family.
        Assert.Equal(new[] { "Small", "Large" }, loaded.Return.FamilyTypes.Select(t => t.Name));
        var family = (Family)services.GetRequiredService<IFamilyManagementService>().RetrieveRevitFamily(chair);
        // RetrieveRevitFamily finds the project Family whose id the result reports.
        Assert.Equal(loaded.Return.Id, family.Id.IntegerValue);
    }

    [Fact]
    public async Task TheThumbnailIsReadFromTheFamilyFileOfALoadedOrALibraryFamily()
    {
        var session = new RevitSession();
        var desk = session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture);
        desk.AddSymbol("120x60");
        var chair = LibraryChair(session, "Small");
        var families = AddInServices.Build().GetRequiredService<IFamilyManagementService>();

        var saved = Path.Combine(RevitSession.NewFolder("thumbnails"), "Chair.jpg");

        var loaded = await families.GetThumbnail(Loaded(desk));
        var library = await families.GetThumbnail(chair, saved);

        // Both thumbnails come back at 128 by 128.
        Assert.Equal(new System.Drawing.Size(128, 128), loaded.Return.Size);
        Assert.Equal(new System.Drawing.Size(128, 128), library.Return.Size);
        // The library thumbnail is also written to the path given.
        Assert.True(File.Exists(saved), saved);
        // Only the project stays open, so any family document opened for a thumbnail was closed.
        Assert.Single(session.Application.Documents.Cast<Document>());
    }

    [Fact]
    public async Task CustomAndFileThumbnailsAreKeptPerFamilyInTheProjectsCache()
    {
        var session = new RevitSession("Studio", "2036");
        var desk = session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture);
        var chair = session.Document.AddFamily("Chair", BuiltInCategory.OST_Furniture);
        var services = AddInServices.Build();
        string Icon(int size)
        {
            var path = Path.Combine(RevitSession.NewFolder("icons"), "icon.png");
            // Writes a square PNG of the given size to a new folder; sizes 10 and 20 tell the two
            // custom thumbnails apart when read back.
            using (var image = new System.Drawing.Bitmap(size, size)) image.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            return path;
        }
        var families = services.GetRequiredService<IFamilyManagementService>();
        var cacher = services.GetRequiredService<ILoadableElementPropertiesCacher>();

        families.AssignCustomThumbnail(Loaded(desk), Icon(10));
        families.AssignCustomThumbnail(Loaded(chair), Icon(20));
        // The family list reads the thumbnails of many families at once.
        await Task.WhenAll(Enumerable.Range(0, 100).Select(i => Task.Run(() => cacher.CreateThumbnail("Family " + i, path =>
        {
            // Each of the 100 parallel calls writes a 1 by 1 PNG to the path the cacher gives and
            // returns it loaded.
            using (var image = new System.Drawing.Bitmap(1, 1)) image.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            return Task.FromResult(new GenericDoableOperationResult<System.Drawing.Image> { OperationSucceeded = true, Return = new System.Drawing.Bitmap(path) });
        }))));

        // A newly made cacher still finds both custom thumbnails by family name and all 100 made
        // in parallel.
        var reread = new LoadableElementPropertiesCacher();
        Assert.Equal((10, 20), (reread.GetCustomThumbnail("Desk").Width, reread.GetCustomThumbnail("Chair").Width));
        Assert.All(Enumerable.Range(0, 100), i => Assert.NotNull(reread.GetThumbnail("Family " + i)));
    }

    [Fact]
    public void AnIconFileThatIsNoImageGivesNoCustomThumbnail()
    {
        var chair = LibraryChair(new RevitSession());
        chair.IconPath = Path.Combine(RevitSession.NewFolder("icons"), "chair.png");
        // Text under a .png name, so reading it as an image fails.
        File.WriteAllText(chair.IconPath, "not an image");

        var thumbnail = AddInServices.Build().GetRequiredService<IFamilyManagementService>().GetCustomThumbnail(chair);

        // The failure comes back as a failed result with no image, not as an exception.
        Assert.False(thumbnail.OperationSucceeded);
        Assert.Null(thumbnail.Return);
    }

    [Fact]
    public async Task AProjectFamilysStoredTagsReachItsViewModel()
    {
        var session = new RevitSession("Library Hall");
        var lectern = session.Document.AddFamily("Lectern", BuiltInCategory.OST_Furniture);
        lectern.AddSymbol("Oak");
        // Stores a Tags array field with one entry on the family before the list is built.
        await Alreto.Common.RevitAPI.Extensions.XElement.AddSchemaArrayField(lectern, "Tags", new List<string> { "stage" });
        var families = AddInServices.Build().GetRequiredService<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>>();

        // As on a Revit document event, the list is built on Revit's thread, so the tags are read after it.
        await Alreto.Common.RevitExtender.RevitContextUtilities.DoInRevitContextAsync(() =>
        {
            // Builds the list inside Revit's context, as a document event would.
            families.InitializeNotifiableObject();
            return new Alreto.Common.RevitExtender.GenericDoableOperationResult { OperationSucceeded = true };
        });
        var family = families.NotifiableObject.Single();
        // The tags arrive after the list is built, so the test polls for them for up to 5 s.
        for (var i = 0; i < 100 && family.Tags.Count == 0; i++)
            await Task.Delay(50);

        Assert.Equal(new[] { "stage" }, family.Tags);
    }

    [Fact]
    public async Task AThumbnailThatCannotBeMadeLeavesNoFamilyDocumentOpen()
    {
        var session = new RevitSession();
        var desk = session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture);
        desk.AddSymbol("120x60");

        // The target folder is a folder named missing that this test never creates.
        var thumbnail = await desk.GetThumbnail(Path.Combine(RevitSession.Root, "missing", "thumbnails"), false);

        Assert.False(thumbnail.OperationSucceeded);
        // No family document remains open beside the project.
        Assert.Single(session.Application.Documents.Cast<Document>());
    }

    [Fact]
    public async Task CopiesOfTypesReportTheirFailuresAndCopiesRolledBackDoNotCount()
    {
        var session = new RevitSession();
        var family = session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture);

        // Small is copied alongside an existing Small_Copy type; the failure is collected in the
        // result, not thrown.
        var clash = await new ElementType[] { family.AddSymbol("Small"), family.AddSymbol("Small_Copy") }.Duplicate();
        // From here on, each failure processing rolls its transaction back.
        session.Application.FailuresProcessing += (_, e) => e.SetProcessingResult(FailureProcessingResult.ProceedWithRollBack);
        var rolledBack = await new ElementType[] { family.AddSymbol("Large") }.Duplicate();

        // The clash gives a single Revit ArgumentException inside the result's aggregate
        // exception.
        Assert.IsType<Autodesk.Revit.Exceptions.ArgumentException>(Assert.Single(clash.Exception.InnerExceptions));
        // A copy undone by the rollback does not count as duplicated.
        Assert.False(rolledBack.AllDuplicated);
    }

    [Fact]
    public void ZoomingToAnElementWithNothingInTheViewLeavesTheView()
    {
        var session = new RevitSession();
        var view = session.Document.AddView(ViewType.DraftingView, "Detail");
        session.UiApp.ActivateDocument(session.Document, view);
        var oak = session.Document.AddMaterial("Oak");

        // Zooming to a material in a drafting view with nothing to show must not throw.
        Assert.Null(Record.Exception(() => oak.ZoomTo(view.Id, oak)));
    }

    [Fact]
    public void AnEmptyFindLeavesTheSheetNumberAsItIs()
    {
        var naming = new SheetNamingProvider(new List<string>(), new List<string>()) { SheetNumberPrefix = 1, Find = "", Replace = "B" };

        // The prefix 1 goes in front and the empty Find replaces nothing, so A101 becomes 1A101.
        Assert.Equal("1A101", naming.GetSheetNumber("A101"));
    }
}

/// <summary>
/// Queues each post with its state instead of running it, so the test decides when posted work
/// runs.
/// </summary>
internal sealed class QueuedContext : SynchronizationContext
{
    public readonly List<(SendOrPostCallback, object)> Posts = new();
    public override void Post(SendOrPostCallback callback, object state) => Posts.Add((callback, state));
}
