/*
 * Builds and holds one Microsoft.Extensions.DependencyInjection container for the Family Studio
 * add-in and hands out services from it. Callers reach it through the lazily created Instance.
 * They must call StartAsync or AddCoreServices before GetService, because only AddCoreServices
 * builds the provider. Factory lambdas run on first resolution, not when they are registered, so
 * their order in AddCoreServices does not matter. StopHost flushes the static Serilog logger and
 * clears the stored registrations.
 */
using Alreto.Common.Utilities;
using Alreto.Common.Utilities.CommonServices;
using Alreto.Common.Utilities.CommonServices.License;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.Extensions.Logger;
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.FamilyStudio.Persistence.AbstractDB;
using Alreto.Revit.FamilyStudio.Persistence.DB;
using Alreto.Revit.FamilyStudio.RevitLayer;
using Alreto.Revit.FamilyStudio.RevitLayer.Collectors;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.Services.Filtration.Contractors;
using Alreto.Revit.FamilyStudio.Services.Filtration.DetailElements;
using Alreto.Revit.FamilyStudio.Services.Filtration.Families;
using Alreto.Revit.FamilyStudio.Services.SharedSettingsFile;
using Alreto.Revit.FamilyStudio.Services.StorageManager;
using Alreto.Revit.FamilyStudio.RevitLayer.RevitEvents;
using Alreto.Revit.FamilyStudio.Services.DetailElements;
using Alreto.Revit.FamilyStudio.ViewModels;
using Alreto.Revit.FamilyStudio.ViewModels.CriteriaViewModels;
using Alreto.Revit.FamilyStudio.ViewModels.DetailElements;
using Alreto.Revit.FamilyStudio.Views;
using Alreto.Revit.FamilyStudio.Views.Pages;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Alreto.Revit.FamilyStudio.Infrastructure.Storage;

namespace Alreto.Revit.FamilyStudio
{
    public class Host
    {
        /// <summary>
        /// Created on the first read of Instance and kept for the life of the process.
        /// </summary>
        private static Host _instance;
        /// <summary>
        /// Lock object used only by Instance, so that threads racing on the first read end up with
        /// one Host.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// The collection last passed to AddCoreServices, kept so that StopHost can clear it.
        /// </summary>
        private ServiceCollection _services;
        /// <summary>
        /// Stays null until AddCoreServices runs; GetService depends on it being built.
        /// </summary>
        private ServiceProvider _serviceProvider;

        /// <summary>
        /// Private, so Instance is the only way to get a Host.
        /// </summary>
        private Host()
        {
        }

        public static Host Instance
        {
            get
            {
                // Fast path: once the Host exists, reads skip the lock.
                if (_instance != null)
                    return _instance;

                lock (SyncRoot)
                {
                    // Checked again inside the lock because another thread may have created the
                    // Host between the first check and taking the lock.
                    if (_instance == null)
                        _instance = new Host();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Does its work synchronously and returns an already completed task. Each call builds a
        /// fresh provider, so singletons from an earlier provider are not reused.
        /// </summary>
        public Task StartAsync()
        {
            _services = new ServiceCollection();

            AddCoreServices(_services);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Public so that a caller can add its own registrations to the collection before passing
        /// it in; those are included in the provider built at the end. Calling it again replaces
        /// the previous provider.
        /// </summary>
        public void AddCoreServices(ServiceCollection services)
        {
            _services = services;

            services.AddLogger();
            services.AddSingleton<DetailItemsNotifyingService>();

            services.AddSingleton<DetailElementsPage>();
            services.AddSingleton<FamilyItemsPage>();
            services.AddSingleton<DetailElementViewModel>();
            services.AddSingleton<ProgressViewModel>();
            services.AddSingleton<ValidateJsonStorage>();
            services.AddSingleton<DocumentScanner>();
            services.AddSingleton<DetailElementPlacement>();
            services.AddSingleton<RevitDetailElementCollector>();
            services.AddSingleton<SheetViewportPlacementEvent>();

            // From here, interface registrations bind each abstraction to one implementation that
            // the container constructs by itself.
            services.AddSingleton<IStringFilter, CaseInsensitiveStringFilter>();
            services.AddSingleton<IProgressServiceLocator, GenericProgressServiceLocator>();
            services.AddSingleton<IRevitWorkerService, RevitContextWorker>();
            services.AddSingleton<IDispatcherService, DispatcherService>();
            services.AddSingleton<IRevitDataProvidingService, RevitDocumentDataProvider>();
            services.AddSingleton<ILoadableElementPropertiesCacher, LoadableElementPropertiesCacher>();
            services.AddSingleton<IFamilyFileLoader, VirtualFamilyLoader>();
            services.AddSingleton<IFamilyCollectionService, FamilyCollector>();
            services.AddSingleton<IRepository<Abstract.IFamily, int>, JSONContext>();
            services.AddSingleton<IFamilySymbolManagementService, FamilySymbolManager>();
            services.AddSingleton<IEventAggregator, EventAggregator>();
            services.AddSingleton<IMaterialCollector, RevitMaterialCollector>();
            services.AddSingleton<IPropertyNotifyingService<RevitState>, RevitStateNotifyingService>();
            services.AddSingleton<FamilyStudioView>();
            services.AddSingleton<SplashWindow>();
            services.AddSingleton<IConfigurationManager, ConfigurationManager>();
            services.AddSingleton<IFamilyVMConverter, FamilyViewModelFactory>();
            services.AddSingleton<IWindowService, WindowService>();
            services.AddSingleton<IFamilyManagementService, FamilyManager>();
            services.AddSingleton<ISelectionService<FamilyViewModel>, SelectionService>();

            // The cast makes the factory's return type ILicenseService. The registration is
            // therefore keyed by the interface, which is what SearchViewModel and MainViewModel
            // request.
            services.AddSingleton(_ => (ILicenseService)new QLMFamilyStudioLicenseService(new QLMLicenseService()));

            services.AddSingleton<SharedSettingService>();
            // These are transient, so each consumer gets its own filtration service.
            // FiltrationViewModel and FamilyBatchLoadingViewModel never share one.
            services.AddTransient<IFiltrationService<Models.DetailElements.Contractors.IDetailEntity, FilterViewGuideEnum>, FiltrationServiceView>();
            services.AddTransient<IFiltrationService<FilterableFamilyViewModel, FilterFamilyGuideEnum>, FiltrationServiceFamily>();
            services.AddTransient<JsonFileManager>();

            // Registered by a factory and keyed by the notifying interface;
            // RevitFamilyViewModelNotifyingCenter resolves it by that key.
            services.AddSingleton<IPropertyNotifyingService<ObservableCollection<MaterialViewModel>>>(service => new MaterialViewModelNotifyingCenter(
                service.GetRequiredService<IMaterialCollector>(),
                service.GetRequiredService<IWindowService>()));

            // Singleton that depends on the transient FiltrationViewModel. The one
            // FiltrationViewModel created at its first resolution stays captured for the
            // provider's lifetime.
            services.AddSingleton(service => new SearchViewModel(
                service.GetRequiredService<IEventAggregator>(),
                service.GetRequiredService<IStringFilter>(),
                service.GetRequiredService<ILicenseService>(),
                service.GetRequiredService<FiltrationViewModel>())
            );

            services.AddTransient<LoadedFamilyViewModelNotifyingCenter>();
            
            // Transient, but every instance receives the same singleton SearchViewModel and
            // NonLoadedFamilyMetadataConverter.
            services.AddTransient(service => new FamilyBatchLoadingViewModel(
                service.GetRequiredService<NonLoadedFamilyMetadataConverter>(),
                service.GetRequiredService<IEventAggregator>(),
                service.GetRequiredService<IWindowService>(),
                service.GetRequiredService<IDispatcherService>(),
                service.GetRequiredService<IFiltrationService<FilterableFamilyViewModel, FilterFamilyGuideEnum>>(),
                service.GetRequiredService<IRevitWorkerService>(),
                service.GetRequiredService<IDialogService>(),
                service.GetRequiredService<IStringFilter>(),
                service.GetRequiredService<ILogger>(),
                service.GetRequiredService<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>>(),
                service.GetRequiredService<IProgressServiceLocator>(),
                service.GetRequiredService<SearchViewModel>()));

            services.AddSingleton(service => new NonLoadedFamilyMetadataConverter(service.GetRequiredService<IEventAggregator>()));

            // The type is inferred from the lambda, so this is keyed by the concrete
            // MainViewModel. Any missing dependency makes GetRequiredService throw when
            // MainViewModel is first resolved, not at registration.
            services.AddSingleton(service => new MainViewModel(
                service.GetRequiredService<SharedSettingService>(),
                service.GetRequiredService<IWindowService>(),
                service.GetRequiredService<IDispatcherService>(),
                service.GetRequiredService<IProgressServiceLocator>(),
                service.GetRequiredService<IRevitWorkerService>(),
                service.GetRequiredService<ILogger>(),
                service.GetRequiredService<ILicenseService>(),
                service.GetRequiredService<IEventAggregator>(),
                service.GetRequiredService<IDialogService>(),
                service.GetRequiredService<IRevitDataProvidingService>(),
                service.GetRequiredService<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>>(),
                service.GetRequiredService<ISelectionService<FamilyViewModel>>(),
                service.GetRequiredService<IPropertyNotifyingService<RevitState>>(),
                service.GetRequiredService<IFamilyManagementService>(),
                service.GetRequiredService<IDatabaseManager<(List<Abstract.IFamily>, List<Abstract.IFamily>, List<Abstract.IFamily>), object>>(),
                service.GetRequiredService<IConfigurationManager>(),
                service.GetRequiredService<SearchViewModel>()));

            services.AddTransient(service => new FiltrationViewModel(
                service.GetRequiredService<IEventAggregator>(),
                service.GetRequiredService<IFiltrationService<FilterableFamilyViewModel, FilterFamilyGuideEnum>>(),
                service.GetRequiredService<ISelectionService<FamilyViewModel>>(),
                service.GetRequiredService<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>>()));

            // A factory is needed because the container cannot supply the leading string argument
            // itself.
            services.AddTransient(service => new ActiveDirectoriesViewModel(
                "Folders to Search",
                service.GetRequiredService<IEventAggregator>(),
                service.GetRequiredService<IConfigurationManager>(),
                service.GetRequiredService<IRevitWorkerService>(),
                service.GetRequiredService<IFamilyScanner>(),
                service.GetRequiredService<IDialogService>(),
                service.GetRequiredService<IDispatcherService>(),
                service.GetRequiredService<IWindowService>(),
                service.GetRequiredService<IProgressServiceLocator>(),
                service.GetRequiredService<ILogger>(),
                service.GetRequiredService<IDatabaseManager<(List<Abstract.IFamily>, List<Abstract.IFamily>, List<Abstract.IFamily>), object>>()));

            // Resolving this notifying center pulls in the repository, the database manager, the
            // material notifying center and the dialog service. Its first resolution can therefore
            // construct much of the graph.
            services.AddSingleton<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>>(service => new RevitFamilyViewModelNotifyingCenter(
                service.GetRequiredService<IEventAggregator>(),
                service.GetRequiredService<IRepository<Abstract.IFamily, int>>(),
                service.GetRequiredService<IDatabaseManager<(List<Abstract.IFamily>, List<Abstract.IFamily>, List<Abstract.IFamily>), object>>(),
                service.GetRequiredService<IFamilyCollectionService>(),
                service.GetRequiredService<IFamilySymbolManagementService>(),
                service.GetRequiredService<IPropertyNotifyingService<ObservableCollection<MaterialViewModel>>>(),
                service.GetRequiredService<IFamilyManagementService>(),
                service.GetRequiredService<IFamilyVMConverter>(),
                service.GetRequiredService<IDialogService>(),
                service.GetRequiredService<IWindowService>()));

            services.AddSingleton<IDialogService>(service => new FamilyStudioDialogService(service.GetRequiredService<IWindowService>()));
            services.AddSingleton<IFamilyScanner>(service => new FamilyScanner(service.GetRequiredService<IRepository<Abstract.IFamily, int>>()));
            // The same singleton database manager is shared by MainViewModel,
            // ActiveDirectoriesViewModel and RevitFamilyViewModelNotifyingCenter. It is keyed by
            // this exact tuple type, so a request with any other generic arguments finds nothing.
            services.AddSingleton<IDatabaseManager<(List<Abstract.IFamily>, List<Abstract.IFamily>, List<Abstract.IFamily>), object>>(service =>
                new FamilyDatabaseManager(
                    service.GetRequiredService<IFamilyScanner>(),
                    service.GetRequiredService<IFamilyFileLoader>(),
                    service.GetRequiredService<IConfigurationManager>(),
                    service.GetRequiredService<ILogger>(),
                    service.GetRequiredService<IRepository<Abstract.IFamily, int>>()));

            // The provider takes the registrations as they stand at this point; later changes to
            // the collection are not seen by it.
            _serviceProvider = services.BuildServiceProvider();
        }

        public void StopHost()
        {
            // Flushes buffered Serilog events and resets the static Log.Logger to a silent logger.
            // After this, Log.Error in GetService writes nothing.
            Log.CloseAndFlush();
            // The null-conditional covers a StopHost call made before any collection was stored.
            _services?.Clear();
            
            GC.WaitForFullGCComplete();
        }

        /// <summary>
        /// Returns null in three cases: T is not registered, the provider has not been built, or
        /// resolving T or one of its dependencies throws. Example: before AddCoreServices,
        /// _serviceProvider is null. The extension then throws ArgumentNullException, which is
        /// logged here, and null comes back.
        /// </summary>
        public T GetService<T>() where T : class
        {
            try
            {
                // A GetRequiredService failure inside a registered factory, for example a missing
                // dependency of MainViewModel, surfaces here as an exception and is handled below.
                return _serviceProvider.GetService<T>();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Cant T retrieve service");
                return null;
            }
        }
    }
}
