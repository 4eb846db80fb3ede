/*
 * Manages the list of shared JSON database files shown in a dialog, with separate family and view
 * entries. The list starts from the central configuration. It grows through the file pickers or an
 * imported settings file, and shrinks through Remove. Before a picked file is listed, it is
 * scanned in parallel for a marker string and checked against the active libraries for a
 * duplicate. Every change goes through Apply, which writes the list back to the central
 * configuration and hands old and new settings to the database manager. In detail-view mode Apply
 * also refreshes the detail elements page in the background.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.FamilyStudio.Persistence.DB;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;
using Alreto.Revit.FamilyStudio.Services.SharedSettingsFile;
using Alreto.Revit.FamilyStudio.Services.StorageManager;
using Alreto.Revit.FamilyStudio.ViewModels.DetailElements;
using Alreto.Revit.FamilyStudio.Views.Controls;
using Alreto.Revit.FamilyStudio.Views.Pages;
using Ookii.Dialogs.Wpf;
using Serilog;

namespace Alreto.Revit.FamilyStudio.ViewModels
{
    internal class DatabaseSharedViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Raw substrings searched for in a picked file's text. Finding one is what marks the file
        /// as holding families or views, and no JSON parsing is done.
        /// </summary>
        private const string FamiliesJsonMark = "FamilyTypes";
        private const string ViewsJsonMark = "DetailViewModels"; 
        /// <summary>
        /// Open-file dialog filter that offers JSON files first and text files second.
        /// </summary>
        private const string ViewsAndFamiliesFilter = "Json files (*.JSON)|*.JSON|txt files (*.txt)|*.txt";
        
        /// <summary>
        /// Working copy of the shared entries. Apply turns it into the saved configuration, so it
        /// must hold every entry that should survive a save.
        /// </summary>
        private ObservableCollection<SharedDatabaseItemModel> definedPaths;
        private SharedDatabaseItemModel selectedDefinedPath;
        private ProgressViewModel progressVM;

        public ObservableCollection<SharedDatabaseItemModel> DefinedPaths
        {
            get => definedPaths;
            set
            {
                this.SetProperty(ref definedPaths, value, nameof(DefinedPaths));
            }
        }

        public SharedDatabaseItemModel SelectedDefinedPath
        {
            get => selectedDefinedPath;
            set
            {
                this.SetProperty(ref selectedDefinedPath, value, nameof(SelectedDefinedPath));
            }
        }

        public ProgressViewModel ProgressVM
        {
            get => progressVM;
            set
            {
                this.SetProperty(ref progressVM, value, nameof(ProgressVM));
            }
        }

        public ICommand CloseCommand { get; set; }

        public ICommand RemoveCommand { get; set; }

        public ICommand AddCommand { get; set; }

        public ICommand AddViewsCommand { get; set; }

        private readonly IConfigurationManager _configurationManager;
        private readonly IDatabaseManager<(List<IFamily> families, List<IFamily> groups, List<IFamily> views), object> _databaseManager;
        private readonly SharedSettingService _sharedSettingService; 
        private ICommand _importSharedSettingCommand;
        private ICommand _exportSharedSettingCommand;
        /// <summary>
        /// Each command is created on first access and then reused.
        /// </summary>
        public ICommand ImportSharedSettingCommand => _importSharedSettingCommand ?? (_importSharedSettingCommand = new RelayCommand(ImportSharedSetting));
        public ICommand ExportSharedSettingCommand => _exportSharedSettingCommand ?? (_exportSharedSettingCommand = new RelayCommand(ExportSharedSetting));



        public DatabaseSharedViewModel(string title, IConfigurationManager configurationManager,
            IDatabaseManager<(List<IFamily> families, List<IFamily> groups, List<IFamily> views), object> databaseManager, SharedSettingService sharedSettingService) : base(title)
        {
            DefinedPaths = new ObservableCollection<SharedDatabaseItemModel>();
            _sharedSettingService = sharedSettingService;
            // Can execute only when the list is non-empty and an item is selected. The command
            // parameter itself is not checked here, and Remove deletes whatever item it is passed.
            RemoveCommand = new RelayCommand<SharedDatabaseItemModel>(Remove, si => DefinedPaths != null && DefinedPaths.Count > 0 && SelectedDefinedPath != null);
            CloseCommand = new RelayCommand<IDialogWindow>(CloseWindow);
            AddCommand = new RelayCommand(AddFamilies);
            AddViewsCommand = new RelayCommand(AddViews);

            _configurationManager = configurationManager;
            _databaseManager = databaseManager;

            // Starts as a determinate progress display labelled for adding families.
            ProgressVM = new ProgressViewModel()
            {
                IsIndeterminate = false,
                Text = "Adding Families:"
            };
            // Runs last, after the configuration manager is assigned, because it reads through
            // that manager.
            InitializePaths();
        }

        private void CloseWindow(IDialogWindow dialogWindow)
        {
            // Closes with a Yes result whatever the list holds, since each change was already
            // saved by Apply.
            CloseDialogWithResult(dialogWindow, DialogResults.Yes);
        }

        /// <summary>
        /// After the import, merges the configuration's paths into the list and then saves the
        /// merged list back through Apply.
        /// </summary>
        private async void ImportSharedSetting()
        {
            await _sharedSettingService.ImportFromCfgAsync();
            InitializePaths();
            Apply();
        }
        private async void ExportSharedSetting()
        {
            await _sharedSettingService.ExportToCfgAsync();
        }

        private void InitializePaths()
        {
            var sharedDatabasePaths = _configurationManager.ReadFromCentralConfiguration(isReadAll: true).SharedDatabasePaths;

            // Merges rather than replaces: a path is added only when no listed item has the same
            // Path and Type. Calling this again after an import therefore keeps existing rows and
            // appends new ones, and the same path can appear once as a family and once as a view.
            foreach (var path in sharedDatabasePaths.Distinct())
            {
                if (DefinedPaths.Any(x => x.Path == path.Path && x.Type == path.Type))
                    continue;
                DefinedPaths.Add(path);
            }
        }

        private bool DetectedAvailableViewsInJson(string fullName)
        {
            return DetectedAvailableJson(fullName, ViewsJsonMark);
        }
        private bool DetectedAvailableFamiliesInJson(string fullName)
        {
            return DetectedAvailableJson(fullName, FamiliesJsonMark);
        }

        /// <summary>
        /// Returns true when typeMark appears anywhere in the file's text. For an empty file, or
        /// when nothing is found, it shows a warning titled for views or families and returns
        /// false.
        /// </summary>
        private bool DetectedAvailableJson(string filePath, string typeMark)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            string caption;
            if (fileInfo.Length == 0)
            {
                caption = typeMark == ViewsJsonMark ? "Could Not Add Views" : "Could Not Add Families";
                NotifyAboutInability("Selected Json file is empty", caption);
                return false;
            }

            bool isTypeMarkDetected = false;
            // Splits the file into one byte range per processor. For example, 1003 bytes on 8
            // processors gives chunkSize 125, chunks 0 to 6 cover bytes 0 to 875, and the last
            // chunk runs from 875 to 1003, taking the remainder. A file shorter than the processor
            // count gives chunkSize 0, so only the last chunk, from 0 to the file's length, reads
            // anything.
            int numberOfChunks = Environment.ProcessorCount;
            long fileSize = new FileInfo(filePath).Length;
            long chunkSize = fileSize / numberOfChunks;
            bool found = false;

            // Each chunk is read through its own stream. As soon as one chunk reports a match,
            // Stop keeps further iterations from starting and the result is true.
            Parallel.For(0, numberOfChunks, (i, state) =>
            {
                long start = i * chunkSize;
                long end = (i == numberOfChunks - 1) ? fileSize : (i + 1) * chunkSize;

                found = ReadChunk(filePath, typeMark, start, end);
                if (found)
                {
                    isTypeMarkDetected = true;
                    state.Stop();
                }
            });

            if (isTypeMarkDetected)
            {
                return true;
            }

            string type = typeMark == ViewsJsonMark ? "views" : "families";
            caption = typeMark == ViewsJsonMark ? "Could Not Add Views" : "Could Not Add Families";
            NotifyAboutInability(
                $"We could not add {type} because no {type} were found in this file:\r\n{filePath}\r\nPlease try selecting another file that contains {type}.\r\nIf there are {type} in the file you selected, we are very interested in how this issue occurred. Please contact support@vendor.example and someone will help resolve this issue.", caption);
            return false;
        }

        /// <summary>
        /// Scans from byte start while the stream position is below end, reading 4096 characters at
        /// a time into a rolling buffer. Any I/O error is logged and counts as not found.
        /// </summary>
        private static bool ReadChunk(string filePath, string keyword, long start, long end)
        {
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
                {
                    fs.Seek(start, SeekOrigin.Begin);
                    StringBuilder buffer = new StringBuilder();
                    char[] bufferChars = new char[4096];
                    int charsRead;

                    while (fs.Position < end && (charsRead = sr.Read(bufferChars, 0, bufferChars.Length)) > 0)
                    {
                        buffer.Append(bufferChars, 0, charsRead);

                        if (buffer.ToString().Contains(keyword))
                        {
                            return true;
                        }

                        // Keep only the last part of the string in case the keyword spans multiple chunks
                        if (buffer.Length > keyword.Length)
                        {
                            // Leaves the last keyword.Length - 1 characters. With FamilyTypes (11
                            // characters), a 4096-character buffer drops 4086 and keeps 10, too
                            // few to match alone but enough to join with the next read.
                            buffer.Remove(0, buffer.Length - keyword.Length + 1);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while reading chunk");
            }

            return false;
        }

        /// <summary>
        /// Shows the message as a warning box with an OK button, and is used for both the
        /// empty-file case and the no-marker case.
        /// </summary>
        private void NotifyAboutInability(string message, string title)
        {
            MessageBoxDisplay.ShowSync(message, title, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 500);
        }

        /// <summary>
        /// Returns true, after telling the user, only when the file's name matches a shared file
        /// already in an active library. A null name returns false.
        /// </summary>
        private async Task<bool> IsActivePathDuplicateExist(string fileFullName, bool isViews)
        {
            try
            {
                if (fileFullName == null)
                {
                    return false;
                }

                string fileName = Path.GetFileName(fileFullName);
                // Brings the name to its prefixed form before the lookup. For example, lib.json
                // becomes Families_lib.json for families, while Views_lib.json is left as is for
                // views.
                string prefix = isViews ? "Views_" : "Families_";
                
                if (!fileName.StartsWith(prefix))
                {
                    fileName = $"{prefix}{fileName}";
                }
                
                KeyValuePair<string, string> duplicateInfo = isViews
                    ? await ValidateJsonStorage.CompareSharedPathToActivePathOnDuplicateViews(
                        fileName)
                    : await ValidateJsonStorage.CompareSharedPathToActivePathOnDuplicateFamilies(
                        fileName);
                // An empty key means no duplicate was found, so the caller may add the file.
                if (string.IsNullOrEmpty(duplicateInfo.Key))
                {
                    return false;
                }
                string checkPath = duplicateInfo.Key;
                // The value names the library shown to the user as the place where the file was
                // found.
                string duplicateFileName = duplicateInfo.Value;
                MessageBoxDisplay.ShowSync(
                    $"The folder you selected cannot be added because the folder was found in a search library you have added.\r\nThe shared folder you selected was:\r\n  {fileFullName}\r\nThe search library where this folder was found is:\r\n  {duplicateFileName}\\\r\nIf you want to add the folder you selected, you will need to remove that search library first.\r\n\r\nNeed help? Please contact us at support@vendor.example and we will help you.",
                    "Library Update", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 700);
                return true;
            }
            catch (Exception e)
            {
                // A failed check is written to the console and treated as no duplicate, so the
                // file is still added.
                Console.WriteLine(e);
                return false;
            }
        }

        /// <summary>
        /// Lets the user pick one or more files and lists each one that contains the views marker
        /// and is not already in an active library. It then saves through Apply, even when nothing
        /// was added.
        /// </summary>
        private async void AddViews()
        {
            VistaOpenFileDialog dialog = new VistaOpenFileDialog()
            {
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = ViewsAndFamiliesFilter,
                FilterIndex = 0
            };
            dialog.ShowDialog();

            // When no file is chosen, the method returns before anything is changed or saved.
            if (dialog.FileNames == null || !dialog.FileNames.Any())
                return;

            foreach (string fileFullName in dialog.FileNames)
            {
                if (!DetectedAvailableViewsInJson(fileFullName))
                {
                    continue;
                }

                if (await IsActivePathDuplicateExist(fileFullName, true))
                {
                    continue;
                }

                DefinedPaths.Add(new SharedDatabaseItemModel()
                {
                    Path = fileFullName,
                    Type = ItemModeTypeEnum.View
                });
            }

            Apply();
        }

        /// <summary>
        /// Follows the same flow as AddViews, but checks for the families marker and lists entries
        /// as Family.
        /// </summary>
        private async void AddFamilies()
        {
            VistaOpenFileDialog dialog = new VistaOpenFileDialog()
            {
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = ViewsAndFamiliesFilter,
                FilterIndex = 0
            };
            dialog.ShowDialog();

            if (dialog.FileNames == null || !dialog.FileNames.Any())
                return;

            foreach (string fileFullName in dialog.FileNames)
            {
                if (!DetectedAvailableFamiliesInJson(fileFullName))
                {
                    continue;
                }
                
                if (await IsActivePathDuplicateExist(fileFullName, false))
                {
                    continue;
                }

                DefinedPaths.Add(new SharedDatabaseItemModel()
                {
                    Path = fileFullName,
                    Type = ItemModeTypeEnum.Family
                });
            }


            Apply();
        }

        /// <summary>
        /// Removes the item and saves at once through Apply.
        /// </summary>
        private void Remove(SharedDatabaseItemModel sharedDatabaseItemModel)
        {
            DefinedPaths.Remove(sharedDatabaseItemModel);
            Apply();
        }

        /// <summary>
        /// Saves the current list as the new configuration and keeps the directory paths from the
        /// stored one. It then passes the old and new versions to the database manager so that it
        /// can act on the difference.
        /// </summary>
        private void Apply()
        {
            var oldConfiguration = _configurationManager.ReadFromCentralConfiguration(isReadAll: true);
            var newConfiguration = new Configuration()
            {
                DirectoryPaths = oldConfiguration.DirectoryPaths,
                SharedDatabasePaths =
                    DefinedPaths.Select(item => new SharedDatabaseItemModel() { Type = item.Type, Path = item.Path })
                        .ToList()
            };
            _configurationManager.SaveToCentralConfiguration(newConfiguration);
            _databaseManager.UpdateFileDatabase(oldConfiguration, newConfiguration, null, null);
            // In detail-view mode the detail page is refreshed on a thread-pool task that is not
            // awaited, so Apply returns before the refresh finishes.
            if (MainViewModel.IsDetailViewMode)
                Task.Run(UpdateDetails).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes the detail elements page from the host, updates its path and reloads its models.
        /// It then queues the name filter and the hint message on the page's dispatcher so they run
        /// on its UI thread, and any failure is logged.
        /// </summary>
        private async Task UpdateDetails()
        {
            try
            {
                DetailElementsPage detailElementsPage = Host.Instance.GetService<DetailElementsPage>();

                DetailElementViewModel detailViewModel = detailElementsPage.ViewModel;
                detailViewModel.UpdatePath(false);
                await detailViewModel.RefreshModels(true, default, null, true, default).ConfigureAwait(true);
                detailElementsPage.Dispatcher.BeginInvoke(new Action(() =>
                {
                    detailViewModel.FilterByName().ConfigureAwait(true);
                    detailViewModel.SetHintMessage();
                }));
            }
            catch (Exception e)
            {
                Log.Error(e, "Can't update details from shared library view");
            }
        }
    }
}
