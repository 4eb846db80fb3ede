/*
 * Implements the family repository over JSON catalogue files, one for each configured search
 * directory plus any shared catalogue files. Writable catalogues are keyed by search directory and
 * shared ones by their file path. A third set records search directories whose catalogue exists
 * but failed to load. InitializeCollection fills all three from the central configuration. After
 * that, Get and GetAll search writable catalogues before shared ones, while Insert, Replace,
 * Remove and Move write only to writable catalogues.
 */
using Autodesk.Revit.UI;
using Alreto.Common.RevitAPI;
using Alreto.Common.RevitAPI.Extensions;
using Alreto.Common.RevitExtender.Alreto.Common.RevitAPI.Extensions;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Persistence.AbstractDB;
using Alreto.Revit.PluginsInfo;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Alreto.Revit.FamilyStudio.Persistence.DB
{
    internal class JSONContext : IRepository<IFamily, int>
    {
        private readonly Dictionary<string, JSONCollection> _collection = new Dictionary<string, JSONCollection>();
        private readonly Dictionary<string, JSONCollection> _readOnlyCollection = new Dictionary<string, JSONCollection>();
        // Search directories whose catalogue file exists but could not be read at the start.
        private readonly HashSet<string> _unreadCollection = new HashSet<string>();

        private readonly IConfigurationManager _configurationManager;
        public const string FamiliesJsonLibraryPrefix = "Families_";

        private readonly string JSONPath;

        public JSONContext(IConfigurationManager configManager)
        {
            _configurationManager = configManager;
            // Catalogue files go in a per-Revit-version app data folder unless a search directory
            // names its own location.
            JSONPath = PluginsInfo.PluginsInfo.GetAlretoFamilyAppDataFolderPath(RevitCentral.Data.RevitVersion);
        }

        public void Remove(DirectoryPath removedPath)
        {
            // Forgets the catalogue in memory and clears any unread mark, but does not delete the
            // JSON file on disk.
            _collection.Remove(removedPath.Directory);
            _unreadCollection.Remove(removedPath.Directory);
        }

        public void RemoveReadOnly(string removedPath)
        {
            _readOnlyCollection.Remove(removedPath);
        }

        public void Move(DirectoryPath path)
        {
            if (!_collection.TryGetValue(path.Directory, out JSONCollection collection))
                return;

            // Only a writable catalogue can move. The file name is still derived from the
            // directory, while the folder changes to the new location.
            collection.Move(GetJSONFilePath(path.Directory, path.Location));
        }

        public IFamily Get(int id)
        {
            // The int id is widened to long so it can be compared with the stored Id.
            return Get(f => (f.Id.Equals(id)));
        }

        public IFamily Get(System.Predicate<IFamily> predicate)
        {
            // Writable catalogues are searched before shared ones. Among several catalogues of the
            // same kind, the match found first depends on dictionary enumeration order.
            foreach (var item in _collection.Values)
            {
                var family = item.Families
                                    .FirstOrDefault(f => predicate(f));
                if (family != null)
                    return family;
            }

            foreach (var item in _readOnlyCollection.Values)
            {
                var family = item.Families
                                    .FirstOrDefault(f => predicate(f));
                if (family != null)
                    return family;
            }

            return null;
        }

        public List<IFamily> GetAll()
        {
            if (_collection is null || _readOnlyCollection is null
                || _collection.Count + _readOnlyCollection.Count == 0
            )
                return new List<IFamily>();

            List<IFamily> result = new List<IFamily>();
            foreach (var item in _collection.Values)
            {
                // The result is a new list, but it holds the same family objects that the
                // catalogues store.
                result.AddRange(item.Families);
            }
            foreach (var item in _readOnlyCollection.Values)
            {
                result.AddRange(item.Families);
            }

            return result;
        }

        public List<IFamily> GetAll(DirectoryPath path)
        {
            if (_collection is null || _readOnlyCollection is null
                || _collection.Count + _readOnlyCollection.Count == 0
            )
                return new List<IFamily>();

            // Returns the catalogue's own list, not a copy, so changes made by the caller alter
            // the stored catalogue in memory.
            if (_collection.TryGetValue(path.Directory, out var jsonCollection))
                return jsonCollection.Families;

            if (_readOnlyCollection.TryGetValue(path.Directory, out var readonlyCollection))
                return readonlyCollection.Families;

            return new List<IFamily>();
        }

        /// <summary>
        /// The first insert for a directory creates its file; later ones append to the existing
        /// collection. A catalogue that could not be read is never created afresh, so its stored
        /// families are not lost.
        /// </summary>
        public void Insert(IEnumerable<IFamily> item, DirectoryPath path)
        {
            if (!item.Any())
                return;

            var createItem = new List<IFamily>();

            // Copying first materializes the enumerable once. When the directory is marked unread,
            // the families are discarded without any error.
            createItem.AddRange(item);

            if (_collection.TryGetValue(path.Directory, out var jsonCollection))
            {
                jsonCollection.Insert(createItem);
            }
            else if (!_unreadCollection.Contains(path.Directory))
            {
                jsonCollection = new JSONCollection(GetJSONFilePath(path.Directory, path.Location));
                jsonCollection.Create(createItem);

                _collection.Add(path.Directory, jsonCollection);
            }
        }

        public void Replace(IEnumerable<IFamily> item, DirectoryPath path)
        {
            if (item.Count() == 0)
                return;

            // Replacing needs an existing writable catalogue; otherwise the families are ignored.
            if (!_collection.TryGetValue(path.Directory, out var jsonCollection))
                return;

            jsonCollection.Replace(item.ToList());
        }

        public void Remove(IEnumerable<IFamily> items, DirectoryPath path)
        {
            if (_collection is null || _collection.Count == 0)
                return;

            if (!_collection.TryGetValue(path.Directory, out var jsonCollection))
                return;

            jsonCollection.Remove(items.ToList());
        }

        public void InitializeCollection(IProgressReporter reportProgress = null)
        {
            // An empty configuration loads nothing, so every lookup stays empty until Insert
            // creates catalogues.
            var config = _configurationManager.ReadFromCentralConfiguration(false);

            if (config.IsEmpty())
                return;

            foreach (var path in config.DirectoryPaths)
            {
                AddCollectionToDictionary(path, reportProgress);
            }

            foreach (var sharedDatabase in config.SharedDatabasePaths)
            {
                AddReadOnlyCollectionToDictionary(sharedDatabase.Path, reportProgress);
            }
        }

        public void AddReadOnly(string path)
        {
            AddReadOnlyCollectionToDictionary(path);
        }

        private void AddCollectionToDictionary(DirectoryPath familySearchDirectorypath, IProgressReporter reportProgress = null)
        {
            var jsonFilePath = GetJSONFilePath(familySearchDirectorypath.Directory, familySearchDirectorypath.Location);

            // A missing file is not marked unread, so a later Insert can create it from scratch.
            if (!File.Exists(jsonFilePath))
                return;

            var collection = new JSONCollection(jsonFilePath);

            // A failed load registers nothing, as for shared catalogues, and is recorded so that
            // Insert never rewrites the unread file from an empty list.
            if (!collection.Load())
            {
                _unreadCollection.Add(familySearchDirectorypath.Directory);
                return;
            }

            // Dictionary.Add throws ArgumentException if this directory is already registered, so
            // initialization should run only once per context.
            _collection.Add(familySearchDirectorypath.Directory, collection);
        }

        private void AddReadOnlyCollectionToDictionary(string filePath, IProgressReporter reportProgress = null)
        {
            var collection = new JSONCollection(filePath);

            if (!File.Exists(filePath))
                return;

            if (!collection.Load())
                return;

            foreach (var family in collection.Families)
            {
                // Marks every family loaded from a shared catalogue as SharedSource.
                family.SharedSource = true;
            }

            // A path that is already present keeps its first collection, and the newly loaded one
            // is discarded.
            if (!_readOnlyCollection.ContainsKey(filePath))
                _readOnlyCollection.Add(filePath, collection);
        }

        private string GetJSONFilePath(string familySearchDirectorypath, string jsonPath)
        {
            // A null location falls back to the app data folder chosen in the constructor.
            return Path.Combine((jsonPath ?? JSONPath), GetJsonFamilyCacheFileName(familySearchDirectorypath));
        }

        public static string GetJsonFamilyCacheFileName(string familySearchDirectoryPath)
        {
            // Directory separators become '-' and colons become '_', so C:\Families\Doors gives
            // Families_C_-Families-Doors.JSON. Path.Combine with one argument returns it
            // unchanged.
            return Path.Combine(FamiliesJsonLibraryPrefix + familySearchDirectoryPath.Replace(Path.DirectorySeparatorChar, '-').Replace(':', '_') + ".JSON");
        }
    }
}
