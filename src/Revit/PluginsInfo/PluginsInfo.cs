/*
 * Holds fixed names of the plug-in's files and folders and builds its working folders, creating
 * any missing level before returning the path. One folder sits under the user's temp path. The
 * others sit under the roaming application data folder as Alreto\<studio name>, optionally
 * followed by a Revit<version> folder and a project folder beneath that.
 */
using System;
using System.IO;

namespace Alreto.Revit.PluginsInfo
{
    internal static class PluginsInfo
    {
        /// <summary>
        /// The display name is also a folder name in both the temp and application data paths, so
        /// changing it changes where existing data is looked for.
        /// </summary>
        public const string AlretoFamilyStudioName = "Alreto Family and View Studio";
        public const string AlretoMainFolderName = "Alreto";
        public const string AlretoFamilyStudioNameSpace = "Alreto.Revit.FamilyStudio";
        public const string AlretoFamilyStudioDLLName = "Alreto.Revit.FamilyStudio.dll";
        public const string AlretoFamilyStudioAddinName = "Alreto.Revit.FamilyStudio.addin";
        public const string AlretoFamilyStudioDirectionNameInAddin = "Alreto.Revit.FamilyStudio.beta";
        public const string AlretoFamilyStudioSlogan = "Easily find and place your Revit families and views!";
        public const string AlretoFamilyStudioFirstTimeUse = "AlretoFamStudUse.txt";
        public const string MaterialDesignColorsDLLName = "MaterialDesignColors.dll";
        public const string MaterialDesignThemesDLLName = "MaterialDesignThemes.Wpf.dll";
        public const string AlretoWPFControlsDLLName = "Alreto.WPF.Controls.dll";

        public static string GetAlretoFamilyPluginDocumentFolderPath()
        {
            // Example result: <temp path>\Alreto Family and View Studio, created on first use and
            // returned as is afterwards.
            var tempAlretoLocalAppsFolder = Path.Combine(Path.GetTempPath(), AlretoFamilyStudioName);
            if (!Directory.Exists(tempAlretoLocalAppsFolder))
            {
                Directory.CreateDirectory(tempAlretoLocalAppsFolder);
            }

            return tempAlretoLocalAppsFolder;
        }

        /// <summary>
        /// Example result: %AppData%\Alreto\Alreto Family and View Studio\Revit2024 for
        /// revitVersion "2024". Each level is created if absent.
        /// </summary>
        public static string GetAlretoFamilyAppDataFolderPath(string revitVersion)
        {
            // For AlretoLocalAppsFolder
            var alretoLocalAppsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AlretoMainFolderName);
            var alretoLocalAppsFolderFamilyStudioFolder = Path.Combine(alretoLocalAppsFolder, AlretoFamilyStudioName);
            // revitVersion is inserted verbatim after "Revit", so "2024" gives a folder named
            // Revit2024.
            var alretoLocalAppsFolderFamilyStudioRevitVersionFolder = Path.Combine(alretoLocalAppsFolderFamilyStudioFolder, $"Revit{revitVersion}");

            // Levels are created from the top down; CreateDirectory on the deepest path would also
            // create any missing parents.
            if (!Directory.Exists(alretoLocalAppsFolder))
            {
                Directory.CreateDirectory(alretoLocalAppsFolder);
            }
            if (!Directory.Exists(alretoLocalAppsFolderFamilyStudioFolder))
            {
                Directory.CreateDirectory(alretoLocalAppsFolderFamilyStudioFolder);
            }
            if (!Directory.Exists(alretoLocalAppsFolderFamilyStudioRevitVersionFolder))
            {
                Directory.CreateDirectory(alretoLocalAppsFolderFamilyStudioRevitVersionFolder);
            }

            return alretoLocalAppsFolderFamilyStudioRevitVersionFolder;
        }
        /// <summary>
        /// Overload without a version: it stops at the studio folder, which is the parent of every
        /// versioned folder from the other overload.
        /// </summary>
        public static string GetAlretoFamilyAppDataFolderPath()
        {
            // For AlretoLocalAppsFolder
            var alretoLocalAppsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AlretoMainFolderName);
            var alretoLocalAppsFolderFamilyStudioFolder = Path.Combine(alretoLocalAppsFolder, AlretoFamilyStudioName);

            if (!Directory.Exists(alretoLocalAppsFolder))
            {
                Directory.CreateDirectory(alretoLocalAppsFolder);
            }
            if (!Directory.Exists(alretoLocalAppsFolderFamilyStudioFolder))
            {
                Directory.CreateDirectory(alretoLocalAppsFolderFamilyStudioFolder);
            }

            return alretoLocalAppsFolderFamilyStudioFolder;
        }

        /// <summary>
        /// Builds on the versioned overload, so the whole chain down to Revit&lt;version&gt; exists
        /// before the project folder is added; "2024" and "Tower" give ...\Revit2024\Tower.
        /// </summary>
        public static string GetAlretoFamilyAppDataProjectPath(string revitVersion, string projectName)
        {
            // For AlretoLocalAppsFolder
            var familyStudioAppDataFolderPath = GetAlretoFamilyAppDataFolderPath(revitVersion);
            var familyStudioProjectAppDataPath = Path.Combine(familyStudioAppDataFolderPath, projectName);

            // Created on the first request, so repeated calls return the same folder without
            // error.
            if (!Directory.Exists(familyStudioProjectAppDataPath))
            {
                Directory.CreateDirectory(familyStudioProjectAppDataPath);
            }

            return familyStudioProjectAppDataPath;
        }
    }
}
