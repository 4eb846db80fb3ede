using Alreto.Revit.FamilyStudio.Models;

namespace Alreto.Revit.FamilyStudio.Persistence;

/// <summary>
/// Defines the representation of a configuration manager
/// </summary>
public interface IConfigurationManager
{
    /// <summary>
    /// The path to where the central configuration is stored
    /// </summary>
    public string SettingFileDirectoryPath { get; set; }

    /// <summary>
    /// The path to where the object which represents the application configuration is stored
    /// </summary>
    public string FilePathForDirectories { get; set; }

    /// <summary>
    /// The path to where the embeded database is stored
    /// </summary>
    public string FilePathDatabase { get; set; }


    /// <summary>
    /// A method to read from the configuration container into the memory
    /// </summary>
    /// <param name="isReadAll">
    /// Defines whether all possible configurations should be read
    /// </param>
    /// <returns>
    /// A reperesentation of <see cref="Configuration"/> from file
    /// </returns>
    Configuration ReadFromCentralConfiguration(bool isReadAll = false);
    /// <summary>
    /// Writes the configuration back to the central store. Read and save work in pairs.
    /// </summary>
    void SaveToCentralConfiguration(Configuration config);

    /// <summary>
    /// Compare the old paths with the new paths
    /// </summary>
    /// <param name="oldConfig">
    /// Old configuration
    /// </param>
    /// <param name="newConfig">
    /// New configuration
    /// </param>
    /// <returns>
    /// Return two collections, one for comparing old paths by using new paths and one for marked all collections as removed
    /// </returns>
    (List<SharedDatabaseItemModel> Deleted, List<SharedDatabaseItemModel> Added) CompareSharedPaths(Configuration oldConfig, Configuration newConfig);

    /// <summary>
    /// Compare the old directory path with the new directory path
    /// </summary>
    /// <param name="oldConfig">
    /// The old configuration
    /// </param>
    /// <param name="newConfig">
    /// the new configuration
    /// </param>
    /// <returns>
    /// A collection of paths in comparison mode and a collection where all old items are marked as added
    /// </returns>
    (List<DirectoryPath> Deleted, List<DirectoryPath> Added, List<DirectoryPath> Edited)
        CompareDirectoryPaths(Configuration oldConfig, Configuration newConfig);
}
