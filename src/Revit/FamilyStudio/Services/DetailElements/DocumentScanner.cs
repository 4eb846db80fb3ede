/*
 * Builds the list of Revit files and shared library paths that detail views are gathered from,
 * using two text files in the per-version app-data folder. The constructor sets the static paths
 * of those files, so all instances share them and the static members depend on an instance having
 * been created. ScanPathsFromConfigurationFolderFile starts from the open document, adds the Revit
 * files found in each configured View directory or in one given directory, and drops files saved
 * by a newer Revit. The shared-database file holds a JSON list of typed paths:
 * GetSharedPathFromConfigureFile filters it by mode, and
 * GetCacheJsonFileFromSharedPathConfigureFile turns the View paths into at most one cache entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Alreto.Common.RevitAPI;
using Alreto.Revit.FamilyStudio.Helpers;
using Alreto.Revit.FamilyStudio.Models.Cached;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.PluginsInfo;
using Newtonsoft.Json;
using Serilog;
using Formatting = Newtonsoft.Json.Formatting;
using ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling;

namespace Alreto.Revit.FamilyStudio.Services.DetailElements;

/// <summary>
/// Class DocumentScanner.
/// </summary>
public class DocumentScanner
{
    /// <summary>
    /// Static, and reassigned by every constructor call from RevitCentral's Revit version at that
    /// time.
    /// </summary>
    private static string? _filePathForDirectories;
    private static string? _filePathForDb;
    private static string? _directoryPath;

    public HashSet<string>? PathToSearch { get; set; }
    public bool IsInitialize { get; set; }
    public DocumentScanner()
    {
        _directoryPath = PluginsInfo.PluginsInfo.GetAlretoFamilyAppDataFolderPath(RevitCentral.Data.RevitVersion);
        _filePathForDirectories = Path.Combine(_directoryPath, @"Central-FamilyConfig.txt");
        _filePathForDb = Path.Combine(_directoryPath, @"CentralDB-FamilyConfig.txt");
    }

    /// <summary>
    /// Scans the paths from file.
    /// </summary>
    /// <returns>List&lt;System.String&gt;.</returns>
    public Task<List<string>> ScanPathsFromConfigurationFolderFile(DirectoryPath? specificDirectoryPath)
    {
        // When a directory is given, only that directory is scanned; otherwise the open document's
        // own path comes first in the list.
        List<string> paths = specificDirectoryPath != null 
            ? new List<string>()
            : new List<string> { RevitCentral.Data.Doc.PathName };

        // Without the directory config file the method returns at once, so even a given directory
        // is not scanned.
        if (string.IsNullOrEmpty(_filePathForDirectories) || !File.Exists(_filePathForDirectories))
        {
            return Task.FromResult(paths);
        }

        // Configured entries are read in View mode only.
        var directoryPaths = specificDirectoryPath != null
            ? new List<DirectoryPath>(1) { specificDirectoryPath }
            : GetPathFromConfigureFile(_filePathForDirectories, ItemModeTypeEnum.View).ToList();

        directoryPaths.ForEach(directoryPath =>
        {
            string[] pathsFromExistingDirectory = new DirectoryInfo(directoryPath.Directory).GetRvtItemsPaths();
            paths.AddRange(pathsFromExistingDirectory);
        });

        // The version filter applies only when RevitCentral's version string is a whole number;
        // otherwise every collected path is returned.
        if (int.TryParse(RevitCentral.Data.RevitVersion, out int integerRevitVersion))
        {
            paths = paths.Where(x =>
            {
                try
                {
                    // The open document is kept without reading its file info.
                    if (x == RevitCentral.Data.Doc.PathName) return true;
                    // BasicFileInfo gives the file's saved format. A non-numeric format is kept,
                    // and a newer one is dropped; for example, running version 23 keeps formats 22
                    // and 23 and drops 24.
                    return !int.TryParse(BasicFileInfo.Extract(x).Format, out int docVersion) ||
                           docVersion <= integerRevitVersion;
                }
                catch (Exception e)
                {
                    // A file that cannot be read is logged and left out instead of failing the
                    // whole scan.
                    Log.Error(e, "Error while iterating paths");
                    return false;
                }
            }).ToList();
        }

        return Task.FromResult(paths);
    }

    /// <summary>
    /// Gets the paths from congiguration file.
    /// </summary>
    /// <param name="itemModeType">Type of the item mode.</param>
    /// <returns>IEnumerable&lt;DirectoryPath&gt;.</returns>
    public static IEnumerable<DirectoryPath> GetPathFromConfigureFileByType(ItemModeTypeEnum itemModeType)
    {
        // Uses the directory config path set by the constructor; before any instance exists it is
        // null, and then, as without a config file, the set is empty.
        return GetPathFromConfigureFile(_filePathForDirectories, itemModeType);
    }

    /// <summary>
    /// Gets the path from configure file.
    /// </summary>
    /// <param name="configurationFilePath">The configuration file path.</param>
    /// <param name="itemModeType">Type of the item mode.</param>
    /// <returns>IEnumerable&lt;DirectoryPath&gt;.</returns>
    private static IEnumerable<DirectoryPath> GetPathFromConfigureFile(string configurationFilePath, ItemModeTypeEnum itemModeType)
    {
        // Lines are "directory$location$mode$hashes". Lines whose directory no longer exists are
        // skipped; only four-part lines are kept, and a non-numeric hash entry throws out of this
        // method. No config file yet, as on a fresh install, gives an empty set.
        var paths = new HashSet<DirectoryPath>();
        if (!File.Exists(configurationFilePath)) return paths;

        using StreamReader file = new StreamReader(configurationFilePath);
        string? curLine;

        while ((curLine = file.ReadLine()) != null)
        {
            string[] parts = curLine.Split('$');
            // An empty line splits into one empty part, fails this check and is skipped.
            if (!Directory.Exists(parts[0])) continue;
            // Lines with any other part count are taken as Family mode, and the length check below
            // keeps them out in every mode.
            ItemModeTypeEnum modeType = parts.Length == 4 ? parts[2].ToEnum<ItemModeTypeEnum>() : ItemModeTypeEnum.Family;

            if (modeType == itemModeType)
            {
                if (parts.Length == 4)
                {
                    // The hash part is split on commas with empty pieces skipped, so a trailing
                    // comma or an empty fourth part gives no error.
                    paths.Add(new DirectoryPath(modeType)
                    {
                        Directory = parts[0],
                        Location = parts[1],
                        FamilyNamesAndDateHashes = parts.Length == 4 
                            ? parts[3].Split(',').Where(x => !string.IsNullOrEmpty(x)).Select(int.Parse).ToArray()
                            : Array.Empty<int>()
                    });
                }
            }
        }
        file.Close();

        return paths;
    }

    /// <summary>
    /// Gets the cache json file from shared path configure file.
    /// </summary>
    public async Task<ICollection<CacheJsonFile>> GetCacheJsonFileFromSharedPathConfigureFile()
    {
        ICollection<CacheJsonFile> resultCollection = new List<CacheJsonFile>();
        // A missing shared-database file gives an empty collection.
        if (!File.Exists(_filePathForDb))
        {
            return resultCollection;
        }

        using var reader = new StreamReader(_filePathForDb);
        // This text is used only in the error log; GetSharedPathFromConfigureFile reads the paths
        // from the file again.
        var json = await reader.ReadToEndAsync();
        try
        {
            // Uses the default View mode. A single result is added and a null one is skipped, so
            // the collection holds zero or one entry.
            var cache = await CachedElements.ExtractFromPaths((await GetSharedPathFromConfigureFile()).ToList());
            if (cache is not null)
            {
                resultCollection.Add(cache);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, $"Error while deserialize shared library path {json}");
        }

        reader.Close();
        return resultCollection;
    }

    /// <summary>
    /// Gets the shared path from file.
    /// </summary>
    /// <returns>IEnumerable&lt;System.String&gt;.</returns>
    public static async Task<IEnumerable<string>> GetSharedPathFromConfigureFile(ItemModeTypeEnum itemModeTypeEnum = ItemModeTypeEnum.View)
    {
        // Before any instance exists the path is null, File.Exists returns false, and the result
        // is empty.
        if (!File.Exists(_filePathForDb))
        {
            return Array.Empty<string>();
        }

        using var reader = new StreamReader(_filePathForDb);
        var json = await reader.ReadToEndAsync();
        try
        {
            // The file must be a JSON array of SharedDatabaseItemModel; malformed JSON is logged
            // with its text and gives an empty result.
            var data = JsonConvert.DeserializeObject<ICollection<SharedDatabaseItemModel>>(json,
                new JsonSerializerSettings
                {
                    Formatting = Formatting.Indented,
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                });
            if (data is not null)
            {
                // Keeps only entries of the requested mode; with the default View mode, for
                // example, Family entries are skipped. The query runs when the caller enumerates
                // it, over the already deserialized list.
                return data.Where(x => x.Type == itemModeTypeEnum).Select(w=>w.Path);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, $"Error while deserialize shared library path {json}");
        }
        finally
        {
            reader.Close();
        }

        return Array.Empty<string>();
    }
}
