/*
 * Hosts the main tool window, whose frame switches between two pages that are created on first use
 * through Host.Instance.GetService and then cached. The constructor restores the saved window
 * placement, loads application settings and wires the lifetime events. Closing tears things down
 * in a fixed order: the detail page's view model, the placement file, the Revit data (inside the
 * Revit context), and finally the host. A resume from sleep forces a layout refresh, and Ctrl+F
 * and Ctrl+Q act as shortcuts for search and close.
 */
using Serilog;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using RestoreWindowPlace;
using Alreto.Common.RevitExtender;
using Alreto.Common.RevitAPI;
using Alreto.Revit.FamilyStudio.Services.Settings;
using Alreto.Revit.FamilyStudio.Views.Controls;
using Alreto.Revit.FamilyStudio.Views.Pages;

namespace Alreto.Revit.FamilyStudio.Views
{
    /// <summary>
    /// Interaction logic for FamilyStudioView.xaml
    /// </summary>
    public partial class FamilyStudioView : Window
    {
        private readonly Serilog.ILogger _logger;
        private readonly WindowPlace _windowPlace;

        /// <summary>
        /// The page is resolved on its first access and kept. If GetService returns null, the field
        /// stays null and the lookup runs again on the next access.
        /// </summary>
        private DetailElementsPage DetailElementsPage => _detailElementsPage ?? (_detailElementsPage = Host.Instance.GetService<DetailElementsPage>());
        private DetailElementsPage _detailElementsPage;

        private FamilyItemsPage FamilyItemsPage => _familyItemsPage ?? (_familyItemsPage = Host.Instance.GetService<FamilyItemsPage>());
        private FamilyItemsPage _familyItemsPage;

        public FamilyStudioView(Serilog.ILogger logger)
        {
            _logger = logger;

            try
            {
                InitializeComponent();

                // The placement file sits in a per-Revit-version app data folder, so each Revit
                // version keeps its own window position and size.
                _windowPlace = new WindowPlace(System.IO.Path.Combine(PluginsInfo.PluginsInfo.GetAlretoFamilyAppDataFolderPath(RevitCentral.Data.RevitVersion), "placement.config"));
                _windowPlace.Register(this, "MainWindow");

                ApplicationSettings.Current.Load();

                Closing += FamilyStudioView_Closing;
                _logger.Information("Success created main window");

                Loaded += FamilyStudioView_Loaded;
                Unloaded += FamilyStudioView_Unloaded;

                // ProcessRenderMode applies to the whole process, so every WPF window in it
                // renders in software from here on, not only this one.
                System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            }
            catch (Exception e)
            {
                // Any failure above shows the exception's stack trace instead of the message. The
                // returned value is not awaited, so the constructor carries on while the box is
                // up.
                MessageBoxDisplay.ShowAsync(e.StackTrace, "Default", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.None,
                    System.Windows.MessageBoxResult.None, System.Windows.MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel);
            }
        }

        private void FamilyStudioView_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // SystemEvents is static and holds a reference to this handler, so the handler is
            // removed on unload to match the subscription made on load.
            Microsoft.Win32.SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
        }

        private void FamilyStudioView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        }

        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            if (e.Mode == Microsoft.Win32.PowerModes.Resume)
            {
                // The window refreshed is the one the host hands out. Dispatcher.Invoke runs
                // UpdateLayout on that window's UI thread, whatever thread raised the event.
                var view = Host.Instance.GetService<FamilyStudioView>();
                if (view != null)
                {                    
                    view.Dispatcher.Invoke(() => 
                    {
                        view.UpdateLayout();
                    });
                }                   
            }
        }

        /// <summary>
        /// Because the handler is async void, it returns to WPF at the first await and the close is
        /// not cancelled. The window therefore closes before the Revit data is disposed and the
        /// host is stopped. Any exception in the sequence is swallowed.
        /// </summary>
        private async void FamilyStudioView_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // This reads the backing field, not the property, so a page that was never opened
                // is not created just to be disposed.
                _detailElementsPage?.ViewModel?.Dispose();

                _windowPlace.Save();
                // RevitCentral.Data is disposed through DoInRevitContextAsync so that the disposal
                // runs inside the Revit API context. The host is stopped only after that call
                // completes.
                await RevitContextUtilities.DoInRevitContextAsync<GenericDoableOperationResult<bool>>(() =>
                {
                    RevitCentral.Data.Dispose();
                    return new GenericDoableOperationResult<bool>() { OperationSucceeded = true };
                });
                Host.Instance.StopHost();
                GC.Collect();
                _logger.Information("Success closed main window");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so callers on any thread return only after the frame
        /// has navigated.
        /// </summary>
        public void OnNavigateToFamilyContent()
        {
            this.Dispatcher.Invoke(() =>
            {
                _logger.Information("Navigating to FamilyItemsPage");
                NavFrame.Navigate(FamilyItemsPage);
            });
        }

        /// <summary>
        /// The page is created inside Invoke on the UI thread. The final property read returns that
        /// cached instance as an already-completed task.
        /// </summary>
        public Task<DetailElementsPage> OnNavigateToDetailElementPage()
        {
            this.Dispatcher.Invoke(() =>
            {
                _logger.Information("Navigating to DetailElementsPage");
                NavFrame.Navigate(DetailElementsPage);
            });

            return Task.FromResult(DetailElementsPage);
        }

        private void MenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.searchBar.FocusAndSelectAll();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // HasFlag also matches when other modifiers are held, so Ctrl+Shift+F and Ctrl+Alt+Q
            // trigger too.
            switch (e.Key)
            {
                case Key.F:
                    if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                    {
                        this.searchBar.FocusAndSelectAll();
                    }
                    break;

                case Key.Q:
                    if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                    {
                        Close();
                    }
                    break;
            }
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }
    }
}
