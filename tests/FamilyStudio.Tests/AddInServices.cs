using System.Collections.ObjectModel;
using System.Reflection;
using Alreto.Common.Utilities.CommonServices;
using Alreto.Common.Utilities.CommonServices.License;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Models;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.FamilyStudio.Persistence.AbstractDB;
using Alreto.Revit.FamilyStudio.Persistence.DB;
using Alreto.Revit.FamilyStudio.RevitLayer;
using Alreto.Revit.FamilyStudio.RevitLayer.Collectors;
using Alreto.Revit.FamilyStudio.RevitLayer.RevitEvents;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.Services.DetailElements;
using Alreto.Revit.FamilyStudio.Services.Filtration.Contractors;
using Alreto.Revit.FamilyStudio.Services.Filtration.Families;
using Alreto.Revit.FamilyStudio.Services.SharedSettingsFile;
using Alreto.Revit.FamilyStudio.ViewModels;
using Alreto.Revit.FamilyStudio.ViewModels.CriteriaViewModels;
using Autodesk.Revit.DB;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Core;
using FamilyManager = Alreto.Revit.FamilyStudio.RevitLayer.FamilyManager;
using FamilyLists = System.ValueTuple<System.Collections.Generic.List<Alreto.Revit.FamilyStudio.Abstract.IFamily>, System.Collections.Generic.List<Alreto.Revit.FamilyStudio.Abstract.IFamily>, System.Collections.Generic.List<Alreto.Revit.FamilyStudio.Abstract.IFamily>>;

namespace FamilyStudio.Tests;

/// <summary>Records the dialogs the view models open and answers them with Yes.</summary>
internal sealed class RecordedDialogs : IDialogService
{
    public List<ObservableObject> Opened { get; } = new();
    public event EventHandler Closed;
    public Task<DialogResults> OpenDialogAsync(ObservableObject viewModel)
    {
        Opened.Add(viewModel);
        return Task.FromResult(DialogResults.Yes);
    }
}

/// <summary>
/// The add-in's services registered as Host.AddCoreServices registers them, less what Mono cannot load: Host names the
/// WPF pages and windows, and so does every IWindowService implementation (its members take a Window), so the window
/// service is null as before the main window exists; FamilyStudioDialogService opens a WPF window, so the dialogs are
/// recorded; AddLogger's Serilog.Exceptions needs a type Mono lacks, so the logger writes nowhere (the file logger is
/// the logging job's). The provider is handed to Host, so code that asks Host.Instance.GetService gets these services.
/// </summary>
internal static class AddInServices
{
    /// <param name="configurationInMemory">ConfigurationManager reads existing files in a method that names a WPF
    /// message box, so tests that read back a saved configuration keep it in memory; its comparisons are the real ones.</param>
    public static ServiceProvider Build(bool configurationInMemory = false)
    {
        var services = new ServiceCollection();
        services.AddSingleton<ILogger>(Logger.None);
        services.AddSingleton<DocumentScanner>();
        services.AddSingleton<DetailElementPlacement>();
        services.AddSingleton<RevitDetailElementCollector>();
        services.AddSingleton<SheetViewportPlacementEvent>();

        services.AddSingleton<IStringFilter, CaseInsensitiveStringFilter>();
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
        services.AddSingleton<IPropertyNotifyingService<RevitState>, RevitStateNotifyingService>();
        if (configurationInMemory) services.AddSingleton<IConfigurationManager, ConfigurationInMemory>();
        else services.AddSingleton<IConfigurationManager, ConfigurationManager>();
        services.AddSingleton<IFamilyVMConverter, FamilyViewModelFactory>();
        services.AddSingleton<IWindowService>(_ => null);
        services.AddSingleton<IFamilyManagementService, FamilyManager>();
        services.AddSingleton<ISelectionService<FamilyViewModel>, SelectionService>();
        services.AddSingleton(_ => (ILicenseService)new QLMFamilyStudioLicenseService(new QLMLicenseService()));
        services.AddSingleton<SharedSettingService>();
        services.AddTransient<IFiltrationService<FilterableFamilyViewModel, FilterFamilyGuideEnum>, FiltrationServiceFamily>();
        services.AddSingleton<IPropertyNotifyingService<ObservableCollection<MaterialViewModel>>>(s =>
            new MaterialViewModelNotifyingCenter(s.GetRequiredService<IMaterialCollector>(), s.GetService<IWindowService>()));
        services.AddSingleton(s => new SearchViewModel(s.GetRequiredService<IEventAggregator>(), s.GetRequiredService<IStringFilter>(),
            s.GetRequiredService<ILicenseService>(), s.GetRequiredService<FiltrationViewModel>()));
        services.AddSingleton(s => new MainViewModel(s.GetRequiredService<SharedSettingService>(), s.GetService<IWindowService>(),
            s.GetRequiredService<IDispatcherService>(), s.GetRequiredService<IProgressServiceLocator>(), s.GetRequiredService<IRevitWorkerService>(),
            s.GetRequiredService<ILogger>(), s.GetRequiredService<ILicenseService>(), s.GetRequiredService<IEventAggregator>(),
            s.GetRequiredService<IDialogService>(), s.GetRequiredService<IRevitDataProvidingService>(),
            s.GetRequiredService<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>>(), s.GetRequiredService<ISelectionService<FamilyViewModel>>(),
            s.GetRequiredService<IPropertyNotifyingService<RevitState>>(), s.GetRequiredService<IFamilyManagementService>(),
            s.GetRequiredService<IDatabaseManager<FamilyLists, object>>(), s.GetRequiredService<IConfigurationManager>(),
            s.GetRequiredService<SearchViewModel>()));
        services.AddTransient(s => new FiltrationViewModel(s.GetRequiredService<IEventAggregator>(),
            s.GetRequiredService<IFiltrationService<FilterableFamilyViewModel, FilterFamilyGuideEnum>>(),
            s.GetRequiredService<ISelectionService<FamilyViewModel>>(), s.GetRequiredService<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>>()));
        services.AddTransient(s => new ActiveDirectoriesViewModel("Folders to Search", s.GetRequiredService<IEventAggregator>(),
            s.GetRequiredService<IConfigurationManager>(), s.GetRequiredService<IRevitWorkerService>(), s.GetRequiredService<IFamilyScanner>(),
            s.GetRequiredService<IDialogService>(), s.GetRequiredService<IDispatcherService>(), s.GetService<IWindowService>(),
            s.GetRequiredService<IProgressServiceLocator>(), s.GetRequiredService<ILogger>(), s.GetRequiredService<IDatabaseManager<FamilyLists, object>>()));
        services.AddSingleton<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>>(s => new RevitFamilyViewModelNotifyingCenter(
            s.GetRequiredService<IEventAggregator>(), s.GetRequiredService<IRepository<IFamily, int>>(), s.GetRequiredService<IDatabaseManager<FamilyLists, object>>(),
            s.GetRequiredService<IFamilyCollectionService>(), s.GetRequiredService<IFamilySymbolManagementService>(),
            s.GetRequiredService<IPropertyNotifyingService<ObservableCollection<MaterialViewModel>>>(), s.GetRequiredService<IFamilyManagementService>(),
            s.GetRequiredService<IFamilyVMConverter>(), s.GetRequiredService<IDialogService>(), s.GetService<IWindowService>()));
        services.AddSingleton<RecordedDialogs>();
        services.AddSingleton<IDialogService>(s => s.GetRequiredService<RecordedDialogs>());
        services.AddSingleton<IFamilyScanner>(s => new FamilyScanner(s.GetRequiredService<IRepository<IFamily, int>>()));
        services.AddSingleton<IDatabaseManager<FamilyLists, object>>(s => new FamilyDatabaseManager(s.GetRequiredService<IFamilyScanner>(),
            s.GetRequiredService<IFamilyFileLoader>(), s.GetRequiredService<IConfigurationManager>(), s.GetRequiredService<ILogger>(),
            s.GetRequiredService<IRepository<IFamily, int>>()));
        var provider = services.BuildServiceProvider();
        typeof(Host).GetField("_serviceProvider", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(Host.Instance, provider);
        return provider;
    }

    /// <summary>
    /// A new folder for family files, named relative to the run's temporary root: the library
    /// names its JSON file after the folder with Windows separators replaced, so an absolute Linux
    /// path would put a '/' into the file name.
    /// </summary>
    public static string NewLibraryFolder()
    {
        Environment.CurrentDirectory = RevitSession.Root;
        var folder = "library-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// A folder of family files brought into the JSON library as the library update does for new
    /// files (scan, read each file, insert under its folder). The configuration is left out: its
    /// reader names a message box (WPF), which Mono cannot load.
    /// </summary>
    public static DirectoryPath AddLibraryFolder(IServiceProvider services, string folder)
    {
        var path = new DirectoryPath(ItemModeTypeEnum.Family)
            { Directory = folder, Location = services.GetRequiredService<IConfigurationManager>().SettingFileDirectoryPath };
        var scanner = services.GetRequiredService<IFamilyScanner>();
        Assert.True(scanner.Scan(new[] { folder }).OperationSucceeded);
        var families = services.GetRequiredService<IFamilyFileLoader>().GetFamilies(scanner.ScannedFamilies.Where(f => f.ToBeIncluded));
        services.GetRequiredService<IRepository<IFamily, int>>().Insert(families.Return, path);
        return path;
    }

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
        public Configuration ReadFromCentralConfiguration(bool isReadAll = false) => Saved;
        public void SaveToCentralConfiguration(Configuration config) => Saved = config;
        public (List<SharedDatabaseItemModel> Deleted, List<SharedDatabaseItemModel> Added) CompareSharedPaths(Configuration oldConfig, Configuration newConfig) =>
            _files.CompareSharedPaths(oldConfig, newConfig);
        public (List<DirectoryPath> Deleted, List<DirectoryPath> Added, List<DirectoryPath> Edited) CompareDirectoryPaths(Configuration oldConfig, Configuration newConfig) =>
            _files.CompareDirectoryPaths(oldConfig, newConfig);
    }
}
