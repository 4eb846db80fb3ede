using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Alreto.Revit.FamilyStudio.Helpers
{
    public static class FileUtils
    {
        /// <summary>
        /// Moves each named file found in the source folder to the target folder, replacing a file
        /// of that name there; names missing from the source are skipped.
        /// </summary>
        public static void MoveFiles(string sourceDirectory, string targetDirectory, IEnumerable<string> fileNames)
        {
            foreach (var fileName in fileNames)
            {
                var sourcePath = Path.Combine(sourceDirectory, fileName);
                if (!File.Exists(sourcePath))
                {
                    continue;
                }

                var targetPath = Path.Combine(targetDirectory, fileName);
                if (File.Exists(targetPath))
                {
                    File.Delete(targetPath);
                }

                File.Move(sourcePath, targetPath);
            }
        }

        /// <summary>
        /// Replaces each character that is invalid in a file name with a dash; ImageStorageAccess
        /// builds its library file names on it.
        /// </summary>
        public static string ToCorrectPathName(this string name)
        {
            return Path.GetInvalidFileNameChars()
                .Aggregate(name, (current, invalidChar) => current.Replace(invalidChar, '-'));
        }
    }
}
