/*
 * Stores and loads document containers and their detail views as JSON library files, with one file
 * per configured library path, all guarded by one process-wide lock. Reads go through
 * ExtractAllDetailElements, which first creates any missing library files as empty ones, then
 * merges every file into a single CacheJsonFile in which the first file to hold a hash key keeps
 * it. Writes locate the library that already holds the container's hash, or fall back to the
 * container's own DatabaseLocation, add the container, and rewrite that whole file. Library files
 * whose version is below the active database version, or that fail to deserialize, are reported in
 * a dialog and renamed with an "_old" suffix once the user confirms. Other code locates containers
 * by a hash of document title plus path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Alreto.Common.RevitAPI;
using Alreto.Revit.FamilyStudio.Helpers;
using Alreto.Revit.FamilyStudio.Models.Cached;
using Alreto.Revit.FamilyStudio.Models.DetailElements;
using Alreto.Revit.FamilyStudio.Models.DetailElements.Contractors;
using Alreto.Revit.FamilyStudio.Models.Documents;
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.FamilyStudio.Views.Controls;
using Newtonsoft.Json;
using Serilog;
using MessageBox = Alreto.Revit.FamilyStudio.Views.Controls.MessageBoxDisplay;

namespace Alreto.Revit.FamilyStudio.Services.DetailElements
{
    /// <summary>
    /// Helper for cached elements
    /// </summary>
    public static class CachedElements
    {
        /// <summary>
        /// Files whose stored DatabaseVersion is lower than this value are treated as outdated and
        /// queued for renaming; every newly built CacheJsonFile is stamped with it.
        /// </summary>
        private const int ActiveDatabaseVersion = 2;
        /// <summary>
        /// Serializes every read and write of a library file within this process, so a save cannot
        /// truncate a file while a load is reading it.
        /// </summary>
        private static readonly object FileLock = new object();
        /// <summary>
        /// Suffix inserted into the name of an outdated library file when it is renamed, as in
        /// "views.json_old357.json".
        /// </summary>
        private const string Deprecated = "_old";

        /// <summary>
        /// Save document container
        /// </summary>
        /// <param name="documentContainer">document container item</param>
        /// <param name="carrySavedTags">false when the container's views were edited and carry their own tags</param>
        public static async Task SaveDocumentContainer(DocumentContainer documentContainer, bool carrySavedTags = true)
        {
            // Failures are logged and swallowed, so callers cannot tell from the returned task
            // whether the save succeeded.
            try
            {
                // Loads every configured library keyed by its path, so the file that already holds
                // this container can be rewritten in place.
                var jsonCacheBasedFiles = ExtractJsonCollectionFromPaths();
                // The key is the hash of the title concatenated with the path, which is the same
                // scheme the GetDocumentContainer lookups use; a container saved with one title or
                // path cannot be found under another.
                var hash = HashGenerator.FromString(documentContainer.TitleName + documentContainer.Path);
                // FirstOrDefault over a dictionary yields a default KeyValuePair whose Key and
                // Value are both null when no library holds the hash, and the next check relies on
                // that.
                var selectedJsonBasedFile = jsonCacheBasedFiles
                    .FirstOrDefault(x => x.Value.HashAndDocumentContainers.ContainsKey(hash));
                var databaseLocation = documentContainer.DatabaseLocation;
                if (selectedJsonBasedFile.Value == null || selectedJsonBasedFile.Key == null)
                {
                    // When the container is in no library yet, its own DatabaseLocation is read on
                    // its own, giving an empty file if that library is empty, and the result is
                    // written back to that same path.
                    var selectedValue = await ExtractFromPaths(new List<string>(1) {databaseLocation});
                    selectedJsonBasedFile = new KeyValuePair<string, CacheJsonFile>(databaseLocation, selectedValue);
                }

                var cacheJsonFile = selectedJsonBasedFile.Value;
                // Adds or replaces the container under its hash; carrySavedTags is passed on
                // unchanged, and the update methods pass false because the views they supply carry
                // their own tags.
                cacheJsonFile.AddDocumentContainer(documentContainer, carrySavedTags);
                cacheJsonFile.LastModifiedStamp = DateTime.Now.ToUniversalTime();
                // Rewrites only the one library file that was selected; the other libraries are
                // left untouched.
                UpdateDetailElements(cacheJsonFile, new List<string> {selectedJsonBasedFile.Key});
                Log.Information($"Success {nameof(SaveDocumentContainer)} {documentContainer.TitleName} with {documentContainer.DetailViewModels.Count}");
            }
            catch (Exception e)
            {
                Log.Error(e, "Error on CachedElements");
            }
        }

        /// <summary>
        /// Replaces one cached view inside its owning container and saves that container; entities
        /// that are not DetailViewModel instances are ignored.
        /// </summary>
        public static async Task UpdateDetailEntity(IDetailEntity detailEntity)
        {
            try
            {
                var detailViewModel = detailEntity as DetailViewModel;
                if (detailViewModel != null)
                {
                    // Looks up the owner by its hash id, which reloads and merges every library
                    // from disk first.
                    var viewsDocumentContainer = await GetDocumentContainer(detailViewModel.DocumentOwnerId);
                    if (viewsDocumentContainer != null)
                    {
                        var cachedViewModel = viewsDocumentContainer.DetailViewModels.FirstOrDefault(x =>
                            x.HashId == detailViewModel.HashId);
                        // IndexOf returns -1 when no cached view has the same HashId; the view is
                        // then not added, but the container is still saved unchanged.
                        var viewIndex = viewsDocumentContainer.DetailViewModels.IndexOf(cachedViewModel);
                        if (viewIndex != -1)
                            viewsDocumentContainer.DetailViewModels[viewIndex] = detailViewModel;
                        // Passes false so that the tags carried by the edited view are kept rather
                        // than replaced by previously saved ones.
                        await SaveDocumentContainer(viewsDocumentContainer, false);
                        Serilog.Log.Information("Success UpdateDetailEntities");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error on CachedElements");
            }
        }

        /// <summary>
        /// Replaces the whole view list of one container with the given entities; the owner is
        /// taken from the first entity only, so all entities are expected to belong to the same
        /// document.
        /// </summary>
        public static async Task UpdateDetailEntities(IEnumerable<IDetailEntity> detailEntitiesSource)
        {
            try
            {
                // Cast throws InvalidCastException as soon as any entity is not a DetailViewModel;
                // the catch below logs it and nothing is saved.
                var detailEntities = detailEntitiesSource.Cast<DetailViewModel>().ToList();
                // An empty sequence does nothing, so it cannot be used to clear a container's
                // views.
                if (detailEntities.Any())
                {
                    var firstElement = detailEntities.First();
                    var documentContainer = await GetDocumentContainer(firstElement.DocumentOwnerId);
                    if (documentContainer != null)
                    {
                        // Views missing from the incoming list are dropped from the container,
                        // because the list is replaced and not merged.
                        documentContainer.DetailViewModels = detailEntities;
                        await SaveDocumentContainer(documentContainer, false);
                        Log.Information("Success UpdateDetailEntities");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error on CachedElements");
            }
        }

        /// <summary>
        /// Deletes the image file of each view in the container from disk; the container object and
        /// its view list are not changed.
        /// </summary>
        public static void RemoveImageFiles(DocumentContainer documentContainer)
        {
            
            try
            {
                documentContainer.DetailViewModels.ForEach(documentContainerDetailViewModel =>
                {
                    // Each image has its own try block, so one failed delete does not stop the
                    // remaining images.
                    try
                    {
                        // File.Exists returns false for null or empty paths, so views without an
                        // image are skipped.
                        if (File.Exists(documentContainerDetailViewModel.Image))
                        {
                            File.Delete(documentContainerDetailViewModel.Image);
                        }
                    }
                    catch (IOException)
                    { }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error on CachedElements");
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error on CachedElements");
            }
        }

        /// <summary>
        /// Opens the folder that contains the given file in the shell, so the user can look into
        /// why a library file could not be read.
        /// </summary>
        private static void OpenExplorer(string fullFileName)
        {
            try
            {
                var directory = Path.GetDirectoryName(fullFileName);
                if (directory != null && Directory.Exists(directory))
                {
                    // UseShellExecute with a directory as FileName makes the shell open the folder
                    // itself rather than start a program.
                    var processStartInfo = new ProcessStartInfo
                    {
                        FileName = directory,
                        UseShellExecute = true,
                        Verb = "open"
                    };
                    Process.Start(processStartInfo);
                }
                else
                {
                    // The missing-folder warning is shown without waiting for the user, so this
                    // method returns right away.
                    MessageBox.ShowAsync($"Directory {directory} isn't exists", "Warning", MessageBoxButton.OK,
                        MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly,
                        MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Cant open explorer"); 
            }
        }

        /// <summary>
        /// Moves the given containers out of the default library into a new library file, at the
        /// first of jsonNewPaths, together with their image files.
        /// </summary>
        public static void SaveDocumentContainerWithImagesInNewJson(KeyValuePair<int, DocumentContainer>[] containersRelatesToFolder, List<string> jsonOldPaths, List<string> jsonNewPaths)
        {
            // Returns without doing anything if any of the three inputs is empty.
            if (!jsonOldPaths.Any() || !jsonNewPaths.Any() || !containersRelatesToFolder.Any())
                return;
            var jsonNewPath = jsonNewPaths.First();
            var newValues =
                containersRelatesToFolder.ToDictionary(pair => pair.Key, pair => pair.Value);

            var newDictionaryDocumentContainers = new Dictionary<int, DocumentContainer>();

            // Collects the file names of images that exist at their current path before those
            // paths are rewritten below; only these names are moved later.
            var imagesNames = new List<string>();
            foreach (var newValue in newValues)
            {
                var documentContainer = newValue.Value;
                // Sets the new library as the container's DatabaseLocation first, because the
                // image folder below is derived from it.
                documentContainer.DatabaseLocation = jsonNewPath;
                imagesNames.AddRange(documentContainer.DetailViewModels.Where(y=> File.Exists(y.Image)).Select(x => Path.GetFileName(x.Image)).ToArray());
                var documentContainerDetailViewModelsExportedImagesPath = new List<DetailViewModel>();
                foreach (var detailViewModelDocumentContainer in documentContainer.DetailViewModels)
                {
                    // Points each image at the ExportedImages folder next to the new library, for
                    // example a DatabaseLocation of D:\Lib\views.json and an image C:\Img\a.png
                    // give D:\Lib\ExportedImages\a.png; this is done even for images that did not
                    // exist.
                    detailViewModelDocumentContainer.Image = Path.Combine(
                        Path.GetDirectoryName(documentContainer.DatabaseLocation),
                        "ExportedImages", Path.GetFileName(detailViewModelDocumentContainer.Image));
                    documentContainerDetailViewModelsExportedImagesPath.Add(detailViewModelDocumentContainer);
                }

                documentContainer.DetailViewModels = documentContainerDetailViewModelsExportedImagesPath;
                newDictionaryDocumentContainers[newValue.Key] = documentContainer;
            }

            // The new library holds only the moved containers, under their original hash keys,
            // stamped with the active version.
            var cacheJsonFile = new CacheJsonFile()
            {
                DatabaseVersion = ActiveDatabaseVersion,
                LastModifiedStamp = DateTime.Now.ToUniversalTime(),
                HashAndDocumentContainers = newDictionaryDocumentContainers
            };
            // Order of steps: image files are moved first, then the containers are removed from
            // the default library, and only then is the new library written.
            MoveContainerImages(containersRelatesToFolder, imagesNames.ToArray());
            RemoveContainersFromBaseJson(containersRelatesToFolder);
            // Writes the same content to every path in jsonNewPaths, not only to the first one.
            UpdateDetailElements(cacheJsonFile, jsonNewPaths);
        }

        /// <summary>
        /// For each container, ensures an ExportedImages folder exists next to its DatabaseLocation
        /// and moves the named image files into it from the default image library folder.
        /// </summary>
        private static void MoveContainerImages(KeyValuePair<int, DocumentContainer>[] containersRelatesToFolder,
            string[] imageNamesToCopy)
        {
            foreach (var pair in containersRelatesToFolder)
            {
                try
                {
                    // Each container has its own try block, so a failure for one is logged and the
                    // others are still processed.
                    var documentContainer = pair.Value;
                    var defaultImagesPath = ImageStorageAccess.GetDefaultImageLibraryPath();
                    var exportedImagesPath = Path.Combine(Path.GetDirectoryName(documentContainer.DatabaseLocation),
                        "ExportedImages");
                    if (!Directory.Exists(exportedImagesPath))
                    {
                        Directory.CreateDirectory(exportedImagesPath);
                    }

                    // If the default image folder does not exist, nothing is moved, although the
                    // target folder has already been created.
                    if (Directory.Exists(defaultImagesPath))
                    { 
                        FileUtils.MoveFiles(defaultImagesPath, exportedImagesPath, imageNamesToCopy);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error on CachedElements with move container images");
                }
            }
        }

        /// <summary>
        /// Removes the given hash keys from the default library JSON and rewrites that file; keys
        /// that are not present are ignored by Dictionary.Remove.
        /// </summary>
        private static async Task RemoveContainersFromBaseJson(IEnumerable<KeyValuePair<int, DocumentContainer>> containersRelatesToFolder)
        {
            var baseJsonPath = new List<string> {ImageStorageAccess.GetDefaultLibraryJsonFullName()};
            // ExtractFromPaths starts from an empty container and merges the file into it, so an
            // empty default library simply yields an empty dictionary.
            var baseJsonFile = await ExtractFromPaths(baseJsonPath);
            foreach (var pair in containersRelatesToFolder)
            {
                baseJsonFile.HashAndDocumentContainers.Remove(pair.Key);
            }

            UpdateDetailElements(baseJsonFile, baseJsonPath);
        }

        /// <summary>
        /// Reads one library file under the file lock and adds its containers to the given
        /// CacheJsonFile; outdated or unreadable files are added to deletePaths for the caller to
        /// rename.
        /// </summary>
        private static void HandleAllPaths(string path, List<string> deletePaths, CacheJsonFile cacheJsonFile)
        {
            try
            {
                lock (FileLock)
                {
                    using (var inputStream = new StreamReader(path))
                    {
                        var json = inputStream.ReadToEnd();
                        CacheJsonFile deserializeElements = null;
                        // Empty content, which is what IsExistingFile produces for a newly created
                        // library, is read as an empty library at the active version and is not
                        // flagged.
                        if (string.IsNullOrEmpty(json))
                        {
                            deserializeElements =
                                new CacheJsonFile()
                                {
                                    DatabaseVersion = ActiveDatabaseVersion,
                                    LastModifiedStamp = DateTime.Now.ToUniversalTime(),
                                    HashAndDocumentContainers = new Dictionary<int, DocumentContainer>()
                                };
                        }
                        else
                        {
                            try
                            {
                                deserializeElements = JsonConvert.DeserializeObject<CacheJsonFile>(json,
                                    new JsonSerializerSettings()
                                        {Formatting = Formatting.Indented, ReferenceLoopHandling = ReferenceLoopHandling.Ignore});
                                // A file at an older version is flagged for renaming here, but its
                                // containers are still merged into the result below.
                                if (deserializeElements != null)
                                {
                                    if (deserializeElements.DatabaseVersion < ActiveDatabaseVersion)
                                        deletePaths.Add(path);
                                }
                                else
                                {
                                    // DeserializeObject returns null for JSON such as "null"; such
                                    // a file is flagged and contributes nothing.
                                    deletePaths.Add(path);
                                }
                            }
                            catch (FileNotFoundException)
                            {
                                //skipped
                            }
                            catch (Exception)
                            {
                                // Any other parse failure flags the file; deserializeElements
                                // stays null, so nothing from it is merged.
                                deletePaths.Add(path);
                            }
                        }

                        inputStream.DiscardBufferedData();
                        inputStream.Close();
                        if (deserializeElements == null)
                            return;
                        if (cacheJsonFile == null)
                        {
                            cacheJsonFile = deserializeElements;
                        }
                        else
                        {
                            // Only keys not already present are taken, so when two libraries hold
                            // the same hash the file read earlier keeps its container.
                            var newDocumentContainers = deserializeElements.HashAndDocumentContainers
                                .Where(c => !cacheJsonFile.HashAndDocumentContainers.ContainsKey(c.Key));
                            // Rebuilds the dictionary and assigns it back to the shared object, so
                            // the caller's CacheJsonFile sees the merged entries.
                            cacheJsonFile.HashAndDocumentContainers = cacheJsonFile.HashAndDocumentContainers
                                .Concat(newDocumentContainers).ToDictionary(x => x.Key, x => x.Value);
                        }
                    }
                }
            }
            catch (FileNotFoundException ex)
            {
                // Blocks until the user answers; Yes opens the file's folder in the shell, and the
                // file is then skipped either way.
                if (MessageBox.ShowSync($"The following library file could not be found: {path}." +
                    $"\n Here are some possible reasons why this occurred:" +
                    $"\n 1) The file is open by another program such as an editor. If it is open, please close it and try your search again." +
                    $"\n 2) The file has been deleted, You can try to restored the deleted file if you have a backup of it." +
                    $"\n 3) The file has been renamed, You can rename the file to the file name above." +
                    $"\n 4) The file has been moved to another location. You can try to locate the file and move it back to the file path above." +
                    $"\n Otherwise, you will need to remove the library from the added shared libraries." +
                    $"\n Would you like to open the file path in Explorer and try to resolve the reasons above?", "Warning",
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes,
                    MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information,
                    AlretoMessageBoxOptions.OkCancel, 500) ==  MessageBoxResult.Yes)
                {
                    OpenExplorer(path);
                }

                Log.Information(ex, "Cant find file in the path " + path);
            }
            catch (IOException ex)
            {
                if (MessageBox.ShowSync($"The following library file could not be accessed: {path}." +
                                $"\n Here are some possible reasons why this occurred:" +
                                $"\n 1) The file is open by another program such as an editor. If it is open, please close it and try your search again." +
                                $"\n 2) The file has been deleted, You can try to restored the deleted file if you have a backup of it." +
                                $"\n 3) The file has been renamed, You can rename the file to the file name above." +
                                $"\n 4) The file has been moved to another location. You can try to locate the file and move it back to the file path above." +
                                $"\n Otherwise, you will need to remove the library from the added shared libraries." +
                                $"\n Would you like to open the file path in Explorer and try to resolve the reasons above?",
                                "Warning", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes,
                                MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information,
                                AlretoMessageBoxOptions.OkCancel, 500) ==  MessageBoxResult.Yes)
                {
                    OpenExplorer(path);
                }

                Log.Information(ex, "Cant get access to path " + path);
            }
            catch (UnauthorizedAccessException ex)
            {
                MessageBox.ShowSync($"Unfortunately, we cannot access the library file located on the path: {path}.\nPlease check if this file has been opened in another program and check your permissions for this file.", "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.Yes,
                    MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information,
                    AlretoMessageBoxOptions.OkCancel, 500);
                Log.Information(ex, "Cant get access to path " + path);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error on CachedElements");
            }
        }

        /// <summary>
        /// Extract json file and deserialize to CacheJsonFile
        /// </summary>
        public static async Task<CacheJsonFile> ExtractFromPaths(List<string> jsonCacheDetailsPaths)
        {
            // The merge target starts empty and is never null, so an empty path list returns an
            // empty library at the active version.
            var cacheJsonFile = new CacheJsonFile()
            {
                DatabaseVersion = ActiveDatabaseVersion,
                LastModifiedStamp = DateTime.Now.ToUniversalTime(),
                HashAndDocumentContainers = new Dictionary<int, DocumentContainer>()
            };
            var deletePaths = new List<string>();
            jsonCacheDetailsPaths.ForEach(path => HandleAllPaths(path, deletePaths, cacheJsonFile));
            
            // When nothing was flagged, no dialog is shown.
            if (!deletePaths.Any())
                return cacheJsonFile;
            // Joins the flagged paths into one comma-separated list for the dialog, for example
            // "a.json, b.json".
            var library = deletePaths.Aggregate((x, y) => x + ", " + y);
            // If the user closes the dialog with anything other than OK, the files keep their
            // names and the merged result is still returned.
            if (MessageBox.ShowSync($"A view library that appears to be from an earlier version and could " +
                                $"create instability or errors if used was detected. The suspect view library: {library} will be renamed to by adding “_old” to the " +
                                $"end of the filename but will remain in the same file path. Please contact us if you need help " +
                                $"with this library at support@vendor.example.", "Warning",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK,
                                MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information,
                                AlretoMessageBoxOptions.OkCancel, 500) != MessageBoxResult.OK)
                return cacheJsonFile;
            try
            {
                deletePaths.ForEach(fullFileName =>
                {
                    try
                    {
                        if (!File.Exists(fullFileName))
                            return;
                        var path = Path.GetDirectoryName(fullFileName);
                        if (path == null)
                            return;
                        var fileName = Path.GetFileName(fullFileName);
                        // The suffix is seconds plus milliseconds, not a timestamp: at 12.345 s it
                        // is 12 + 345 = 357, giving "views.json_old357.json".
                        var seconds = DateTime.Now.Second + DateTime.Now.Millisecond;
                        var npath = Path.Combine(path, fileName + Deprecated + seconds + ".json");
                        // File.Move throws if the target name already exists; the catch logs it
                        // and that file keeps its name.
                        File.Move(fullFileName, npath);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error on Move");
                    }
                });
            }
            catch 
            {
                //skipped
            }
         

            return cacheJsonFile;
        }

        /// <summary>
        /// Loads every configured library into a dictionary keyed by its path, which
        /// SaveDocumentContainer uses to find which file to rewrite; unlike ExtractFromPaths, files
        /// are kept separate and not merged.
        /// </summary>
        private static Dictionary<string, CacheJsonFile> ExtractJsonCollectionFromPaths()
        {
            Dictionary<string,CacheJsonFile> cacheJsonFiles = new Dictionary<string, CacheJsonFile>();
            var deletePaths = new List<string>();
            var jsonCacheDetailsPaths = GetProperJsonPaths();
            jsonCacheDetailsPaths.ForEach(path =>
            {
                try
                {
                    lock (FileLock)
                    {
                        using (var inputStream = new StreamReader(path))
                        {
                            var json = inputStream.ReadToEnd();
                            CacheJsonFile deserializeElements = null;
                            if (string.IsNullOrEmpty(json))
                            {
                                deserializeElements =
                                    new CacheJsonFile()
                                    {
                                        DatabaseVersion = ActiveDatabaseVersion,
                                        LastModifiedStamp = DateTime.Now.ToUniversalTime(),
                                        HashAndDocumentContainers = new Dictionary<int, DocumentContainer>()
                                    };
                            }
                            else
                            {
                                try
                                {
                                    deserializeElements = JsonConvert.DeserializeObject<CacheJsonFile>(json,
                                        new JsonSerializerSettings() { Formatting = Formatting.Indented, ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
                                    if (deserializeElements != null)
                                    {
                                        // Unlike HandleAllPaths, an outdated file is dropped from
                                        // the result here as well as being flagged, so a save can
                                        // never target it.
                                        if (deserializeElements.DatabaseVersion < ActiveDatabaseVersion)
                                        {
                                            deserializeElements = null;
                                            deletePaths.Add(path);
                                        }
                                    }
                                    else
                                    {
                                        deletePaths.Add(path);
                                    }
                                }
                                catch (FileNotFoundException)
                                {
                                    //skipped
                                }
                                catch (Exception)
                                {
                                    deletePaths.Add(path);
                                }
                            }

                            inputStream.DiscardBufferedData();
                            inputStream.Close();
                            if (deserializeElements == null)
                                return;
                            // A path listed twice only keeps the entry read last.
                            cacheJsonFiles[path] = deserializeElements;
                        }
                    }
                }
                catch (FileNotFoundException ex)
                {
                    if (MessageBox.ShowSync($"The following library file could not be found: {path}." +
                                            $"\n Here are some possible reasons why this occurred:" +
                                            $"\n 1) The file is open by another program such as an editor. If it is open, please close it and try your search again." +
                                            $"\n 2) The file has been deleted, You can try to restored the deleted file if you have a backup of it." +
                                            $"\n 3) The file has been renamed, You can rename the file to the file name above." +
                                            $"\n 4) The file has been moved to another location. You can try to locate the file and move it back to the file path above." +
                                            $"\n Otherwise, you will need to remove the library from the added shared libraries." +
                                            $"\n Would you like to open the file path in Explorer and try to resolve the reasons above?", "Warning",
                                            MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes,
                                            MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information,
                                            AlretoMessageBoxOptions.OkCancel, 500) == MessageBoxResult.Yes)
                    {
                        OpenExplorer(path);
                    }

                    Log.Information(ex, "Cant find file in the path " + path);
                }
                catch (IOException ex)
                {
                    if (MessageBox.ShowSync($"The following library file could not be accessed: {path}." +
                                            $"\n Here are some possible reasons why this occurred:" +
                                            $"\n 1) The file is open by another program such as an editor. If it is open, please close it and try your search again." +
                                            $"\n 2) The file has been deleted, You can try to restored the deleted file if you have a backup of it." +
                                            $"\n 3) The file has been renamed, You can rename the file to the file name above." +
                                            $"\n 4) The file has been moved to another location. You can try to locate the file and move it back to the file path above." +
                                            $"\n Otherwise, you will need to remove the library from the added shared libraries." +
                                            $"\n Would you like to open the file path in Explorer and try to resolve the reasons above?", "Warning",
                                            MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes,
                                            MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information,
                                            AlretoMessageBoxOptions.OkCancel, 500) == MessageBoxResult.Yes)
                    {
                        OpenExplorer(path);
                    }

                    Log.Information(ex, "Cant get access to path " + path);
                }
                catch (UnauthorizedAccessException ex)
                {
                    // Here the access warning is shown without waiting, so the remaining paths are
                    // read while it is still open.
                    MessageBox.ShowAsync($"Unfortunately, we cannot access the shared library file located on the path: {path}.\nPlease check if this file has been opened in another program and check your permissions for this file.", "Warning",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.Yes,
                        MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information,
                        AlretoMessageBoxOptions.OkCancel);
                    Log.Information(ex, "Cant get access to path " + path);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error on CachedElements");
                }
            });

            if (!deletePaths.Any())
                return cacheJsonFiles;

            var library = deletePaths.Aggregate((x, y) => x + ", " + y);
            if (MessageBox.ShowSync($"A view library that appears to be from an earlier version and could " +
                                    $"create instability or errors if used was detected. The suspect view library: {library} will be renamed to by adding “_old” to the " +
                                    $"end of the filename but will remain in the same file path. Please contact us if you need help " +
                                    $"with this library at support@vendor.example.", "Warning",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK,
                                    MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information,
                                    AlretoMessageBoxOptions.OkCancel, 500) != MessageBoxResult.OK)
                return cacheJsonFiles;
            try
            {
                deletePaths.ForEach(fullFileName =>
                {
                    try
                    {
                        if (!File.Exists(fullFileName))
                            return;
                        var path = Path.GetDirectoryName(fullFileName);
                        if (path == null)
                            return;
                        var fileName = Path.GetFileName(fullFileName);
                        var seconds = DateTime.Now.Second + DateTime.Now.Millisecond;
                        var npath = Path.Combine(path, fileName + Deprecated + seconds + ".json");
                        File.Move(fullFileName, npath);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error on Move");
                    }
                });
            }
            catch
            {
                //skipped
            }

            // When no library could be loaded, the default library path is added with an empty
            // file, so the dictionary returned is never empty.
            if (!cacheJsonFiles.Any()) // init
            {
                cacheJsonFiles[ImageStorageAccess.GetDefaultLibraryJsonFullName()] = new CacheJsonFile()
                {
                    DatabaseVersion = ActiveDatabaseVersion,
                    LastModifiedStamp = DateTime.Now.ToUniversalTime(),
                    HashAndDocumentContainers = new Dictionary<int, DocumentContainer>()
                };
            }
            return cacheJsonFiles;
        }

        /// <summary>
        /// Returns the configured library JSON paths; passing null leaves the choice of
        /// configuration to ImageStorageAccess.
        /// </summary>
        private static List<string> GetProperJsonPaths(Configuration configuration = null)
        {
            return ImageStorageAccess.GetAllViewsLibraryPaths(configuration);
        }

        /// <summary>
        /// extract all details
        /// </summary>
        public static async Task<CacheJsonFile> ExtractAllDetailElements(Configuration configuration = null)
        {
            try
            {
                var jsonCacheDetailsPaths = GetProperJsonPaths(configuration);
                // Creates any missing library files as empty ones before reading, so the merge
                // sees them as empty libraries rather than failing with FileNotFoundException;
                // this step uses the default configuration even when one was passed.
                IsExistingFile();
                var cacheJsonFile = await ExtractFromPaths(jsonCacheDetailsPaths);
                if (cacheJsonFile == null)
                {
                    Log.Information("Failed to extract CacheJsonFile");
                    return new CacheJsonFile()
                    {
                        DatabaseVersion = ActiveDatabaseVersion,
                        LastModifiedStamp = DateTime.Now.ToUniversalTime(),
                        HashAndDocumentContainers = new Dictionary<int, DocumentContainer>()
                    };
                }
                // Logs the comma-joined titles and the count; the Any check is needed because
                // Aggregate throws on an empty sequence.
                Log.Information(cacheJsonFile.HashAndDocumentContainers.Any()? $"Fetch {cacheJsonFile?.HashAndDocumentContainers.Select(x=>x.Value.TitleName).Aggregate((x,y)=>x+","+y)} : {cacheJsonFile?.HashAndDocumentContainers.Count}" : "No elements Fetches");
                return cacheJsonFile;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed with error to extract CacheJsonFile");
            }

            return new CacheJsonFile()
            {
                DatabaseVersion = ActiveDatabaseVersion,
                LastModifiedStamp = DateTime.Now.ToUniversalTime(),
                HashAndDocumentContainers = new Dictionary<int, DocumentContainer>()
            };
        }

        /// <summary>
        /// Attempt to get DocumentContainer in files 
        /// </summary>
        public static async Task<DocumentContainer> GetCurrentDocumentContainer()
        {
            try
            {
                // Uses the document's local path from RetrieveLocalPath, so the same document
                // opened from another location produces a different key.
                var hashTitle = HashGenerator.FromString(RevitCentral.Data.Doc.Title +
                                                         DocumentExtension.RetrieveLocalPath(RevitCentral.Data.Doc));
                // Reloads every library from disk on each call, so the result reflects the latest
                // saved state rather than any cached copy.
                var documentContainers = await ExtractAllDetailElements();
                var documentContainer = documentContainers.HashAndDocumentContainers.TryGetValue(hashTitle, out var y) ? y : null;
                if (documentContainer == null)
                {
                    Log.Warning($"Extracted document container is null with name {RevitCentral.Data.Doc.Title}");
                }
                return documentContainer;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while attempt to determine document container from existing");
                return null;
            }
        }

        /// <summary>
        /// Looks up a container by title and path; a null path is treated as empty, so the key
        /// becomes the hash of the title alone.
        /// </summary>
        public static async Task<DocumentContainer> GetDocumentContainer(string documentTitle, string pathFile)
        {
            try
            {
                if (pathFile == null)
                    pathFile = string.Empty;
                // The key hashes the plain concatenation, so title "ab" with path "c" gives the
                // same key as title "a" with path "bc".
                var hashTitle = HashGenerator.FromString(documentTitle + pathFile);
                var documentContainers = await ExtractAllDetailElements();
                var documentContainer = documentContainers.HashAndDocumentContainers.TryGetValue(hashTitle, out var y) ? y : null;
                if (documentContainer == null)
                {
                    Log.Warning($"Extracted document container is null with name {documentTitle}");
                }
                return documentContainer;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while attempt to determine document container from existing");
                return null;
            }
        }

        /// <summary>
        /// Looks up a container by an already computed hash, such as a view's DocumentOwnerId,
        /// after reloading all libraries; returns null when it is absent or on error.
        /// </summary>
        public static async Task<DocumentContainer> GetDocumentContainer(int hashTitle)
        {
            try
            {
                var documentContainers = await ExtractAllDetailElements();
                var documentContainer = documentContainers.HashAndDocumentContainers.TryGetValue(hashTitle, out var y) ? y : null;
                if (documentContainer == null)
                {
                    Log.Warning($"Extracted document container is null with id {hashTitle}");

                }

                return documentContainer;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while attempt to determine document container from existing");
                return null;
            }
        }

        /// <summary>
        /// Serializes the whole CacheJsonFile and overwrites each given path with it; returns true
        /// even when single writes fail, because those errors are caught and logged per path.
        /// </summary>
        private static bool UpdateDetailElements(CacheJsonFile cacheJsonFile, List<string> jsonCacheDetailsPaths)
        {
            try
            {
                // Each path is handled on its own, so a failed write to one file does not stop the
                // rest.
                jsonCacheDetailsPaths.ForEach(path =>
                {
                    try
                    {
                        // Serializing before taking the lock keeps the time spent holding the file
                        // lock short.
                        var json = JsonConvert.SerializeObject(cacheJsonFile, Formatting.Indented,
                            new JsonSerializerSettings() {ReferenceLoopHandling = ReferenceLoopHandling.Ignore});
                        lock (FileLock)
                        {
                            // The file is emptied first, so if the write below fails the library
                            // is left empty rather than holding its old content.
                            File.WriteAllText(path, string.Empty);
                            using (var sw = new StreamWriter(path))
                            {
                                sw.Write(json);
                                sw.Close();
                            }
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        Log.Error(ex, "We can't get access to file");
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "We can't get access to file");
                    }
                });
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error on CachedElements");
                return false;
            }
        }

        /// <summary>
        /// Creates an empty file for every configured library path that does not exist yet; readers
        /// treat empty content as an empty library.
        /// </summary>
        private static void IsExistingFile()
        {
            var pathsToCreateFile = GetProperJsonPaths().Where(path => !File.Exists(path)).ToList();
            if (!pathsToCreateFile.Any())
                return;
            // File.Create returns an open stream; disposing it right away releases the file so the
            // readers can open it.
            pathsToCreateFile.ForEach(path => File.Create(path).Dispose());
        }

        /// <summary>
        /// Reports whether childPath is parentPath itself or lies inside it, comparing full paths
        /// without case and with trailing separators removed.
        /// </summary>
        public static bool IsSubfolder(string parentPath, string childPath)
        {
            var parent = Path.GetFullPath(parentPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var child = Path.GetFullPath(childPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // Appending a separator before the prefix test stops sibling folders from matching:
            // with parent C:\Lib, the child C:\Lib\Sub matches, but C:\Lib2 does not.
            return child.Equals(parent, StringComparison.OrdinalIgnoreCase) ||
                   child.StartsWith(parent + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
    }
}
