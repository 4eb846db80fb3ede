/*
 * Backs the "No Families to Batch Load" dialog, which offers three exits: cancel, browse search
 * directories, or browse shared libraries. Each browse command first closes this dialog with Yes
 * and then opens the next dialog through the dialog service. The two dialogs are therefore never
 * open together. The database manager, configuration manager and shared-settings service are held
 * only to hand to the shared-library view model. Errors in either browse path are logged and not
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.FamilyStudio.Persistence.DB;
using Alreto.Revit.FamilyStudio.Services.SharedSettingsFile;
using Serilog;

namespace Alreto.Revit.FamilyStudio.ViewModels;

public class NoLoadedFamiliesForBatchLoadingVM : DialogViewModelBase
{
    private IDialogService _dialogService;
    private readonly ILogger _logger;
    private readonly SharedSettingService _sharedSettingService;
    private readonly IConfigurationManager _configurationManager;
    /// <summary>
    /// Typed over a tuple of three family lists and passed on unchanged to DatabaseSharedViewModel.
    /// </summary>
    private IDatabaseManager<
            (List<IFamily> AllFamiliesToLoad,
            List<IFamily> allAvailableFamilies,
            List<IFamily> loadedFamilies),
            object>
        _databaseManager;

    public ICommand CloseCommand { get; set; }
    public ICommand ShowSharedLibraryCommand { get; set; }
    public ICommand ShowSearchDirectoryLibraryCommand { get; set; }

    public NoLoadedFamiliesForBatchLoadingVM(IDialogService dialogService,
            SharedSettingService sharedSettingService,
            ILogger logger,
            IDatabaseManager<(List<IFamily> AllFamiliesToLoad, 
                List<IFamily> allAvailableFamilies, 
                List<IFamily> loadedFamilies), object> databaseManager,
            IConfigurationManager configurationManager) 
        : base("No Families to Batch Load")
    {
        _dialogService = dialogService;
        _logger = logger;
        _sharedSettingService = sharedSettingService;
        _configurationManager = configurationManager;
        _databaseManager = databaseManager;
        // Each command receives the dialog window as its parameter so the handler can close that
        // window.
        CloseCommand = new RelayCommand<IDialogWindow>(Close);
        ShowSearchDirectoryLibraryCommand = new RelayCommand<IDialogWindow>(BrowseDirectories);
        ShowSharedLibraryCommand = new RelayCommand<IDialogWindow>(BrowseDbFiles);
    }

    private void Close(IDialogWindow window)
    {
        CloseDialogWithResult(window, DialogResults.Cancel);
    }

    /// <summary>
    /// Because this is async void, exceptions cannot reach the command caller, so the try/catch is
    /// the only place they are handled.
    /// </summary>
    private async void BrowseDirectories(IDialogWindow window)
    {
        try
        {
            // This dialog closes before the lookup below, so if the host returns null it is
            // already closed with Yes and nothing else opens.
            CloseDialogWithResult(window, DialogResults.Yes);
            if (Host.Instance.GetService<ActiveDirectoriesViewModel>() is not {} configViewModel) return;
            // The directories view model is disposed only when its dialog returns Yes.
            if (await _dialogService.OpenDialogAsync(configViewModel) is {} result && result == DialogResults.Yes)
            {
                configViewModel.Dispose();
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Error on MainViewModel");
        }
    }

    private async void BrowseDbFiles(IDialogWindow window)
    {
        try
        {
            CloseDialogWithResult(window, DialogResults.Yes);
            // Builds a new shared-library view model on each click from the injected services.
            var databaseSharedViewModel = new DatabaseSharedViewModel("Browse Shared Libraries", _configurationManager,
                _databaseManager, _sharedSettingService);
            await _dialogService.OpenDialogAsync(databaseSharedViewModel);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Error on MainViewModel");
        }
    }
}
