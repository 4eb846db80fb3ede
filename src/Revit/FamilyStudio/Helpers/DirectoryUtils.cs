using System.IO;
using System.Linq;

namespace Alreto.Revit.FamilyStudio.Helpers
{
    public static class DirectoryUtils
    {
        /// <summary>
        /// One hash per .rfa file in the folder and its subfolders, of the family name and the
        /// file's last write time, so adding, removing or saving a family changes the set.
        /// </summary>
        public static int[] GetRfaDirectoriesHash(DirectoryInfo directory)
        {
            return directory.GetFiles("*.rfa", SearchOption.AllDirectories)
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
