/*
 * Manages the list of family and view search folders kept in the central configuration, and keeps
 * the family database and the stored view libraries in step with that list. Adding, deleting,
 * moving or rescanning rows first changes DefinedPaths. UpdateData then reads the old
 * configuration, saves the rows through SaveConfiguration, and compares old with new. Family work
 * runs through the Revit worker service in Revit context. View work refreshes the detail elements
 * page's view model and moves library JSON files to new locations. The _closed flag makes the
 * cancel path run once, whether the window closes through CloseCommand or through the dialog
 * service's Closed event.
 */
using Alreto.Common.RevitAPI;
using Alreto.Common.RevitExtender;
using Alreto.Common.RevitExtender.Discards;
using Alreto.Common.Utilities.Extensions;
using Alreto.Common.WPFEssentials.Cancellation;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Common.WPFEssentials.Helpers;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Models;
using Alreto.Revit.FamilyStudio.Models.Documents;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.FamilyStudio.Persistence.AbstractDB;
using Alreto.Revit.FamilyStudio.Persistence.DB;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.Services.DetailElements;
using Alreto.Revit.FamilyStudio.Services.Settings;
using Alreto.Revit.FamilyStudio.Services.StorageManager;
using Alreto.Revit.FamilyStudio.ViewModels.DetailElements;
using Alreto.Revit.FamilyStudio.Views;
using Alreto.Revit.FamilyStudio.Views.Controls;
using Alreto.Revit.FamilyStudio.Views.Pages;
using Ookii.Dialogs.Wpf;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Alreto.Revit.FamilyStudio.ViewModels;

/// <summary>
/// Window view model for the search folder list. _eventAggregator and _progressServiceLocator come
/// from SecondaryWindowViewModelBase, as do Cancel, Dispose and ProgressVM. Every command handler
/// ends by calling UpdateData, CancelOperation or Close.
/// </summary>
internal class ActiveDirectoriesViewModel : SecondaryWindowViewModelBase
{
    private readonly IConfigurationManager _configurationManager;
    private readonly IFamilyScanner _familyScanner;
    /// <summary>
    /// The result tuple holds the added, removed and replaced families. DeleteFamilies and
    /// UpdateFamilies only read the counts of the three lists to build their summary messages.
    /// </summary>
    private readonly IDatabaseManager<(List<IFamily> addedFamilies, List<IFamily> removedFamilies, List<IFamily> replacedFamilies), object> _databaseManager;
    private readonly ILogger _logger;
    private readonly IRevitWorkerService _revitWorkerService;

    /// <summary>
    /// Set by whichever close path runs first. Later close events then return at once, so Cancel
    /// never runs twice.
    /// </summary>
    private bool _closed;

    #region Properties

    /// <summary>
    /// The rows shown in the grid. ChangeLocation replaces the whole collection, so bindings must
    /// follow the property rather than hold the first instance.
    /// </summary>
    private ObservableCollection<DirectoryPathViewModel> _definedPaths;
    public ObservableCollection<DirectoryPathViewModel> DefinedPaths
    {
        get => _definedPaths;
        set => SetProperty(ref _definedPaths, value);
    }

    /// <summary>
    /// The row that UpdateData, the status helpers and CancelOperation act on. It is set when a
    /// folder is added or a row's update button is used. It can differ from the rows whose
    /// IsSelected flag drives Delete and ChangeLocation.
    /// </summary>
    private DirectoryPathViewModel _selectedDefinedPath;
    public DirectoryPathViewModel SelectedDefinedPath
    {
        get => _selectedDefinedPath;
        set => SetProperty(ref _selectedDefinedPath, value);
    }

    private ICommand _updateSelectedDatabaseCommand;
    /// <summary>
    /// Lazily created on first access. The grid passes the clicked DataGridRow as the parameter.
    /// </summary>
    public ICommand UpdateSelectedDatabaseCommand => _updateSelectedDatabaseCommand ??= new RelayCommand<DataGridRow>(UpdateSearchFolder);
    public ICommand DeleteCommand { get; set; }

    private ICommand _newFamilyFolderCommand;
    public ICommand NewFamilyFolderCommand => _newFamilyFolderCommand ??= new RelayCommand(NewFamilyFolder);

    private ICommand _newDetailFolderCommand;
    public ICommand NewDetailFolderCommand => _newDetailFolderCommand ??= new RelayCommand(NewDetailFolder);
    public ICommand CancelOperationCommand { get; set; }
    public ICommand CloseCommand { get; set; }
    public ICommand ChangeLocationCommand { get; set; }

    #endregion

    /// <summary>
    /// Wires the commands, stores the services, subscribes to the dialog service's Closed event and
    /// loads the rows from central configuration. Delete and ChangeLocation can execute only while
    /// SelectedDefinedPath is set, even though both act on the rows flagged IsSelected.
    /// </summary>
    public ActiveDirectoriesViewModel(
        string title,
        IEventAggregator eventAggregator,
        IConfigurationManager configurationManager,
        IRevitWorkerService revitWorkerService,
        IFamilyScanner familyScanner,
        IDialogService dialogService,
        IDispatcherService dispatcherService,
        IWindowService windowService,
        IProgressServiceLocator progressServiceLocator,
        ILogger logger,
        IDatabaseManager<(List<IFamily> addedFamilies, List<IFamily> removedFamilies, List<IFamily> replacedFamilies), object> databaseManager)
        : base(eventAggregator, windowService, dispatcherService, progressServiceLocator, title)
    {
        DefinedPaths = new ObservableCollection<DirectoryPathViewModel>();
        DeleteCommand = new RelayCommand(Delete, null, null, () => SelectedDefinedPath != null);
        CloseCommand = new RelayCommand<IDialogWindow>(w => Close(w, DialogResults.Cancel));

        CancelOperationCommand = new RelayCommand(CancelOperation);
        ChangeLocationCommand = new RelayCommand(ChangeLocation, null, null, () => SelectedDefinedPath != null);

        _familyScanner = familyScanner;
        _configurationManager = configurationManager;

        // Stores into the base class field that the base constructor call also received.
        _eventAggregator = eventAggregator;
        _databaseManager = databaseManager;
        _logger = logger;
        _revitWorkerService = revitWorkerService;

        _closed = false;

        // Closing the dialog by any means outside CloseCommand still cancels a running operation
        // through DialogService_Closed.
        dialogService.Closed += DialogService_Closed;

        // The progress bar shows real progress values instead of an endless animation.
        ProgressVM.IsIndeterminate = false;

        InitializePaths();
    }

    /// <summary>
    /// Cancels only. Unlike Close, it neither disposes nor sets a dialog result.
    /// </summary>
    private void DialogService_Closed(object sender, EventArgs e)
    {
        if (_closed) return;

        _closed = true;

        Cancel();
    }

    /// <summary>
    /// Moves every IsSelected row to one newly picked folder by changing its Location, not its
    /// Directory. It then runs UpdateData in translated mode: the family branch suppresses its
    /// change summary, and the view branch only moves the view JSON files. No row changes if the
    /// folder picker is cancelled.
    /// </summary>
    private async void ChangeLocation()
    {
        _configurationManager.ReadFromCentralConfiguration(true);

        //Select only clicked rows, if none is selected, then none will be updated.
        var updatableDefinedPaths = DefinedPaths.Where(dp => dp.IsSelected).ToList();

        var dialog = new VistaFolderBrowserDialog();
        dialog.ShowDialog();

        //If no path was selected, then none will be updated.
        if (string.IsNullOrEmpty(dialog.SelectedPath)) return;

        // Unchanged rows go into the set first and the moved rows are added after them, so every
        // row appears once in the rebuilt collection.
        var newDefinedPaths = new HashSet<DirectoryPathViewModel>(DefinedPaths.Except(updatableDefinedPaths));

        foreach (var dp in updatableDefinedPaths)
        {
            dp.Location = dialog.SelectedPath;
            newDefinedPaths.Add(dp);
        }

        // Replacing the collection through the property raises change notification, so the grid
        // rebinds to the new rows.
        DefinedPaths = new ObservableCollection<DirectoryPathViewModel>(newDefinedPaths);

        // Each moved row adds a blank line plus its new location. For example, two rows moved to
        // D:\Libs list D:\Libs twice in the success message.
        var changedLocations = updatableDefinedPaths.Aggregate(new StringBuilder(), (sb, dp) => sb.AppendLine("\n" + dp.Location), sb => sb.ToString());

        // SelectedDefinedPath decides which branch runs. A family row rescans only that row's
        // folder, with changeLocation set. A view row moves every view library to its current
        // Location.
        await UpdateData(SelectedDefinedPath, isPathTranslated: true).ConfigureAwait(true);

        // UpdateData catches and logs its own exceptions, so this message follows it in every
        // case.
        MessageBoxDisplay.ShowSync("Location of library successfully changed to\n" + changedLocations, "Success",
            MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly,
            MessageBoxType.Success, AlretoMessageBoxOptions.OkCancel, 500);
    }

    /// <summary>
    /// The order matters: Cancel stops running work before Dispose releases the view model's
    /// resources, and only then is the window given its result.
    /// </summary>
    private void Close(IDialogWindow window, DialogResults result)
    {
        if (_closed) return;

        _closed = true;

        Cancel();

        Dispose();

        window.SetDialogResult(result);
    }

    /// <summary>
    /// Marks the selected row as not matching its files, persists that, and refreshes its label
    /// before cancelling the running operation. The library then shows that it needs another
    /// update.
    /// </summary>
    private void CancelOperation()
    {
        if (SelectedDefinedPath != null)
        {
            // An empty stored hash array is what gets saved for this row by the SaveConfiguration
            // call below.
            UpdateStatusSelectedPathToNonRelevant();

            SaveConfiguration();

            SelectedDefinedPath.RefreshDatabaseRelevantStatus();
        }

        Cancel();
    }

    /// <summary>
    /// Wraps every directory path stored in central configuration in a row view model, in stored
    /// order.
    /// </summary>
    private void InitializePaths()
    {
        var centralData = _configurationManager.ReadFromCentralConfiguration(true);

        foreach (var dp in centralData.DirectoryPaths)
            DefinedPaths.Add(new DirectoryPathViewModel(dp, _logger));

        _logger.Information($"Initialized Paths - {string.Join(", ", DefinedPaths.Select(x => x.Directory))}");
    }

    /// <summary>
    /// Decides whether a picked folder can become a new search folder of the given mode. It returns
    /// false for an exact duplicate, for a folder with no matching files anywhere below it, for a
    /// folder nested in an existing one, and when the user cancels the nested-folder warning. On
    /// acceptance it may already have removed existing rows that lie inside the new folder. Missing
    /// folders and access errors are reported and give false.
    /// </summary>
    private bool IsDirectoryValid(string directoryPath, ItemModeTypeEnum itemModeType)
    {
        try
        {
            /* This method checks if the folder paths, that exists in some of the defined search path folders are subdirectories of the path
             * that is being added, and returns a list of the subfolders now included. */

            var viewModels = DefinedPaths.Where(d => d.ItemModeType == itemModeType).ToArray();

            // Only rows of the same mode count. The same folder may be listed once as a family
            // folder and once as a view folder.
            if (viewModels.Select(d => d.Directory).Contains(directoryPath))
                return false;

            // Family mode searches for *.rfa files and view mode for *.rvt files, through every
            // subfolder.
            string fileExtension = "*" + (itemModeType == ItemModeTypeEnum.Family ? ".rfa" : ".rvt");

            // GetFiles builds the whole list before Any runs. A large tree is fully enumerated,
            // and an unreadable subfolder throws UnauthorizedAccessException into the handler
            // below.
            if (!Directory.GetFiles(directoryPath, fileExtension, SearchOption.AllDirectories).Any())
            {
                var itemName = itemModeType == ItemModeTypeEnum.Family ? "families" : "views";

                MessageBoxDisplay.ShowSync($"The folder you are trying to add doesn't have any {itemName}.", "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly,
                    MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 500);

                return false;
            }

            //Check to see if the search folder that the user is trying to add is a child folder to any folder that is already added and if so return false.
            foreach (var viewModel in viewModels)
            {
                // Rejects a new folder that sits anywhere below a folder already in the list. For
                // example, C:\Lib\Doors is refused when C:\Lib is present. The match is an exact
                // string prefix, so different casing does not match. The listed folder is
                // not read, so one that is missing or cannot be read does not refuse the new folder.
                var matchingDir = directoryPath.StartsWith(viewModel.Directory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal);

                if (matchingDir)
                {
                    MessageBoxDisplay.ShowSync($"The folder you are trying to add is already included. The parent folder path: {viewModel}", "Warning",
                        MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly,
                        MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 500);

                    return false;
                }
            }

            //Check to see if any of the child directories of the search folder that the user is trying to add, is already added as a different search folder.
            //If that is the case, then we need to warn the user that this path should also be removed subsequent to adding the new search folder.
            var allChildDirs = Directory.GetDirectories(directoryPath, "*", SearchOption.AllDirectories);

            var matchingDirs = viewModels.Where(p => allChildDirs.Contains(p.Directory)).ToList();

            // No listed folder lies inside the new one, so the new folder is accepted without a
            // prompt.
            if (matchingDirs.Count == 0)
            {
                _logger.Information("The following folder paths already have families that will be included in the folder you are trying to add and will be automatically removed: {0}", matchingDirs);

                return true;
            }

            var sb = new StringBuilder();

            sb.AppendLine("The following folder paths already have families that will be included in the folder you are trying to add and will be automatically removed:");

            foreach (var path in matchingDirs)
                sb.AppendLine(path.Directory);

            // Lists each nested folder that will be dropped and asks the user to confirm.
            var shouldContinue = MessageBoxDisplay.ShowSync(sb.ToString(), "Warning",
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly,
                    MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 500);

            // Only Cancel refuses the folder. The nested rows are then left in place.
            if (shouldContinue == MessageBoxResult.Cancel)
                return false;

            // The nested rows leave DefinedPaths here, before the caller's shared library check.
            // That is why the caller keeps a snapshot to restore them.
            DefinedPaths.RemoveAll(matchingDirs.Contains);

            _logger.Information(
                "The following folder paths already have families that will be included in the folder you are trying to add and will be automatically removed: {0}",
                sb.ToString());

            return true;
        }
        catch (DirectoryNotFoundException)
        {
            MessageBoxDisplay.ShowSync("Family path not found. Please ensure this folder exists:" + directoryPath + " And then please update your search library.", "Folder not found",
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly,
                    MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 500);

            _logger.Error("Family path not found. Please ensure this folder exists:{0}", directoryPath);

            return false;
        }
        catch (UnauthorizedAccessException)
        {
            MessageBoxDisplay.ShowSync("Access is denied. Please ensure you have sufficient permissions to access the folder where the family is stored. Here is where the family is stored:" + directoryPath +
                    " And then please update your search library.", "Access Denied",
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly,
                    MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 500);

            _logger.Error("Access is denied. Please ensure you have sufficient permissions to access the folder where the family is stored. Here is where the family is stored:{0}", directoryPath);

            return false;
        }
    }

    /// <summary>
    /// Command handler for adding a family search folder.
    /// </summary>
    private async void NewFamilyFolder()
    {
        await CreateNewFolderPath(ItemModeTypeEnum.Family);
    }

    /// <summary>
    /// Command handler for adding a view search folder. View folders use ItemModeTypeEnum.View.
    /// </summary>
    private async void NewDetailFolder()
    {
        await CreateNewFolderPath(ItemModeTypeEnum.View);
    }

    /// <summary>
    /// Adds one folder of the given mode. The user picks it, it is validated against existing rows
    /// and then against shared libraries, and if accepted it becomes the selected row. The row is
    /// marked up to date and UpdateData processes only that folder. A refusal at any step leaves
    /// DefinedPaths as it was before validation.
    /// </summary>
    private async Task CreateNewFolderPath(ItemModeTypeEnum itemModeType)
    {
        var dialog = new VistaFolderBrowserDialog();

        dialog.UseDescriptionForTitle = true;

        var elementType = itemModeType == ItemModeTypeEnum.Family ? "Families" : "Views";
        dialog.Description = $"Select Folder With {elementType}";

        dialog.ShowDialog();

        // A cancelled picker leaves SelectedPath empty, and nothing changes.
        if (string.IsNullOrEmpty(dialog.SelectedPath))
            return;

        // New rows store their library data under the app data folder for the running Revit
        // version. The view library JSON name is later built from Directory and Location.
        var directoryPath = new DirectoryPath(itemModeType)
        {
            Directory = dialog.SelectedPath,
            Location = PluginsInfo.PluginsInfo.GetAlretoFamilyAppDataFolderPath(RevitCentral.Data.RevitVersion)
        };
        // Validation may already have removed nested folders from DefinedPaths by the time it
        // returns true; they are put back if the folder is refused below.
        var definedPathsBeforeValidation = DefinedPaths.ToList();
        if (!IsDirectoryValid(dialog.SelectedPath, itemModeType))
            return;

        var definedPath = new DirectoryPathViewModel(directoryPath, _logger);
        // Selected before the shared library check, because that check takes the row view model.
        SelectedDefinedPath = definedPath;

        if (SelectedDefinedPath != null)
        {
            KeyValuePair<string, string> sharedPathMatch;
            // View rows are checked against shared view libraries and family rows against shared
            // family libraries. A non-empty key means the folder was found, and the value names
            // the shared library shown to the user.
            if (SelectedDefinedPath.ItemModeType == ItemModeTypeEnum.View)
            {
                sharedPathMatch = await ValidateJsonStorage.CompareActivePathToSharedPathOnDuplicateViews(SelectedDefinedPath);
            }
            else
            {
                sharedPathMatch = await ValidateJsonStorage.CompareActivePathToSharedPathOnDuplicateFamilies(SelectedDefinedPath);
            }

            if (!string.IsNullOrEmpty(sharedPathMatch.Key))
            {
                var fromOtherSharedPath = sharedPathMatch.Value;

                MessageBoxDisplay.ShowSync($"The folder you selected cannot be added because the folder was found in a shared library you have added.\r\nThe search folder you selected was:\r\n  {SelectedDefinedPath.Directory}\\\r\nThe shared library where this folder was found is:\r\n  {fromOtherSharedPath}\r\nIf you want to add the folder you selected, you will need to remove that shared library first.\r\n\r\nNeed help? Please contact us at support@vendor.example and we will help you.", "Library Update",
                    MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly,
                    MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 700);

                // Restores the rows removed during validation. The refused folder itself was never
                // added.
                DefinedPaths.Clear();
                definedPathsBeforeValidation.ForEach(DefinedPaths.Add);
                return;
            }
        }

        // The row is added only after both checks pass.
        DefinedPaths.Add(definedPath);

        // Copies the row's current hashes into its stored DirectoryPath. UpdateData then saves the
        // row as up to date.
        UpdateStatusSelectedPathToRelevant();

        // With no paths argument, a family update scans only this new folder.
        await UpdateData(SelectedDefinedPath);
    }

    /// <summary>
    /// Runs the database or library update after the rows change. The family branch runs when the
    /// deletion type or the selected row is Family. Every other case, including a null row with no
    /// type, takes the view branch. During the run only this window's progress can be cancelled,
    /// not the main window's. Exceptions are logged and swallowed, and the selected row's status
    /// refresh is then skipped.
    /// </summary>
    private async Task UpdateData(DirectoryPathViewModel selectedDefinedPath, IEnumerable<DirectoryPathViewModel> paths = null, ItemModeTypeEnum? selectedForDeletionType = null, bool isPathTranslated = false, bool isPathDeleted = false)
    {
        try
        {
            // Must be read before SaveConfiguration. The old configuration is what the family
            // update and the view move compare against the newly saved one.
            var oldConfiguration = _configurationManager.ReadFromCentralConfiguration(true);

            SaveConfiguration();

            var cancellationService = _progressServiceLocator.GetCancellationService(GetType());

            var currentProgService = _progressServiceLocator.GetProgressService(GetType());

            var mainProgService = _progressServiceLocator.GetProgressService(typeof(MainViewModel));

            mainProgService.CanCancel = false;
            currentProgService.CanCancel = true;

            var reporter = currentProgService.GetReporter();

            // For example, Delete passes View as the type and null as the row when only view rows
            // were deleted, which selects the view branch.
            if (selectedForDeletionType == ItemModeTypeEnum.Family || selectedDefinedPath?.ItemModeType == ItemModeTypeEnum.Family)
            {
                // Clears state from earlier scans, so old families never feed the version conflict
                // count or the database update.
                _familyScanner.Paths.Clear();
                _familyScanner.ScannedFamilies.Clear();

                if (isPathDeleted)
                {
                    // No scan on delete. The database is updated only by comparing the old family
                    // configuration with the saved one.
                    await _revitWorkerService.DoWork(() => RevitContextUtilities.DoInRevitContextAsync(() => DeleteFamilies(oldConfiguration, reporter, cancellationService)), false, currentProgService, mainProgService);
                }
                else
                {
                    // Paths default to just the selected row. In a Delete call, paths holds the
                    // remaining rows, but that call always takes the delete branch above.
                    await _revitWorkerService.DoWork(() => RevitContextUtilities.DoInRevitContextAsync(() => UpdateFamilies(paths ?? new List<DirectoryPathViewModel>() { selectedDefinedPath }, oldConfiguration, reporter, cancellationService, isPathTranslated)), false, currentProgService, mainProgService);
                }
            }
            else
            {
                // The detail count is captured before the update, so the change can be reported
                // afterwards.
                var detailElementsPage = Host.Instance.GetService<DetailElementsPage>();
                var detailViewModel = detailElementsPage.ViewModel;
                var detailsCount = detailViewModel.UnfilteredDetailElements.Count;

                if (isPathTranslated)
                {
                    // After a location change the views are only moved to the new library files,
                    // with no rescan.
                    await _revitWorkerService.DoWorkInRevitContext(() => UpdateDetailPath(oldConfiguration), false, currentProgService, mainProgService);
                }
                else
                {
                    // For an added or rescanned folder, first a deep refresh of that folder's
                    // named library, then a shallow refresh of all libraries. After a delete, only
                    // the shallow refresh runs.
                    await _revitWorkerService.DoWorkInRevitContext(async () =>
                    {
                        if (!isPathDeleted)
                            await UpdateDetails(selectedDefinedPath.DirectoryPath, true);

                        await UpdateDetails(null, false);
                    }, false, currentProgService, mainProgService).ConfigureAwait(true);

                    if (!isPathDeleted)
                        await UpdateDetailPath(oldConfiguration).ConfigureAwait(true);
                }


                if (!isPathTranslated)
                {
                    // Math.Abs turns the change into a count. For example, 40 views before and 43
                    // after give 3, reported as "Number of views added: 3". No message appears
                    // when the count is unchanged.
                    var newDetailCount = Math.Abs(detailViewModel.UnfilteredDetailElements.Count - detailsCount);
                    var results = $"Library Updating Results:\n";

                    if (!isPathDeleted)
                    {
                        if (newDetailCount > 1)
                            results += $"Number of views added: {newDetailCount}";
                        else if (newDetailCount == 1)
                            results += "Only one new view added.";
                    }
                    else
                    {
                        if (newDetailCount > 1)
                            results += $"Number of views removed: {newDetailCount}";
                        else if (newDetailCount == 1)
                            results += "Only one view removed.";
                    }

                    if (newDetailCount != 0)
                        MessageBoxDisplay.ShowSync(results, "Library Changes", MessageBoxButton.OK, MessageBoxImage.None,
                                MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 500);
                }
            }
            //This is to refresh the relevant status labels
            //If families were deleted, this lets the user know they library is out of sync
            //If families were added, it isn't out of sync so it shows up to date
            selectedDefinedPath?.RefreshDatabaseRelevantStatus();
        }
        catch (Exception ex)
        {
            // The user sees nothing here. The caller carries on as if the update finished.
            _logger.Error(ex + "\nAt updating search library.");
        }
    }

    /// <summary>
    /// Updates the family database after rows were deleted. It compares the family part of the old
    /// configuration with the freshly saved configuration, without scanning any files. A
    /// cancellation before the update returns success without touching the database. A database
    /// failure shows its messages and returns failure. Any other exception is logged and success is
    /// returned.
    /// </summary>
    private GenericDoableOperationResult DeleteFamilies(Configuration oldConfiguration, IProgressReporter reporter, ICancellationService cancellationService)
    {
        try
        {
            // Only family entries of the old configuration are kept. The new configuration is
            // passed whole from central storage.
            var oldFamiliesConfiguration = new Configuration
            {
                DirectoryPaths = oldConfiguration.DirectoryPaths.Where(dp => dp.ItemModeType == ItemModeTypeEnum.Family).ToList(),
                SharedDatabasePaths = oldConfiguration.SharedDatabasePaths.Where(paths => paths.Type == ItemModeTypeEnum.Family).ToList()
            };

            if (cancellationService.IsCancellationRequested())
                return new GenericDoableOperationResult() { OperationSucceeded = true } ;

            // Read fresh, so it holds the rows saved by UpdateData after the deletion.
            var results = _databaseManager.UpdateSearchDirectoryDatabase(oldFamiliesConfiguration, _configurationManager.ReadFromCentralConfiguration(), reporter, cancellationService);

            if (!results.OperationSucceeded)
            {
                var errorMessage = new StringBuilder();
                // Each inner exception contributes one line to the error message.
                foreach (var exception in results.Exception.InnerExceptions)
                {
                    errorMessage.AppendLine(exception.Message);
                }

                _logger.Error(errorMessage + "\nAt updating search library.");

                MessageBoxDisplay.ShowSync(errorMessage.ToString(), "Family Updating Error", MessageBoxButton.OK, MessageBoxImage.Warning,
                    MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 500);

                return new GenericDoableOperationResult { OperationSucceeded = false };
            }

            var messages = new StringBuilder();
            messages.AppendLine("Library Updating Results:\n");

            // If all three counts are zero, "No new updates" is shown instead. For example, 0
            // added, 3 removed and 0 replaced report "Number of families removed: 3".
            if (results.Return.addedFamilies.Count + results.Return.removedFamilies.Count + results.Return.replacedFamilies.Count > 0)
            {
                if (results.Return.addedFamilies.Count > 0)
                    messages.AppendLine(results.Return.addedFamilies.Count == 1 ? "Only one family added." : $"Number of families added: {results.Return.addedFamilies.Count}");

                if (results.Return.removedFamilies.Count > 0)
                    messages.AppendLine(results.Return.removedFamilies.Count == 1 ? "Only one family removed." : $"Number of families removed: {results.Return.removedFamilies.Count}");

                if (results.Return.replacedFamilies.Count > 0)
                    messages.AppendLine(results.Return.replacedFamilies.Count == 1 ? "Only one family replaced." : $"Number of families replaced: {results.Return.replacedFamilies.Count}");

                MessageBoxDisplay.ShowSync(messages.ToString(), "Library Changes", MessageBoxButton.OK, MessageBoxImage.None,
                        MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 500);
            }
            else
            {
                MessageBoxDisplay.ShowSync("No new updates", "Library Update", MessageBoxButton.OK, MessageBoxImage.None,
                        MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 500);
            }
            // Reached only on the successful path, so a failed or cancelled run leaves the
            // cancellation state as it was.
            cancellationService.Reset();
        }
        catch (Exception ex)
        {
            _logger.Error(ex + "\nAt updating search library.");
        }

        return new GenericDoableOperationResult { OperationSucceeded = true };
    }

    /// <summary>
    /// Scans the given folders, reports unreadable files, and asks about families whose version is
    /// older than or equal to the running Revit version. It then updates the family database
    /// against the saved configuration and shows a summary unless changeLocation is set. Scan
    /// errors do not stop the run. The warning collector is cleared in finally on every exit path
    /// when error handling is on.
    /// </summary>
    private GenericDoableOperationResult UpdateFamilies(IEnumerable<DirectoryPathViewModel> definedPaths, Configuration oldConfiguration, IProgressReporter reporter, ICancellationService cancellationService, bool changeLocation = false)
    {
        try
        {
            var oldFamiliesConfiguration = new Configuration
            {
                DirectoryPaths = oldConfiguration.DirectoryPaths.Where(dp => dp.ItemModeType == ItemModeTypeEnum.Family).ToList(),
                SharedDatabasePaths = oldConfiguration.SharedDatabasePaths.Where(paths => paths.Type == ItemModeTypeEnum.Family).ToList()
            };

            // Fills _familyScanner.ScannedFamilies, which UpdateData cleared just before.
            var scannerResults = _familyScanner.Scan(definedPaths.Select(d => d.Directory), reporter, cancellationService);

            // Counts families whose version, parsed as a number, is not above the running Revit
            // version, that are not marked to be included, and that are either modified or new.
            // For example, with Revit 2024, a new 2022 family not marked to be included counts,
            // and a 2025 family never counts.
            var fileVersionConflicts = _familyScanner.ScannedFamilies
                .Where(f => double.Parse(f.Version) <= double.Parse(RevitCentral.Data.RevitVersion))
                .Count(f => !f.ToBeIncluded && (f.Modified || !f.AlreadyExists));

            // Cancellation after the scan skips the database update and returns success. The
            // finally block still clears the warning collector.
            if (cancellationService.IsCancellationRequested()) return new() {OperationSucceeded = true };

            if (!scannerResults.OperationSucceeded)
            {
                var corruptedFiles = new List<string>();
                var invalidFormatFiles = new List<string>();

                // A file with any Revit InvalidOperationException goes into the first list, which
                // gets the version message. A file with other exceptions goes into the second
                // list, which gets the corrupt-file message.
                foreach (var kvp in scannerResults.MappedException.GetMappedExceptions())
                {
                    if (kvp.Value.Any(e => e is Autodesk.Revit.Exceptions.InvalidOperationException))
                        corruptedFiles.Add(kvp.Key);
                    else if (kvp.Value.Any())
                        invalidFormatFiles.Add(kvp.Key);
                }

                // Because of the else-if, only the version message is shown when both lists have
                // files.
                if (corruptedFiles.Count > 0)
                {
                    var messageBuilder = new StringBuilder();
                    messageBuilder.AppendLine(corruptedFiles.Count > 1 ? "These files appear to be newer format files or saved in a very old version of Revit (2013 or older):" : "This file appears to be a newer format file or saved in a very old version of Revit (2013 or older):");
                    messageBuilder.AppendLine("");
                    foreach (var file in corruptedFiles)
                    {
                        messageBuilder.AppendLine(file);
                    }

                    messageBuilder.AppendLine("");

                    messageBuilder.Append(corruptedFiles.Count > 1 ? "Family Studio was unable to process these files. Please open these files in Revit and update them to a newer Revit version (2015 or newer). And then please update your search library." : "Family Studio was unable to process this file. Please open this file in Revit and update it to a newer Revit version (2015 or newer). And then please update your search library.");
                    MessageBoxDisplay.ShowSync(messageBuilder.ToString(), "Invalid Format", MessageBoxButton.OK, MessageBoxImage.Error,
                        MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 500);
                }
                else if (invalidFormatFiles.Count > 0)
                {
                    var messageBuilder = new StringBuilder();

                    messageBuilder.AppendLine(invalidFormatFiles.Count > 1 ? "These files appear to be corrupt:" : "This file appears to be corrupt:");
                    messageBuilder.AppendLine("");
                    foreach (var file in invalidFormatFiles)
                    {
                        messageBuilder.AppendLine(file);
                    }

                    messageBuilder.AppendLine("");

                    if (invalidFormatFiles.Count > 1)
                        messageBuilder.Append("Family Studio was unable to process these files. Please check the files by opening it in Revit. If they don't open, they may be corrupt and we recommend restoring them from a backup if available. If the files open in Revit and appear to be functioning correctly, please save them and try processing it with Family Studio again. If that doesn't resolve the issue, please contact us and send the files you are trying to process to: support@vendor.example");
                    else
                        messageBuilder.Append("Family Studio was unable to process this file. Please check the file by opening it in Revit. If it doesn't open it may be corrupt and we recommend restoring the file from a backup if available. If the file opens in Revit and appears to be functioning correctly, please save the file and try processing it with Family Studio again. If that doesn't resolve the issue, please contact us and send the file you are trying to process to: support@vendor.example");

                    MessageBoxDisplay.ShowSync(messageBuilder.ToString(), "Corruption Error", MessageBoxButton.OK, MessageBoxImage.Error,
                        MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 500);
                }
            }

            if (fileVersionConflicts > 0)
            {
                var numberOfFiles = fileVersionConflicts == 1 ? "one family" : $"{fileVersionConflicts} families";
                var applicableVerb = fileVersionConflicts == 1 ? "does" : "do";
                var applicableSubject = fileVersionConflicts == 1 ? "it" : "them";
                var applicableReferent = fileVersionConflicts == 1 ? "this family" : "all your families";
                var templateReferent = fileVersionConflicts == 1 ? "this family" : "these families";

                // No is the default answer. The counts and pronouns change between one family and
                // several.
                var result = MessageBoxDisplay.ShowSync($"We found {numberOfFiles} that {applicableVerb} not match the version of Revit being used.\r\n" +
                                      $"Would you like to include {applicableSubject}?\r\n" +
                                      $"Press {{Yes}} to load {applicableReferent} into the project.\r\n" +
                                      $"Press {{No}} to skip {templateReferent}.",
                    "Conflicting Family Versions",
                    MessageBoxButton.YesNo, MessageBoxImage.Question,
                    MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information,
                    AlretoMessageBoxOptions.OkCancel, 500);

                if (result == MessageBoxResult.Yes)
                {
                    // Marks every family whose version is not above the running Revit version, not
                    // just the ones counted above.
                    _familyScanner.ScannedFamilies.Where(f =>
                        double.Parse(f.Version) <= double.Parse(RevitCentral.Data.RevitVersion))
                        .ToList().ForEach(f => f.ToBeIncluded = true);
                }
            }

            // Same database comparison as DeleteFamilies, now including the families found by the
            // scan.
            var results = _databaseManager.UpdateSearchDirectoryDatabase(oldFamiliesConfiguration, _configurationManager.ReadFromCentralConfiguration(), reporter, cancellationService);

            if (!results.OperationSucceeded)
            {
                var errorMessage = new StringBuilder();
                foreach (var exception in results.Exception.InnerExceptions)
                {
                    errorMessage.AppendLine(exception.Message);
                }

                _logger.Error(errorMessage + "\nAt updating search library.");

                MessageBoxDisplay.ShowSync(errorMessage.ToString(), "Family Updating Error", MessageBoxButton.OK, MessageBoxImage.Warning,
                    MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 500);

                return new GenericDoableOperationResult { OperationSucceeded = false };
            }

            var messages = new StringBuilder();
            messages.AppendLine("Library Updating Results:\n");


            if (results.Return.addedFamilies.Count + results.Return.removedFamilies.Count + results.Return.replacedFamilies.Count > 0)
            {
                if (results.Return.addedFamilies.Count > 0)
                    messages.AppendLine(results.Return.addedFamilies.Count == 1 ? "Only one family added." : $"Number of families added: {results.Return.addedFamilies.Count}");

                if (results.Return.removedFamilies.Count > 0)
                    messages.AppendLine(results.Return.removedFamilies.Count == 1 ? "Only one family removed." : $"Number of families removed: {results.Return.removedFamilies.Count}");

                if (results.Return.replacedFamilies.Count > 0)
                    messages.AppendLine(results.Return.replacedFamilies.Count == 1 ? "Only one family replaced." : $"Number of families replaced: {results.Return.replacedFamilies.Count}");

                // With error handling on, the Revit warnings collected during processing are added
                // to the summary. For example, three warnings from two files read "Please see
                // Revit warnings for the following families:", followed by each distinct file and
                // message line.
                if (ApplicationSettings.Current.IsErrorHandle)
                {
                    var warnings = RevitWarningCollector.Instance.GetAllWarnings();

                    if (warnings.Any())
                    {
                        var familiesCount = warnings.Select(w => Path.GetFileName(w.ElementName)).Distinct().ToList().Count;
                        var familyOrFamilies = familiesCount == 1 ? "family" : "families";
                        var warningsCount = warnings.Count;
                        var warningOrWarnings = warningsCount == 1 ? "warning" : "warnings";

                        messages.AppendLine().Append($"Please see Revit {warningOrWarnings} for the following {familyOrFamilies}:");

                        foreach (var message in warnings.Select(w => Path.GetFileName(w.ElementName) + " -- " + w.Message).Distinct().ToList())
                        {
                            messages.AppendLine().Append(message);
                        }

                        messages.AppendLine();
                    }
                }


                // A location change shows no change summary, but "No new updates" still appears
                // when all counts are zero.
                if (!changeLocation)
                    MessageBoxDisplay.ShowSync(messages.ToString(), "Library Changes", MessageBoxButton.OK, MessageBoxImage.None,
                        MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 500);
            }
            else
            {
                MessageBoxDisplay.ShowSync("No new updates", "Library Update", MessageBoxButton.OK, MessageBoxImage.None,
                    MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 500);
            }
            cancellationService.Reset();
        }
        catch (Exception ex)
        {
            _logger.Error(ex + "\nAt updating search library.");
        }
        finally
        {
            // Runs on success, on an exception and on the early cancellation return, so warnings
            // never carry into the next run.
            if (ApplicationSettings.Current.IsErrorHandle)
            {
                RevitWarningCollector.Instance.ClearCollector();
            }
        }

        return new GenericDoableOperationResult() { OperationSucceeded = true };
    }

    /// <summary>
    /// Moves the view libraries from the view part of the current central configuration to the
    /// locations of the current view rows. Errors are logged through the static Serilog logger and
    /// are not passed to the caller.
    /// </summary>
    public async Task MoveViewPath()
    {
        try
        {
            var oldConfiguration = _configurationManager.ReadFromCentralConfiguration(true);

            await MoveViewPath
            (
                oldConfiguration.GetViewConfiguration(),
                DefinedPaths.Where(x => x.ItemModeType == ItemModeTypeEnum.View).ToList()
            )
            .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "At updating search library.");
        }
    }

    /// <summary>
    /// Refreshes the detail elements view model. A null path refreshes every library against the
    /// default library JSON. A given path refreshes only that folder's named library JSON, built
    /// from its Directory and Location. Filtering and the hint message are queued on the page's
    /// dispatcher without waiting, so they may finish after this method returns.
    /// </summary>
    private async Task UpdateDetails(DirectoryPath specificDirectoryPath, bool isDeepUpdate = true)
    {
        var cancellationService = _progressServiceLocator.GetCancellationService(GetType());
        var detailElementsPage = Host.Instance.GetService<DetailElementsPage>();
        var detailViewModel = detailElementsPage.ViewModel;

        detailViewModel.UpdatePath(specificDirectoryPath == null, specificDirectoryPath);

        var path = specificDirectoryPath == null
            ? ImageStorageAccess.GetDefaultLibraryJsonFullName()
            : ImageStorageAccess.GetNamedLibraryJsonFullName(specificDirectoryPath.Directory, specificDirectoryPath.Location);

        // Progress goes to this window's reporter, and cancellation is reset once the refresh
        // returns.
        await detailViewModel.RefreshModels(isDeepUpdate, _progressServiceLocator.GetProgressService(GetType()).GetReporter(), cancellationService, false, path).ConfigureAwait(true);

        cancellationService.Reset();

        detailElementsPage.Dispatcher.BeginInvoke(
            new Action(() =>
            {
                detailViewModel.FilterByName().ConfigureAwait(true);

                detailViewModel.SetHintMessage();
            }));
    }

    /// <summary>
    /// Moves view library files only when at least one view row is still listed.
    /// </summary>
    private async Task UpdateDetailPath(Configuration oldConfiguration)
    {
        //First move the views if views library exists
        if (DefinedPaths.Any(x => x.ItemModeType == ItemModeTypeEnum.View))
        {
            await MoveViewPath(oldConfiguration.GetViewConfiguration(), DefinedPaths.Where(x => x.ItemModeType == ItemModeTypeEnum.View).ToList()).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Removes every row flagged IsSelected, then runs one UpdateData per mode among the removed
    /// rows. If no row is flagged, nothing is removed and no update runs.
    /// </summary>
    private async void Delete()
    {
        // Kept so UpdateData can refresh the selected row's status, even after that row has left
        // the list.
        var tempSelectedDefinedPath = SelectedDefinedPath;
        // The deletion set comes from the rows' IsSelected flags, not from SelectedDefinedPath.
        var deletedPaths = DefinedPaths.Where(dp => dp.IsSelected).ToList();

        foreach (var directoryPath in deletedPaths)
        {
            DefinedPaths.Remove(directoryPath);
        }

        // The remaining rows are passed as paths, and each mode among the deleted rows runs its
        // family or view branch. Families go first: their branch compares the configuration
        // saved by the first run with the one read before it.
        foreach (var itemModeType in deletedPaths.Select(dp => dp.ItemModeType).Distinct().OrderBy(t => t))
            await UpdateData(tempSelectedDefinedPath?.ItemModeType == itemModeType ? tempSelectedDefinedPath : null, DefinedPaths, itemModeType, false, true).ConfigureAwait(true);
    }

    /// <summary>
    /// Replaces only the directory list in central configuration, using the rows in their current
    /// order. Shared library paths are carried over unchanged from what is stored.
    /// </summary>
    private void SaveConfiguration()
    {
        var centralData = _configurationManager.ReadFromCentralConfiguration(true);

        var configuration = new Configuration()
        {
            DirectoryPaths = DefinedPaths.Select(dp => dp.DirectoryPath).ToList(),
            SharedDatabasePaths = centralData.SharedDatabasePaths
        };

        _configurationManager.SaveToCentralConfiguration(configuration);
    }

    /// <summary>
    /// Update selected family library path.
    /// </summary>
    private async void UpdateSearchFolder(DataGridRow row)
    {
        // Rescans the grid's selected row, taken from the parent DataGrid rather than from the
        // clicked row. It then copies that row's actual hashes into its stored state, saves, and
        // refreshes the label. A row already marked up to date is rescanned only after the user
        // answers Yes.
        try
        {
            if (row != null)
            {
                var dataGrid = row.FindParentOfType<DataGrid>();

                if(dataGrid != null)
                {
                    SelectedDefinedPath = dataGrid.SelectedItem as DirectoryPathViewModel;

                    if (SelectedDefinedPath != null)
                    {
                        // Only rows marked up to date ask for confirmation. Any answer other than
                        // Yes cancels the rescan.
                        if (SelectedDefinedPath.DatabaseRelevantStatus == DatabaseRelevantStatus.UpToDate && MessageBoxDisplay.ShowSync("The library status is currently up to date. Please confirm whether you wish to proceed with the update.", "Confirmation",
                        MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly,
                        MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 500) != MessageBoxResult.Yes)
                        {
                            return;
                        }

                        await UpdateData(SelectedDefinedPath);

                        // Done after UpdateData, which has already saved once. This second save
                        // records the row as matching its files.
                        UpdateStatusSelectedPathToRelevant();

                        SaveConfiguration();

                        SelectedDefinedPath.RefreshDatabaseRelevantStatus();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex + "\nAt updating search library.");
        }
    }

    /// <summary>
    /// Marks the selected row as matching its files by copying its actual hashes into the stored
    /// DirectoryPath. It does nothing when no row is selected.
    /// </summary>
    private void UpdateStatusSelectedPathToRelevant()
    {
        if (SelectedDefinedPath == null) return;

        SelectedDefinedPath.DirectoryPath.FamilyNamesAndDateHashes = SelectedDefinedPath.ActualFamilyNamesAndDateHashes;
    }

    private void UpdateStatusSelectedPathToNonRelevant()
    {
        if (SelectedDefinedPath == null) return;

        // An empty array is the stored state for a row that no longer matches its files.
        SelectedDefinedPath.DirectoryPath.FamilyNamesAndDateHashes = Array.Empty<int>();
    }

    /// <summary>
    /// Writes each view row's stored detail elements into the JSON file named for its current
    /// Directory and Location. For each row, the old file is the first container whose database
    /// location contains the row's folder name, and every container that matches is saved. Rows
    /// with a missing location folder, or with no old file found, are skipped. A row that fails is
    /// logged and the next one still runs. Failures outside the loop are logged and rethrown to the
    /// caller.
    /// </summary>
    private async Task MoveViewPath(Configuration oldViewConfiguration, List<DirectoryPathViewModel> pathViewModels)
    {
        try
        {
            //Get new view paths
            var viewDirectoryPathsFromUi = pathViewModels.Where(x => x.ItemModeType == ItemModeTypeEnum.View).ToArray();

            if (!viewDirectoryPathsFromUi.Any())
                return;

            // The old view configuration decides which containers are read. With none, there is
            // nothing to move.
            var oldViewIndexAndDocContainers = (await CachedElements.ExtractAllDetailElements(oldViewConfiguration)).HashAndDocumentContainers.ToArray();

            if (!oldViewIndexAndDocContainers.Any())
                return;

            // Write the detail elements (overwrite existing elements in the file)   
            foreach (var viewPath in viewDirectoryPathsFromUi)
            {
                try
                {
                    string newViewJson = ImageStorageAccess.GetNamedLibraryJsonFullName(viewPath.Directory, viewPath.Location);

                    //Okay fine, make sure that the folder already exists
                    if (!Directory.Exists(viewPath.Location))
                        continue;

                    string directory = Path.Combine(viewPath.Location);

                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    string previousLibraryPath = ImageStorageAccess.GetFullValidName(viewPath.Directory);
                    // The match is a substring test on each container's stored database location.
                    var matchingDocContainers = oldViewIndexAndDocContainers
                        .Where(x => x.Value.DatabaseLocation.Contains(previousLibraryPath)).ToArray();

                    var previousViewJson = matchingDocContainers.FirstOrDefault().Value?.DatabaseLocation;

                    if (string.IsNullOrEmpty(previousViewJson))
                    {
                        Log.Warning($"Library file {previousLibraryPath} could not be found.");
                        continue;
                    }

                    // Nothing to move when the file name is unchanged and the row still uses the
                    // default library folder.
                    if (previousViewJson == newViewJson &&
                        viewPath.Location == ImageStorageAccess.GetDefaultLibraryPath())
                        continue;

                    // One source file is copied into one target file, overwriting elements that
                    // are already there.
                    CachedElements.SaveDocumentContainerWithImagesInNewJson(matchingDocContainers, new List<string>(1) { previousViewJson }, new List<string>(1) { newViewJson });
                }
                catch (Exception ex)
                {
                    // Only this row is abandoned, and the loop continues with the next view row.
                    _logger.Error(ex, "At file move occured an error.");
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "At updating search library.");

            // Rethrown so that UpdateData's handler or the public MoveViewPath logs the failure as
            // a library update error.
            throw;
        }
    }
}
