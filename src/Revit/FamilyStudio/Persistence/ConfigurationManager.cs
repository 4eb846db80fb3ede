/*
 * Keeps the plugin's configuration in two text files inside an app data folder chosen per Revit
 * version: search folders as one '$'-separated line each, and shared libraries as a JSON list.
 * ReadFromCentralConfiguration creates any missing file and then calls Read, which drops folders
 * no longer on disk and, unless all entries are requested, those in View mode.
 * SaveToCentralConfiguration makes sure the folder exists, reads the stored state and then calls
 * Save. CompareDirectoryPaths and CompareSharedPaths split two configurations into deleted and
 * added entries, plus edited entries for folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alreto.Revit.FamilyStudio.Helpers;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.Views.Controls;
using Newtonsoft.Json;
using Serilog;

namespace Alreto.Revit.FamilyStudio.Persistence;

internal class ConfigurationManager : IConfigurationManager
{
    internal const string ConfigurationFileTitleSearchFolder = "Central-FamilyConfig.txt";
    internal const string ConfigurationFileTitleSharedDatabase = "CentralDB-FamilyConfig.txt";

    /// <summary>
    ///     Updated file path <see cref="ConfigurationFileTitleSearchFolder" /> + <see cref="ConfigurationFileTitleSharedDatabase" />
    /// </summary>
    /// <param name="revitDataService"></param>
    public ConfigurationManager(IRevitDataProvidingService revitDataService)
    {
        // The folder depends on the Revit version reported by the service, so each version keeps
        // its own pair of files.
        SettingFileDirectoryPath = PluginsInfo.PluginsInfo.GetAlretoFamilyAppDataFolderPath(revitDataService.GetRevitVersion());

        FilePathForDirectories = Path.Combine(SettingFileDirectoryPath, ConfigurationFileTitleSearchFolder);
        FilePathDatabase = Path.Combine(SettingFileDirectoryPath, ConfigurationFileTitleSharedDatabase);
    }

    /// <summary>
    ///     Path where 2 path of configuration files are saved <see cref="ConfigurationFileTitleSearchFolder" />,
    ///     <see cref="ConfigurationFileTitleSharedDatabase" />.
    /// </summary>
    public string SettingFileDirectoryPath { get; set; }

    /// <summary>
    ///     The path of the file containing the directories.
    /// </summary>
    public string FilePathForDirectories { get; set; }

    /// <summary>
    ///     The path of the file containing the Database.
    /// </summary>
    public string FilePathDatabase { get; set; }

    /// <summary>
    ///     A method used to serialise the config object and write it to the files.
    /// </summary>
    private static void Save(Configuration config, string fileForDirectoryPath, string fileForDBPath)
    {
        // Any I/O or serialisation failure is logged and swallowed, so callers get no signal, and
        // a directories file that was already rewritten stays as written.
        try
        {
            // Each folder becomes one line in the form Directory$Location$Mode$hashes, with the
            // hashes comma-joined, e.g. Dir$Loc$Family$12,34; the mode is written as its enum
            // text, which Read parses back from the third field.
            using (var directoriesWriter = new StreamWriter(fileForDirectoryPath))
            {
                foreach (var dPath in config.DirectoryPaths)
                {
                    var line = string.Format("{0}${1}${2}${3}",
                                             dPath.Directory, dPath.Location, dPath.ItemModeType,
                                             string.Join(",", dPath.FamilyNamesAndDateHashes));
                    directoriesWriter.WriteLine(line);
                }

                directoriesWriter.Close();
            }

            //json data - shared libraries
            var serializedDataForJson = JsonConvert.SerializeObject(config.SharedDatabasePaths, Formatting.Indented,
                                                                    new JsonSerializerSettings()
                                                                    {
                                                                        ReferenceLoopHandling
                                                                            = ReferenceLoopHandling.Ignore
                                                                    });

            // The database file is emptied first and then rewritten with the JSON text of the
            // shared library list.
            File.WriteAllText(fileForDBPath, string.Empty);
            using var databaseWriter = new StreamWriter(fileForDBPath);
            databaseWriter.Write(serializedDataForJson);
            databaseWriter.Flush();
            databaseWriter.Close();
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Error while writing shared library path {config.SharedDatabasePaths}");
        }
    }

    /// <summary>
    /// Opens a StreamReader on each path without checking that the file exists, so both files must
    /// be present; ReadFromCentralConfiguration creates them before calling this.
    /// </summary>
    private Configuration Read(string pathForDirectory, string pathForDB, bool isReadAll)
    {
        var config = new Configuration();

        using (var directoriesReader = new StreamReader(pathForDirectory))
        {
            while (directoriesReader.ReadLine() is { } line)
            {
                var pathValues = line.Split('$');

                // A line whose first field is not an existing folder is dropped; a blank line
                // splits to a single empty field, so it is skipped here too.
                if (!Directory.Exists(pathValues[0]))
                {
                    continue;
                }

                //backwards capability, this attribute was added after a update, or exists items to read from view library.
                var option = pathValues.Length > 2
                    ? EnumUtils.ToEnum<ItemModeTypeEnum>(pathValues[2], ItemModeTypeEnum.View)
                    : ItemModeTypeEnum.Family;

                // A line with fewer than three fields is treated as Family; otherwise the third
                // field is parsed, with View passed as the fallback. Unless isReadAll is set, View
                // entries are left out, so Dir$Loc$View$ is skipped on a default read.
                if (!isReadAll)
                {
                    if (option == ItemModeTypeEnum.View)
                    {
                        continue;
                    }
                }

                // Hashes are read only when the line has exactly four fields, and empty items are
                // dropped: 12,,34 gives [12, 34], and a trailing '$' with nothing after it gives
                // an empty array.
                config.DirectoryPaths.Add(new DirectoryPath(option)
                {
                    Directory = pathValues[0], Location = pathValues[1],
                    FamilyNamesAndDateHashes = pathValues.Length == 4
                        ? (from hash in pathValues[3].Split(',') where !string.IsNullOrEmpty(hash) select int.Parse(hash)).ToArray()
                        : Array.Empty<int>()
                });
            }

            directoriesReader.Close();
        }
        //json data - shared libraries
        using (var databaseReader = new StreamReader(pathForDB))
        {
            var jsonData = databaseReader.ReadToEnd();
            try
            {
                // The database file holds a JSON list of shared library entries; when
                // deserialisation yields null, as it does for an empty file, nothing is added.
                if (JsonConvert.DeserializeObject<List<SharedDatabaseItemModel>>(jsonData, new JsonSerializerSettings()
                {
                    Formatting = Formatting.Indented,
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                }) is { } deserialisedConfig)
                {
                    foreach (var sharedDatabaseItemModel in deserialisedConfig)
                    {
                        config.SharedDatabasePaths.Add(sharedDatabaseItemModel);
                    }
                }
            }
            //Occurs when turn on Alreto Family Studio without shared database path.
            catch (FileNotFoundException)
            {
                // Tells the user about the missing file instead of failing, and the configuration
                // is returned without any shared libraries.
                MessageBoxDisplay.ShowSync($"Cannot find file with shared library in the path: {pathForDB}", "Warning",
                                           System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None,
                                           System.Windows.MessageBoxResult.None,
                                           System.Windows.MessageBoxOptions.DefaultDesktopOnly,
                                           MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel, 500);
            }
            //old version serialise family path only
            catch (Exception ex)
            {
                // Text that is not valid JSON is read in the older format: one path per line. Each
                // line that names an existing file becomes a Family entry and all other lines are
                // ignored; failures inside this fallback are only logged.
                if (jsonData?.Length > 0)
                {
                    Log.Information(ex, $"Detect old path {jsonData} for family only");
                    try
                    {
                        using (var oldFormatReader = new StreamReader(pathForDB))
                        {
                            while (oldFormatReader.ReadLine() is { } line)
                            {
                                if (File.Exists(line))
                                {
                                    config.SharedDatabasePaths.Add(new SharedDatabaseItemModel()
                                        { Type = ItemModeTypeEnum.Family, Path = line });
                                }
                            }

                            oldFormatReader.Close();
                            oldFormatReader.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, $"Error while deserialize old version shared library path {jsonData}");
                    }
                }
                else
                {
                    Log.Error(ex, $"Error while deserialize shared library path {jsonData}");
                }
            }

            databaseReader.Close();
        }

        return config;
    }

    /// <summary>
    ///     Saves the configuration to the central configuration files.
    /// </summary>
    /// <param name="config"></param>
    public void SaveToCentralConfiguration(Configuration config)
    {
        //create directory in case revit installed without Alreto FamilyStudio Installers
        if (!Directory.Exists(SettingFileDirectoryPath))
        {
            // Save's StreamWriters need this folder in order to create their files.
            Directory.CreateDirectory(SettingFileDirectoryPath);
        }

        // Reading with isReadAll set includes View entries, and the read also creates either file
        // if it is missing.
        var oldConfig = ReadFromCentralConfiguration(true);
        if (oldConfig.Equals(config))
        {
            return;
        }

        Save(config, FilePathForDirectories, FilePathDatabase);
    }

    /// <summary>
    /// By default, View-mode folders are left out of the result; pass true to include them.
    /// </summary>
    public Configuration ReadFromCentralConfiguration(bool isReadAll = false)
    {
        bool isDeleted = false;
        // Only when both files are missing does the configuration count as deleted: empty files
        // are created and an empty Configuration is returned without reading. If just one file is
        // missing, it is created empty and the files are still read.
        if(!File.Exists(FilePathDatabase) && !File.Exists(FilePathForDirectories))
        {
            isDeleted = true;
        }

        //https://stackoverflow.com/a/469641
        if (!File.Exists(FilePathForDirectories))
        {
            //https://stackoverflow.com/a/38278977
            var directoriesFile = File.Create(FilePathForDirectories);
            //https://stackoverflow.com/a/31399867
            directoriesFile.Close();
        }

        if (!File.Exists(FilePathDatabase))
        {
            var databaseFile = File.Create(FilePathDatabase);
            databaseFile.Close();
        }
        //config deleted
        if (isDeleted)
        {
            return new Configuration();
        }
        return Read(FilePathForDirectories, FilePathDatabase, isReadAll);

    }

    /// <summary>
    ///     Method for compare configuration for shared database path
    /// </summary>
    /// <param name="oldConfig"></param>
    /// <param name="newConfig"></param>
    /// <returns>Tuple with list - SharedDatabaseItem Deleted in new configuration, added</returns>
    public (List<SharedDatabaseItemModel> Deleted, List<SharedDatabaseItemModel> Added)
        CompareSharedPaths(Configuration oldConfig, Configuration newConfig)
    {
        // Contains and Except compare SharedDatabaseItemModel with default reference equality,
        // because the class defines none of its own, so only the same instances match.
        var oldSharedPaths = oldConfig.SharedDatabasePaths;
        var newSharedPaths = newConfig.SharedDatabasePaths;
        // If the counts are equal and every old entry appears in the new list, two empty lists are
        // returned.
        if (oldSharedPaths.All(newSharedPaths.Contains) && oldSharedPaths.Count == newSharedPaths.Count)
        {
            return (new List<SharedDatabaseItemModel>(), new List<SharedDatabaseItemModel>());
        }

        // Except yields distinct items, so an entry listed twice is reported only once.
        var added = newSharedPaths.Except(oldSharedPaths);

        return (oldSharedPaths.Except(newSharedPaths).ToList(), added.ToList());
    }


    /// <summary>
    ///     Method for compare configuration. Compare each field of configuration.
    /// </summary>
    /// <param name="oldConfig"></param>
    /// <param name="newConfig"></param>
    /// <returns>Tuple with lists DirectoryPath - old configuration item removed in new, new items added, with edited paths</returns>
    public (List<DirectoryPath> Deleted, List<DirectoryPath> Added, List<DirectoryPath> Edited)
        CompareDirectoryPaths(Configuration oldConfig, Configuration newConfig)
    {
        // DirectoryPath equality covers only Directory and Location, so a change to the mode or
        // the hashes alone is not reported.
        var newDirectoryPaths = newConfig.DirectoryPaths;
        var oldDirectoryPaths = oldConfig.DirectoryPaths;
        // An entry counts as edited when it is new and its Directory exists in the old list under
        // a different Location; this query is lazy and runs again at each use below. With old
        // {A@L1, B@L2} and new {A@L3, C@L4}, edited is [A@L3], added is [C@L4] and deleted is
        // [B@L2]; A@L1 is kept out of deleted because its directory was edited.
        var editedPaths = newDirectoryPaths.Where(p =>
                                                      oldDirectoryPaths.Any(currentP =>
                                                                                currentP.Directory == p.Directory &&
                                                                                currentP.Location != p.Location));

        //check if everything is equal in configurations
        if (newDirectoryPaths.All(oldDirectoryPaths.Contains)
            && newDirectoryPaths.Count() == oldDirectoryPaths.Count()
            && editedPaths.Count() == 0)
        {
            return (new List<DirectoryPath>(), new List<DirectoryPath>(), new List<DirectoryPath>());
        }

        //added paths
        var added = newDirectoryPaths
                   .Where(ndp => !oldDirectoryPaths
                                    .Contains(ndp)).Where(p => !editedPaths.Contains(p));
        //return the Deleted, New, Edited path.
        return (oldDirectoryPaths.Where(odp => !newDirectoryPaths.Contains(odp))
                                 .Where(p => !editedPaths.Any(ep => ep.Directory == p.Directory))
                                 .ToList(),
                added.ToList(), editedPaths.ToList());
    }
}
