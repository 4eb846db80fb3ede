using System.Collections.ObjectModel;
using System.Reflection;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Models;
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.FamilyStudio.Persistence.AbstractDB;
using Alreto.Revit.FamilyStudio.Persistence.DB;
using Alreto.Revit.FamilyStudio.RevitLayer;
using Alreto.Revit.FamilyStudio.RevitLayer.Collectors;
using Alreto.Revit.FamilyStudio.RevitLayer.RevitEvents;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.Services.DetailElements;
using Alreto.Revit.FamilyStudio.ViewModels;
using Autodesk.Revit.DB;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace FamilyStudio.Tests;

/// <summary>
/// The add-in's services registered as Host.AddCoreServices registers them, less the WPF views and pages (Mono has
/// no PresentationFramework, so AddCoreServices itself cannot run here). WindowService cannot load (its field is a WPF
/// Window), so no window service is given, as before the window is assigned. ConfigurationManager reads its files in a
/// method that names a WPF message box, so the configuration is kept in memory; its comparisons are the real ones.
/// The provider is handed to Host, so code that asks Host.Instance.GetService gets these services.
/// </summary>
internal static class AddIn
{
    public static void Start()
    {
        var services = new ServiceCollection();
        services.AddSingleton<ILogger>(Serilog.Core.Logger.None);
        services.AddSingleton<DocumentScanner>();
        services.AddSingleton<DetailElementPlacement>();
        services.AddSingleton<RevitDetailElementCollector>();
        services.AddSingleton<SheetViewportPlacementEvent>();
        services.AddSingleton<IProgressServiceLocator, GenericProgressServiceLocator>();
        services.AddSingleton<IRevitWorkerService, RevitContextWorker>();
        services.AddSingleton<IDispatcherService, DispatcherService>();
        services.AddSingleton<IRevitDataProvidingService, RevitDocumentDataProvider>();
        services.AddSingleton<ILoadableElementPropertiesCacher, LoadableElementPropertiesCacher>();
        services.AddSingleton<IFamilyFileLoader, VirtualFamilyLoader>();
        services.AddSingleton<IFamilyCollectionService, FamilyCollector>();
        services.AddSingleton<IRepository<IFamily, int>, JSONContext>();
        services.AddSingleton<IFamilySymbolManagementService, FamilySymbolManager>();
        services.AddSingleton<IEventAggregator, EventAggregator>();
        services.AddSingleton<IMaterialCollector, RevitMaterialCollector>();
        services.AddSingleton<IConfigurationManager, ConfigurationInMemory>();
        services.AddSingleton<IFamilyVMConverter, FamilyViewModelFactory>();
        services.AddSingleton<IWindowService>(_ => null!);
        services.AddSingleton<IFamilyManagementService, Alreto.Revit.FamilyStudio.RevitLayer.FamilyManager>();
        services.AddSingleton<IPropertyNotifyingService<ObservableCollection<MaterialViewModel>>>(s => new MaterialViewModelNotifyingCenter(
            s.GetRequiredService<IMaterialCollector>(), s.GetService<IWindowService>()));
        services.AddSingleton<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>>(s => new RevitFamilyViewModelNotifyingCenter(
            s.GetRequiredService<IEventAggregator>(), s.GetRequiredService<IRepository<IFamily, int>>(), s.GetRequiredService<IDatabaseManager<(List<IFamily>, List<IFamily>, List<IFamily>), object>>(),
            s.GetRequiredService<IFamilyCollectionService>(), s.GetRequiredService<IFamilySymbolManagementService>(),
            s.GetRequiredService<IPropertyNotifyingService<ObservableCollection<MaterialViewModel>>>(), s.GetRequiredService<IFamilyManagementService>(),
            s.GetRequiredService<IFamilyVMConverter>(), s.GetRequiredService<IDialogService>(), s.GetService<IWindowService>()));
        services.AddSingleton<IDialogService>(s => new FamilyStudioDialogService(s.GetService<IWindowService>()));
        services.AddSingleton<IFamilyScanner>(s => new FamilyScanner(s.GetRequiredService<IRepository<IFamily, int>>()));
        services.AddSingleton<IDatabaseManager<(List<IFamily>, List<IFamily>, List<IFamily>), object>>(s => new FamilyDatabaseManager(
            s.GetRequiredService<IFamilyScanner>(), s.GetRequiredService<IFamilyFileLoader>(), s.GetRequiredService<IConfigurationManager>(),
            s.GetRequiredService<ILogger>(), s.GetRequiredService<IRepository<IFamily, int>>()));
        typeof(Host).GetField("_serviceProvider", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(Host.Instance, services.BuildServiceProvider());
    }

    public static T Get<T>() where T : class => Host.Instance.GetService<T>();

    /// <summary>A library family file saved by <paramref name="app"/>: one type a name, each with a Width.</summary>
    public static string SaveFamilyFile(Autodesk.Revit.ApplicationServices.Application app, string folder, string name, params string[] types)
    {
        var document = app.CreateFamilyDocument(name, BuiltInCategory.OST_Furniture);
        var width = document.FamilyManager.AddParameter("Width", StorageType.Double);
        for (var i = 0; i < types.Length; i++)
        {
            document.FamilyManager.NewType(types[i]);
            document.FamilyManager.Set(width, i + 1.5);
        }
        var path = Path.Combine(folder, name + ".rfa");
        document.SaveAs(path);
        document.Close(false);
        return path;
    }

    /// <summary>The library family of a file, as the library scan reads it.</summary>
    public static IFamily ReadFamilyFile(string path) =>
        new VirtualFamilyLoader().GetFamilies(new[] { new ScannedFamily { FamilyPath = path, RootPath = Path.GetDirectoryName(path), Version = "2024" } }).Return.Single();

    private sealed class ConfigurationInMemory : IConfigurationManager
    {
        private readonly ConfigurationManager _files = new(new RevitDocumentDataProvider());
        public Configuration Saved { get; private set; } = new();
        public string SettingFileDirectoryPath { get => _files.SettingFileDirectoryPath; set { } }
        public string FilePathForDirectories { get => _files.FilePathForDirectories; set { } }
        public string FilePathDatabase { get => _files.FilePathDatabase; set { } }
        public Configuration ReadFromCentralConfiguration(bool sharedPathsHandled = false) => Saved;
        public void SaveToCentralConfiguration(Configuration config) => Saved = config;
        public (List<SharedDatabaseItemModel> Deleted, List<SharedDatabaseItemModel> Added) CompareSharedPaths(Configuration oldConfig, Configuration newConfig) =>
            _files.CompareSharedPaths(oldConfig, newConfig);
        public (List<DirectoryPath> Deleted, List<DirectoryPath> Added, List<DirectoryPath> Edited) CompareDirectoryPaths(Configuration oldConfig, Configuration newConfig) =>
            _files.CompareDirectoryPaths(oldConfig, newConfig);
    }
}

public class RevitLayerTests
{
    private static IFamily Loaded(Family family) => new FamilyObject(family, RevitEntityType.Loaded);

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
        locked.SetEditable(false);
        AddIn.Start();

        var families = AddIn.Get<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>>();
        families.InitializeNotifiableObject();

        Assert.Equal(new[] { "Chair", "Desk" }, families.NotifiableObject.Select(f => f.Name));
        var deskTypes = families.NotifiableObject[1].Property.FamilyTypes;
        Assert.Equal(new[] { "120x60", "140x70" }, deskTypes.Select(t => t.Name));
        Assert.Equal(1.4, Assert.Single(deskTypes[1].Parameters, p => p.RevitParameter.Name == "Width").RevitParameter.Value.DoubleValue);
        Assert.True(families.NotifiableObject[1].Property.LoadedContent);
    }

    [Fact]
    public async Task PlacingATypeAsksRevitToPlaceItLoadingALibraryTypeFirst()
    {
        var session = new RevitSession();
        var desk = session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture).AddSymbol("120x60");
        var chair = AddIn.ReadFamilyFile(AddIn.SaveFamilyFile(session.Application, RevitSession.NewFolder("lib"), "Chair", "Small", "Large"));
        AddIn.Start();
        var types = AddIn.Get<IFamilySymbolManagementService>();

        Assert.True((await types.PlaceFamilyTypeAsync(Loaded(desk.Family).FamilyTypes[0])).OperationSucceeded);
        Assert.True((await types.PlaceFamilyTypeAsync(chair.FamilyTypes[1])).OperationSucceeded);

        var requests = session.UiDoc.PostedPlacementRequests.Cast<FamilySymbol>();
        Assert.Equal(new[] { "Desk 120x60", "Chair Large" }, requests.Select(t => t.FamilyName + " " + t.Name));
        Assert.Equal(2.5, requests.Last().LookupParameter("Width").AsDouble());
    }

    [Fact]
    public async Task ATypeIsRenamedDuplicatedAndDeletedWithItsInstances()
    {
        var session = new RevitSession();
        var symbol = session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture).AddSymbol("120x60");
        var instance = session.Document.AddFamilyInstance(symbol);
        AddIn.Start();
        var types = AddIn.Get<IFamilySymbolManagementService>();
        var type = Loaded(symbol.Family).FamilyTypes[0];

        Assert.True((await types.Rename(type, "140x70")).OperationSucceeded);
        var copy = await types.Duplicate(type, "140x70-01");
        Assert.Equal(new[] { instance.Id }, (await types.GetInstances(type)).Return.Select(e => e.Id));
        var deleted = await types.DeleteFamilySymbols(new List<IFamilySymbol> { type });

        Assert.True(copy.OperationSucceeded);
        Assert.Equal(new[] { "140x70-01" }, symbol.Family.GetFamilySymbolIds().Select(id => session.Document.GetElement(id).Name));
        Assert.Equal("140x70-01", copy.Return.Name);
        Assert.True(deleted.Return.AllDeleted);
        Assert.False(instance.IsValidObject);
        Assert.False((await types.Duplicate(copy.Return, "140x70-01")).OperationSucceeded);
    }

    [Fact]
    public void WorkOnLibraryTypesEndsWithoutTouchingRevit()
    {
        var session = new RevitSession();
        var chair = AddIn.ReadFamilyFile(AddIn.SaveFamilyFile(session.Application, RevitSession.NewFolder("lib"), "Chair", "Small"));
        AddIn.Start();
        var types = AddIn.Get<IFamilySymbolManagementService>();
        var small = chair.FamilyTypes[0];

        var duplicate = types.Duplicate(small, "Small-01");
        var selection = types.SelectInstancesOfType(small, true);
        var instances = types.GetInstances(small);

        Assert.True(Task.WaitAll(new Task[] { duplicate, selection, instances }, 5000));
        Assert.Same(small, duplicate.Result.Return);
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
        session.Document.AddFamilyInstance(session.Document.AddFamily("Arrow", BuiltInCategory.OST_DetailComponents).AddSymbol("Small"), here);
        session.UiApp.ActivateDocument(session.Document, here);
        AddIn.Start();
        var types = AddIn.Get<IFamilySymbolManagementService>();
        var marker = Loaded(family);

        Assert.Equal(new[] { smallHere, smallThere }, (await types.SelectInstancesOfType(marker.FamilyTypes[0], false)).Return);
        Assert.Equal(new[] { smallHere, smallThere }, session.UiDoc.Selection.GetElementIds());
        Assert.Equal(new[] { smallHere }, (await types.SelectInstancesOfType(marker.FamilyTypes[0], true)).Return);

        // The type's "family instances in the active view" command, with the main window's progress service
        // that MainViewModel registers; the selection is made before the command returns.
        AddIn.Get<IProgressServiceLocator>().CreateProgressSerivce(typeof(MainViewModel), () => { }, () => { }, () => { }, _ => { });
        var typeViewModel = AddIn.Get<IFamilyVMConverter>().ToFamilyTypeViewModel(marker.FamilyTypes[0]);
        typeViewModel.SelectFamilyInstancesInActiveViewCommand.Execute(null);
        Assert.Equal(new[] { smallHere, largeHere }, session.UiDoc.Selection.GetElementIds());
    }

    [Fact]
    public void AParameterValueIsWrittenToTheTypeAndKeptOnlyWhenRevitTakesIt()
    {
        var session = new RevitSession();
        var symbol = session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture).AddSymbol("120x60");
        symbol.AddParameter("Finish", StorageType.String, "Oak");
        symbol.AddParameter("Code", StorageType.String, "D-1", isReadOnly: true);
        AddIn.Start();
        var parameters = AddIn.Get<IFamilyVMConverter>().ToFamilyTypeViewModel(Loaded(symbol.Family).FamilyTypes[0]).Parameters;

        parameters.Single(p => p.RevitParameter.Name == "Finish").ValueAsString = "Walnut";
        parameters.Single(p => p.RevitParameter.Name == "Code").ValueAsString = "D-2";

        Assert.Equal("Walnut", symbol.LookupParameter("Finish").AsString());
        Assert.Equal("Walnut", parameters.Single(p => p.RevitParameter.Name == "Finish").RevitParameter.Value.StringValue);
        Assert.Equal("D-1", symbol.LookupParameter("Code").AsString());
        Assert.Equal("D-1", parameters.Single(p => p.RevitParameter.Name == "Code").RevitParameter.Value.StringValue);
    }

    [Fact]
    public void TheProjectsMaterialsAreListedForMaterialParameters()
    {
        var session = new RevitSession();
        session.Document.AddMaterial("Concrete");
        var oak = session.Document.AddMaterial("Oak");
        var symbol = session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture).AddSymbol("120x60");
        symbol.AddParameter("Top", StorageType.ElementId, ElementId.InvalidElementId, SpecTypeId.Reference.Material);
        AddIn.Start();
        var materials = AddIn.Get<IPropertyNotifyingService<ObservableCollection<MaterialViewModel>>>();

        materials.InitializeNotifiableObject();
        var top = Assert.Single(AddIn.Get<IFamilyVMConverter>().ToFamilyTypeViewModel(Loaded(symbol.Family).FamilyTypes[0]).Parameters);
        top.ValueAsMaterial = materials.NotifiableObject.Single(m => m.Name == "Oak");

        Assert.Equal(new[] { "Concrete", "Oak" }, materials.NotifiableObject.Select(m => m.Name));
        Assert.Equal(oak.Id, symbol.LookupParameter("Top").AsElementId());
        Assert.Equal(oak.Id.IntegerValue, top.RevitParameter.Value.ElementID);
    }

    [Fact]
    public async Task ALibraryFamilyIsLoadedIntoTheProjectWithItsTypes()
    {
        var session = new RevitSession();
        var chair = AddIn.ReadFamilyFile(AddIn.SaveFamilyFile(session.Application, RevitSession.NewFolder("lib"), "Chair", "Small", "Large"));
        AddIn.Start();
        var options = new FamilyStudioLoadingOptions(AddIn.Get<IDialogService>(), null, new FamilyLoadingViewModel("Family Already Exists") { FamilyName = chair.Name });

        var loaded = await AddIn.Get<IFamilyManagementService>().LoadFamily(chair, options);

        Assert.True(loaded.OperationSucceeded);
        Assert.Equal(RevitEntityType.Loaded, loaded.Return.Type);
        Assert.Equal(new[] { "Small", "Large" }, loaded.Return.FamilyTypes.Select(t => t.Name));
        var family = (Family)AddIn.Get<IFamilyManagementService>().RetrieveRevitFamily(chair);
        Assert.Equal(loaded.Return.Id, family.Id.IntegerValue);
    }

    [Fact]
    public async Task TheThumbnailIsReadFromTheFamilyFileOfALoadedOrALibraryFamily()
    {
        var session = new RevitSession();
        var desk = session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture);
        desk.AddSymbol("120x60");
        var chair = AddIn.ReadFamilyFile(AddIn.SaveFamilyFile(session.Application, RevitSession.NewFolder("lib"), "Chair", "Small"));
        AddIn.Start();
        var families = AddIn.Get<IFamilyManagementService>();

        var loaded = await families.GetThumbnail(Loaded(desk));
        var library = await families.GetThumbnail(chair);

        Assert.Equal(new System.Drawing.Size(128, 128), loaded.Return.Size);
        Assert.Equal(new System.Drawing.Size(128, 128), library.Return.Size);
        Assert.Single(session.Application.Documents.Cast<Document>());
    }
}
