/*
 * Brings the family repository in line with folder configuration changes and with the scanner's
 * latest results. The scan has to run before UpdateSearchDirectoryDatabase reads
 * FamilyScanner.ScannedFamilies and FamilyScanner.Paths. UpdateSearchDirectoryDatabase first moves
 * and removes stored folders. It then loads and inserts new files, deletes stored entries whose
 * files are gone, and loads and replaces modified files, checking for cancellation after each
 * batch or deletion. UpdateDatabase is the shared exit: it raises DatabaseUpdatedEvent and merges
 * in families affected by folder moves and removals. UpdateFileDatabase handles shared paths on
 * their own, by toggling read-only entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Alreto.Common.RevitExtender;
using Alreto.Common.WPFEssentials.Cancellation;
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Persistence.AbstractDB;
using Alreto.Revit.FamilyStudio.Services;
using Serilog;

namespace Alreto.Revit.FamilyStudio.Persistence.DB
{
    /// <summary>
    /// Reconciles the stored family catalogue with folder configuration changes and the latest
    /// scan; the tuple holds added, removed and edited families in that order.
    /// </summary>
    internal class FamilyDatabaseManager
        : IDatabaseManager<(List<IFamily> addedFamilies, List<IFamily> removedFamilies, List<IFamily> editedFamilies), object>
    {
        private readonly ILogger _logger;

        public FamilyDatabaseManager(IFamilyScanner familyScanner, IFamilyFileLoader familyFileLoader
            , IConfigurationManager configurationManager, ILogger logger
            , IRepository<IFamily, int> repository)
        {
            FamilyScanner = familyScanner;
            _logger = logger;
            Repository = repository;
            FamilyLoader = familyFileLoader;
            ConfigurationManager = configurationManager;
        }

        /// <summary>
        /// Not raised when UpdateSearchDirectoryDatabase finds nothing to do; UpdateFileDatabase
        /// raises it with empty arguments.
        /// </summary>
        public event EventHandler<DBChangedEventArgs> DatabaseUpdatedEvent;
        public IFamilyScanner FamilyScanner { get; set; }
        public IRepository<IFamily, int> Repository { get; set; }
        public IConfigurationManager ConfigurationManager { get; set; }
        public IFamilyFileLoader FamilyLoader { get; set; }
        public List<string> FamilyPaths { get; set; } = new List<string>();

        /// <summary>
        /// backupPath, progressReporter and cancellationService are passed on to
        /// FamilyLoader.GetFamilies; cancellationService is also polled here between steps.
        /// </summary>
        public GenericDoableOperationResult<(List<IFamily> addedFamilies, List<IFamily> removedFamilies,
            List<IFamily> editedFamilies)> UpdateSearchDirectoryDatabase(Configuration oldConfiguration,
                Configuration newConfiguration,
                IProgressReporter progressReporter = null,
                ICancellationService cancellationService = null, string backupPath = "")
        {
            // Read from the central configuration rather than newConfiguration, and used only to
            // find the DirectoryPath entry for an added or edited group's root folder.
            var paths = ConfigurationManager.ReadFromCentralConfiguration().DirectoryPaths
                .Where(dp => dp.ItemModeType == ItemModeTypeEnum.Family)
                .ToList();

            List<IFamily> currentFamilies;

            // Added directories are discarded; new folders contribute families only through the
            // scan results.
            var (removedPaths, _, editPaths) = ConfigurationManager.CompareDirectoryPaths(oldConfiguration,
                newConfiguration);

            removedPaths = removedPaths.Where(d => d.ItemModeType == ItemModeTypeEnum.Family).ToList();
            editPaths = editPaths.Where(d => d.ItemModeType == ItemModeTypeEnum.Family).ToList();

            // Taken before Move and Remove run, so the two FromPaths lists below match families by
            // the directory stored before the folder changes.
            currentFamilies = Repository.GetAll();

            // Move items whose parent folder has been moved and change the paths in db
            foreach (var editPath in editPaths) Repository.Move(editPath);
            // Delete items whose parent folder has been deleted
            foreach (var removedPath in removedPaths) Repository.Remove(removedPath);

            // Re-read after the folder changes, so families already dropped with their folder are
            // not counted again as removed files.
            var refreshedCurrentFamilies = Repository.GetAll();

            // Files with ToBeIncluded false are skipped here and in the edited list.
            var addedScannedFamilies = FamilyScanner.ScannedFamilies.Where(f => !f.AlreadyExists && f.ToBeIncluded).ToList();

            var editedScannedFamilies = FamilyScanner.ScannedFamilies
                .Where(f => f.AlreadyExists && f.Modified && f.ToBeIncluded)
                .ToList();

            // A stored family counts as removed only when it sits in a scanned root, is not from a
            // shared source and has no scanned entry with the same name and path. A scanned entry
            // with ToBeIncluded false still counts as present. Example: stored "Door" at root A
            // with no file left under A is removed; a stored family under an unscanned root B is
            // kept.
            var removedStoredFamilies =
                refreshedCurrentFamilies.Where(currentFam =>
                    currentFam.DirectoryPath != null
                    && (FamilyScanner.Paths?.Contains(currentFam.DirectoryPath) ?? false) &&
                    currentFam.Path != null
                    && !currentFam.SharedSource
                    && !FamilyScanner.ScannedFamilies.Any(scannedFam =>
                        scannedFam.Name == currentFam.Name && scannedFam.FamilyPath == currentFam.Path)).ToList();

            _logger.Information($"Added paths: {addedScannedFamilies.Count}");
            _logger.Information($"Edited paths: {editedScannedFamilies.Count}");
            _logger.Information($"Removed paths: {removedStoredFamilies.Count}");

            var addedFamilyObjects = new List<IFamily>();
            var editedFamilyObjects = new List<IFamily>();
            var removedFamilyObjects = new List<IFamily>();

            var removedFamilyFromPaths =
                currentFamilies.Where(f => removedPaths.Select(dp => dp.Directory).Any(ds => ds == f.DirectoryPath))
                    .ToList();

            var editedFamilyFromPaths =
                currentFamilies.Where(f => editPaths.Select(dp => dp.Directory).Any(ds => ds == f.DirectoryPath))
                    .ToList();

            // Nothing changed, so the method returns empty lists without raising the event.
            if (addedScannedFamilies.Count + removedStoredFamilies.Count + editedScannedFamilies.Count
                + removedPaths.Count + editPaths.Count == 0)
                return new GenericDoableOperationResult<(List<IFamily> addedFamilies, List<IFamily> removedFamilies,
                    List<IFamily> editedFamilies)>
                {
                    Return = (addedFamilyObjects, removedFamilyObjects, editedFamilyObjects),
                    OperationSucceeded = true
                };

            var allSucceeded = true;
            var exceptionList = new List<Exception>();

            GenericDoableOperationResult<(List<IFamily> addedFamilies, List<IFamily> removedFamilies,
                List<IFamily> editedFamilies)> updateDatabaseResult = null;

            //Process added families
            foreach (var addedFam in addedScannedFamilies.GroupBy(f => f.RootPath))
            {
                // Grouping by root lets each load and its Insert use a single configured
                // DirectoryPath.
                var returnOfAddedFamilies = FamilyLoader.GetFamilies(addedFam.ToList(),
                    progressReporter, cancellationService, backupPath);
                allSucceeded = allSucceeded && returnOfAddedFamilies.OperationSucceeded;

                if (returnOfAddedFamilies.OperationSucceeded)
                {
                    addedFamilyObjects.AddRange(returnOfAddedFamilies.Return);
                    // If the root matches no configured Family directory, the loaded families stay
                    // in the returned added list but are not stored.
                    var dir = paths.FirstOrDefault(fp => fp.Directory == addedFam.Key);
                    if (dir != null) Repository.Insert(returnOfAddedFamilies.Return, dir);
                }
                else
                {
                    // A failed group adds its inner exceptions to exceptionList, and the loop goes
                    // on with the next root.
                    exceptionList.AddRange(returnOfAddedFamilies.Exception.InnerExceptions);
                }

                // On cancellation the removal and edit steps are skipped. UpdateDatabase reports
                // what has been added so far, but the returned lists leave out the folder-derived
                // families that UpdateDatabase adds only to its own result.
                if (!(cancellationService?.IsCancellationRequested() ?? false)) continue;
                {
                    updateDatabaseResult = UpdateDatabase(addedFamilyObjects, editedFamilyObjects, removedFamilyObjects,
                        removedFamilyFromPaths,
                        editedFamilyFromPaths);
                    allSucceeded = allSucceeded && updateDatabaseResult.OperationSucceeded;
                    return new GenericDoableOperationResult<(List<IFamily> addedFamilies, List<IFamily> removedFamilies,
                        List<IFamily> editedFamilies)>
                    {
                        Return = (addedFamilyObjects, removedFamilyObjects, editedFamilyObjects),
                        Exception = new AggregateException(exceptionList),
                        OperationSucceeded = allSucceeded
                    };
                }
            }

            //Proces deleted files
            foreach (var removedFam in removedStoredFamilies)
            {
                // Each deletion is a one-element list, so a cancellation stops between two
                // deletions.
                Repository.Remove(new[] { removedFam }.ToList(), new DirectoryPath(ItemModeTypeEnum.Family)
                    { Directory = removedFam.DirectoryPath });
                removedFamilyObjects.Add(removedFam);

                if (!(cancellationService?.IsCancellationRequested() ?? false)) continue;
                removedFamilyObjects.AddRange(removedFamilyFromPaths);
                // On cancellation the result is the one UpdateDatabase builds, with its removed
                // and edited lists and OperationSucceeded set to true.
                return UpdateDatabase(addedFamilyObjects, editedFamilyObjects, removedStoredFamilies,
                    removedFamilyFromPaths,
                    editedFamilyFromPaths);
            }

            //proccess edited families
            foreach (var editedFam in editedScannedFamilies.GroupBy(f => f.RootPath))
            {
                // Same pattern as the added families, but the repository entries are replaced
                // instead of inserted.
                var returnOfEditedFamilies = FamilyLoader.GetFamilies(editedFam.ToList(),
                    progressReporter, cancellationService, backupPath);

                allSucceeded = allSucceeded && returnOfEditedFamilies.OperationSucceeded;

                if (returnOfEditedFamilies.OperationSucceeded)
                {
                    editedFamilyObjects.AddRange(returnOfEditedFamilies.Return);
                    var dir = paths.FirstOrDefault(fp => fp.Directory == editedFam.Key);
                    if (dir != null) Repository.Replace(returnOfEditedFamilies.Return, dir);
                }
                else
                {
                    exceptionList.AddRange(returnOfEditedFamilies.Exception.InnerExceptions);
                }

                if (!(cancellationService?.IsCancellationRequested() ?? false)) continue;
                updateDatabaseResult = UpdateDatabase(addedFamilyObjects, editedFamilyObjects, removedStoredFamilies,
                    removedFamilyFromPaths,
                    editedFamilyFromPaths);
                allSucceeded = allSucceeded && updateDatabaseResult.OperationSucceeded;

                //Since it is cancelled we are including removedFamilyFromPaths and editedFamilyFromPaths without updating these informations in db
                editedFamilyObjects.AddRange(editedFamilyFromPaths);
                removedFamilyObjects.AddRange(removedFamilyFromPaths);

                return new GenericDoableOperationResult<(List<IFamily> addedFamilies, List<IFamily> removedFamilies,
                    List<IFamily> editedFamilies)>
                {
                    Return = (addedFamilyObjects, removedFamilyObjects, editedFamilyObjects),
                    Exception = new AggregateException(exceptionList),
                    OperationSucceeded = allSucceeded
                };
            }


            // Normal end: the UpdateDatabase result is used only for its success flag. The lists
            // are then extended so the return matches what UpdateDatabase itself returned.
            updateDatabaseResult = UpdateDatabase(addedFamilyObjects, editedFamilyObjects, removedStoredFamilies,
                removedFamilyFromPaths,
                editedFamilyFromPaths);
            allSucceeded = allSucceeded && updateDatabaseResult.OperationSucceeded;

            editedFamilyObjects.AddRange(editedFamilyFromPaths);
            removedFamilyObjects.AddRange(removedFamilyFromPaths);

            return new GenericDoableOperationResult<(List<IFamily> addedFamilies, List<IFamily> removedFamilies,
                List<IFamily> editedFamilies)>
            {
                Return = (addedFamilyObjects, removedFamilyObjects, editedFamilyObjects),
                Exception = new AggregateException(exceptionList),
                OperationSucceeded = allSucceeded
            };
        }

        /// <summary>
        /// Copies the edited and removed lists before adding the folder-derived families, so the
        /// caller's lists stay as they were. Example: 2 reloaded edited families plus 3 from a
        /// moved folder give an editedRF of 5, which is sent as ModifiedFamilies and returned.
        /// </summary>
        private GenericDoableOperationResult<(List<IFamily> addedFamilies, List<IFamily> removedFamilies,
            List<IFamily> editedFamilies)> UpdateDatabase(List<IFamily> addedFamilyObjects,
                List<IFamily> editedFamilyObjects,
                List<IFamily> removedFamilyObjects, List<IFamily> removedFamilyFromPaths,
                List<IFamily> editedFamilyFromPaths)
        {
            //since these parameters(removedFamilyFromPaths and editedFamilyFromPaths) are read from db they are already updated in db, we are just including it in return family list, also triggering the dbchanged event, but not returning to altering function
            var editedRF = new List<IFamily>(editedFamilyObjects);
            editedRF.AddRange(editedFamilyFromPaths);
            var removedRF = new List<IFamily>(removedFamilyObjects);
            removedRF.AddRange(removedFamilyFromPaths);

            // Throws when nothing has subscribed. Modified families include those of moved
            // folders; families from removed folders are not included in the event.
            DatabaseUpdatedEvent.Invoke(this,
                new DBChangedEventArgs
                {
                    AddedFamilies = addedFamilyObjects, RemovedFamilies = removedFamilyObjects,
                    ModifiedFamilies = editedRF
                });

            return new GenericDoableOperationResult<(List<IFamily> addedFamilies, List<IFamily> removedFamilies,
                List<IFamily> editedFamilies)>
            {
                // OperationSucceeded is always true here; the callers combine it with their own
                // flag.
                Return = (addedFamilyObjects, removedRF, editedRF),
                OperationSucceeded = true
            };
        }

        /// <summary>
        /// Family-type shared paths that left the configuration are removed as read-only entries,
        /// and new ones are added; other item types are ignored. The event is raised and success is
        /// returned even when both lists are empty.
        /// </summary>
        public GenericDoableOperationResult<object> UpdateFileDatabase(Configuration oldConfiguration,
            Configuration newConfiguration, IProgressReporter progressReporter = null,
            ICancellationService cancellationService = null)
        {
            var (removedItems, addedItems) = ConfigurationManager.CompareSharedPaths(oldConfiguration,
                newConfiguration);

            foreach (var item in removedItems.Where(x => x.Type == ItemModeTypeEnum.Family))
                Repository.RemoveReadOnly(item.Path);
            foreach (var item in addedItems.Where(x => x.Type == ItemModeTypeEnum.Family))
                Repository.AddReadOnly(item.Path);
            DatabaseUpdatedEvent.Invoke(this, new DBChangedEventArgs());
            return new GenericDoableOperationResult<object> { OperationSucceeded = true };
        }
    }
}
