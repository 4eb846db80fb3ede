using System.Collections.ObjectModel;
using System.Windows.Interop;
using Alreto.Common.RevitAPI;
using Alreto.Common.Utilities.CommonServices.License;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Persistence.AbstractDB;
using Alreto.Revit.FamilyStudio.Persistence.DB;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;
using Alreto.Revit.FamilyStudio.Services.DetailElements;
using Alreto.Revit.FamilyStudio.ViewModels;
using Alreto.Revit.FamilyStudio.Views;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Serilog;

namespace Alreto.Revit.FamilyStudio
{
    /// <summary>
    /// The ribbon button: starts the add-in's services against the open document, checks the
    /// licence and opens the main window next to Revit's.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class FamilyStudioCommand : IExternalCommand
    {
        /// <summary>
        /// The open main window, held as object so that this class loads without WPF.
        /// </summary>
        private static object _mainWindow;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (_mainWindow is not null)
            {
                BringMainWindowForward();
                return Result.Succeeded;
            }

            var uiApplication = commandData.Application;
            if (uiApplication.ActiveUIDocument?.Document is null)
            {
                message = $"Open a project to use {PluginsInfo.PluginsInfo.AlretoFamilyStudioName}.";
                return Result.Failed;
            }

            // The logger and several services read RevitCentral.Data while they are built, so it
            // comes before the host.
            var handler = new RevitRequestHandler(PluginsInfo.PluginsInfo.AlretoFamilyStudioName);
            var externalEvent = ExternalEvent.Create(handler);
            RevitCentral.CreateCentralConfiguration(uiApplication, externalEvent, handler);
            Host.Instance.StartAsync();

            var logger = Host.Instance.GetService<ILogger>();
            var licenseService = Host.Instance.GetService<ILicenseService>();
            var revitVersion = uiApplication.Application.VersionNumber;

            if (!licenseService.VersionSupported(int.Parse(revitVersion)))
            {
                message = $"{PluginsInfo.PluginsInfo.AlretoFamilyStudioName} does not support Revit {revitVersion}.";
                return Stop(logger, message);
            }

            var version = typeof(FamilyStudioCommand).Assembly.GetName().Version;
            if (!licenseService.IsLicensed("FamilyStudio", PluginsInfo.PluginsInfo.AlretoFamilyStudioName, "Revit", revitVersion,
                    version.Major, version.Minor) || licenseService.IsDeactivated())
            {
                logger.Warning("No valid licence; offering the licence window");
                if (!licenseService.ShowLicenseInquiryWindow())
                {
                    message = $"{PluginsInfo.PluginsInfo.AlretoFamilyStudioName} is not licensed.";
                    return Stop(logger, message);
                }
            }

            ShowMainWindow(licenseService);
            logger.Information("Family Studio started");
            return Result.Succeeded;
        }

        private static Result Stop(ILogger logger, string message)
        {
            logger.Error(message);
            RevitCentral.Data.Dispose();
            Host.Instance.StopHost();
            return Result.Failed;
        }

        /// <summary>
        /// Runs on Revit's thread, which is the WPF UI thread: the event aggregator and the window
        /// capture it. The window is modeless, so the external events it raises can run while it
        /// is open.
        /// </summary>
        private static void ShowMainWindow(ILicenseService licenseService)
        {
            var splash = Host.Instance.GetService<SplashWindow>();
            var firstUseMarker = Path.Combine(PluginsInfo.PluginsInfo.GetAlretoFamilyAppDataFolderPath(), PluginsInfo.PluginsInfo.AlretoFamilyStudioFirstTimeUse);
            splash.FirstTime = !File.Exists(firstUseMarker);
            if (splash.FirstTime)
            {
                File.WriteAllText(firstUseMarker, DateTime.Now.ToString("o"));
            }
            splash.LicenseType = licenseService.GetLicenseType();
            splash.LicensedTo = licenseService.GetLicensedTo();
            splash.ExpirationDate = licenseService.GetExpiryDate();
            splash.MaintenanceDate = licenseService.GetMaintenanceExpiryDate();
            new WindowInteropHelper(splash).Owner = RevitCentral.Data.RevitWindowPointer;
            splash.Show();

            Host.Instance.GetService<IEventAggregator>();
            // Its constructor sets the catalogue paths that the shared-library checks compare against.
            Host.Instance.GetService<DocumentScanner>();
            var view = Host.Instance.GetService<FamilyStudioView>();
            Host.Instance.GetService<IWindowService>().Assign(view);
            Host.Instance.GetService<IDispatcherService>().Assign(view.Dispatcher);

            // The family list is filled before the main view model, whose search copies it when
            // it is built.
            (Host.Instance.GetService<IRepository<IFamily, int>>() as JSONContext)?.InitializeCollection();
            Host.Instance.GetService<IPropertyNotifyingService<RevitState>>().InitializeNotifiableObject();
            // The material list waits on work queued on the external event, which Revit runs only
            // after this command returns, so it is filled off Revit's thread.
            var materialCenter = Host.Instance.GetService<IPropertyNotifyingService<ObservableCollection<MaterialViewModel>>>();
            Task.Run(materialCenter.InitializeNotifiableObject);
            Host.Instance.GetService<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>>().InitializeNotifiableObject();

            var mainViewModel = Host.Instance.GetService<MainViewModel>();
            view.DataContext = mainViewModel;

            mainViewModel.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(MainViewModel.IsDetailedView))
                    Navigate(view, mainViewModel.IsDetailedView);
            };
            Navigate(view, mainViewModel.IsDetailedView);

            new WindowInteropHelper(view).Owner = RevitCentral.Data.RevitWindowPointer;
            view.Closed += (_, _) => _mainWindow = null;
            _mainWindow = view;
            view.Show();
        }

        private static void Navigate(FamilyStudioView view, bool detailedView)
        {
            if (detailedView)
                view.OnNavigateToDetailElementPage();
            else
                view.OnNavigateToFamilyContent();
        }

        private static void BringMainWindowForward()
        {
            var view = (FamilyStudioView)_mainWindow;
            if (view.WindowState == System.Windows.WindowState.Minimized)
                view.WindowState = System.Windows.WindowState.Normal;
            view.Activate();
        }
    }
}
