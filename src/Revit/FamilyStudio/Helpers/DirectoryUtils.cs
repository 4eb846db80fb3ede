using System.IO;
using System.Linq;

namespace Alreto.Revit.FamilyStudio.Helpers
{
    public static class DirectoryUtils
    {
        /// <summary>
        /// One hash per .rfa file (or per file matching searchPattern, e.g. "*.rvt") in the folder
        /// and its subfolders, of the file name and the file's last write time, so adding,
        /// removing or saving a file changes the set.
        /// </summary>
        public static int[] GetRfaDirectoriesHash(DirectoryInfo directory, string searchPattern = "*.rfa")
        {
            return directory.GetFiles(searchPattern, SearchOption.AllDirectories)
                .Select(file => HashGenerator.FromString(
                    Path.GetFileNameWithoutExtension(file.Name) + file.LastWriteTimeUtc.Ticks))
                .ToArray();
        }

        /// <summary>
        /// Full paths of the .rvt files in the folder and its subfolders.
        /// </summary>
        public static string[] GetRvtItemsPaths(this DirectoryInfo directory)
        {
            return directory.GetFiles("*.rvt", SearchOption.AllDirectories)
                .Select(file => file.FullName)
                .ToArray();
        }
    }
}
