using System.Collections.ObjectModel;
using Alreto.Common.Utilities.CommonServices;
using Alreto.Common.Utilities.CommonServices.License;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.FamilyStudio.Persistence.AbstractDB;
using Alreto.Revit.FamilyStudio.Persistence.DB;
using Alreto.Revit.FamilyStudio.RevitLayer;
using Alreto.Revit.FamilyStudio.RevitLayer.Collectors;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.Services.Filtration.Contractors;
using Alreto.Revit.FamilyStudio.Services.Filtration.Families;
using Alreto.Revit.FamilyStudio.Services.SharedSettingsFile;
using Alreto.Revit.FamilyStudio.ViewModels;
using Alreto.Revit.FamilyStudio.ViewModels.CriteriaViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Core;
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
/// The view-model half of Host.AddCoreServices, registered as Host registers it. Host itself names
/// the WPF pages and windows, which Mono cannot load; so does every IWindowService implementation
/// (its members take a Window), so the window service is null as before the main window exists,
/// the dialog service records, and the logger writes nowhere (the file logger is the logging job's).
/// </summary>
internal static class AddInServices
{
    public static ServiceProvider Build()
    {
        var services = new ServiceCollection();
        services.AddSingleton<ILogger>(Logger.None);
        services.AddSingleton<IWindowService>(_ => null);
        services.AddSingleton<RecordedDialogs>();
        services.AddSingleton<IDialogService>(s => s.GetRequiredService<RecordedDialogs>());

        services.AddSingleton<IStringFilter, CaseInsensitiveStringFilter>();
        services.AddSingleton<IProgressServiceLocator, GenericProgressServiceLocator>();
        services.AddSingleton<IRevitWorkerService>(_ => new RevitContextWorker(null));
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
        services.AddSingleton<IConfigurationManager, ConfigurationManager>();
        services.AddSingleton<IFamilyVMConverter, FamilyViewModelFactory>();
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
        services.AddSingleton<IFamilyScanner>(s => new FamilyScanner(s.GetRequiredService<IRepository<IFamily, int>>()));
        services.AddSingleton<IDatabaseManager<FamilyLists, object>>(s => new FamilyDatabaseManager(s.GetRequiredService<IFamilyScanner>(),
            s.GetRequiredService<IFamilyFileLoader>(), s.GetRequiredService<IConfigurationManager>(), s.GetRequiredService<ILogger>(),
            s.GetRequiredService<IRepository<IFamily, int>>()));
        return services.BuildServiceProvider();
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
}
