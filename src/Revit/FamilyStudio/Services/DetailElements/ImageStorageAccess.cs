using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Alreto.Common.RevitAPI;
using Alreto.Revit.FamilyStudio.Helpers;
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.FamilyStudio.Properties;

namespace Alreto.Revit.FamilyStudio.Services.DetailElements;

/// <summary>
///     Provides methods for accessing and managing image storage.
/// </summary>
public static class ImageStorageAccess
{
    private const string JsonFileExtension = ".json";
    public const string ImageFolder = "ExportedImages";
    public const string ViewJsonLibraryPrefix = "Views_";

    private static string? _basePath;

    private static string? _defaultJsonFileName;

    /// <summary>
    ///     Gets the base path of the image storage.
    /// </summary>
    private static string? BasePath => _basePath ??= PluginsInfo.PluginsInfo.GetAlretoFamilyAppDataFolderPath(RevitCentral.Data.RevitVersion);

    /// <summary>
    ///     Gets the default JSON file name.
    /// </summary>
    private static string? DefaultJsonFileName => _defaultJsonFileName ??= MakeValidFileName(BasePath);

    /// <summary>
    /// Gets the library JSON file name for the given directory.
    /// </summary>
    /// <returns>The library JSON file name.</returns>
    public static string GetFullValidName(string directory)
    {
        // Example: directory "C:\Lib" becomes "Views_C--Lib.json", the colon and backslash each
        // replaced by a dash.
        return ViewJsonLibraryPrefix + MakeValidFileName(directory) + JsonFileExtension;
    }

    /// <summary>
    ///     Ensures the given file name does not contain any invalid characters.
    /// </summary>
    /// <param name="input">The input string</param>
    /// <returns>String without invalid characters</returns>
    private static string MakeValidFileName(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            throw new ArgumentException(Resources.ImageStorageAccess_MakeValidFileName_Input_cannot_be_null_or_whitespace_, nameof(input));
        }

        // Every character that is invalid in a file name becomes a dash; the surrounding
        // whitespace is then trimmed, and an input left empty is rejected.
        input = input.ToCorrectPathName().Replace(@"/", "");
        input = input.Trim();

        if (string.IsNullOrWhiteSpace(input))
        {
            throw new ArgumentException(Resources.ImageStorageAccess_MakeValidFileName_Resulting_file_name_cannot_be_empty_, nameof(input));
        }

        return input;
    }

    /// <summary>
    ///     Gets the default image library path.
    /// </summary>
    /// <returns></returns>
    public static string GetDefaultImageLibraryPath()
    {
        return Path.Combine(BasePath!, ImageFolder);
    }

    /// <summary>
    ///     Gets the default library path.
    /// </summary>
    /// <returns></returns>
    public static string GetDefaultLibraryPath()
    {
        // Unlike the other getters, this returns an empty string when the base path cannot be
        // found instead of failing.
        return BasePath ?? "";
    }

    /// <summary>
    ///     Gets the full path to the default library JSON file.
    /// </summary>
    /// <returns>System.String.</returns>
    public static string GetDefaultLibraryJsonFullName()
    {
        return Path.Combine(BasePath!, ViewJsonLibraryPrefix + DefaultJsonFileName + JsonFileExtension);
    }

    /// <summary>
    /// Gets the name of the named library json full.
    /// </summary>
    /// <param name="directory">The directory.</param>
    /// <param name="location">The location.</param>
    /// <returns>System.String.</returns>
    public static string GetNamedLibraryJsonFullName(string directory, string? location)
    {
        // A null location ends up as an argument error from Path.Combine.
        return Path.Combine(location!, GetFullValidName(directory));
    }

    /// <summary>
    /// Gets all views library paths.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <returns>List&lt;System.String&gt;.</returns>
    public static List<string> GetAllViewsLibraryPaths(Persistence.Configuration? configuration)
    {
        List<string> pathList = new();
        try
        {
            // When no configuration is passed, the central configuration is read; only view
            // directories are listed.
            IConfigurationManager manager = Host.Instance.GetService<IConfigurationManager>()!;
            if (manager != null)
            {
                configuration ??= manager.ReadFromCentralConfiguration(true);
                pathList = configuration.DirectoryPaths
                    .Where(x => x.ItemModeType == Models.Enum.ItemModeTypeEnum.View)
                    .Select(x => GetNamedLibraryJsonFullName(x.Directory, x.Location)).ToList();
            }
            // The default library is always last; if anything before it throws, the list is empty
            // instead.
            pathList.Add(GetDefaultLibraryJsonFullName());
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Can not return cached paths");
        }
        return pathList;
    }
}
