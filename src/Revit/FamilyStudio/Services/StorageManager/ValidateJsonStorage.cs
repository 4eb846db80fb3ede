using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.FamilyStudio.Persistence.DB;
using Alreto.Revit.FamilyStudio.Services.DetailElements;
using Alreto.Revit.FamilyStudio.ViewModels;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Alreto.Revit.FamilyStudio.Services.StorageManager
{
    public class ValidateJsonStorage
    {
        /// <summary>
        /// Método estático para comparar el nombre de un item en la propiedad NewActivePath con el valor del path de cada item en los registrados en el Json.
        /// </summary>
        /// <param name="directoryPathViewModel"></param>
        internal static async Task<KeyValuePair<string, string>> CompareActivePathToSharedPathOnDuplicateViews(DirectoryPathViewModel directoryPathViewModel)
        {
            // A pair of two empty strings means no clash was found.
            KeyValuePair<string, string> duplicatedRootPath = new KeyValuePair<string, string>(string.Empty, string.Empty);
            // The local directory is turned into the file name its view catalogue would use, so it
            // can be compared with shared names.
            var validFileName = ImageStorageAccess.GetFullValidName(directoryPathViewModel.Directory);

            // Shared names missing the "Views_" prefix get it added first, so "A.json" and
            // "Views_A.json" count as the same file.
            var sharedPath = (await DocumentScanner.GetSharedPathFromConfigureFile(ItemModeTypeEnum.View)).FirstOrDefault(x => GetJsonSharedValidFileName(x, true) == validFileName );

            if (sharedPath is not null)
            {
                // Key is the local directory, value the clashing shared path; only the first match
                // is reported.
                duplicatedRootPath= new KeyValuePair<string, string>(directoryPathViewModel.Directory, sharedPath);
            }
            return duplicatedRootPath;
        }

        /// <summary>
        /// Método estático para comparar el nombre del items en el Json que se cargará como Shared con el valor de la propiedad Directory de los items registrados.
        /// </summary>
        /// <param name="sharedJsonFileNameWithExtension"></param>
        internal static async Task<KeyValuePair<string, string>> CompareSharedPathToActivePathOnDuplicateViews(string sharedJsonFileNameWithExtension)
        {
            KeyValuePair<string, string> duplicatedRootPath = new KeyValuePair<string, string>(string.Empty, string.Empty);
            // The pattern test only fails on a null sequence; an empty list just finds no match.
            if (DocumentScanner.GetPathFromConfigureFileByType(ItemModeTypeEnum.View).Select(x => x.Directory) is IEnumerable<string> directories)
            {
                // The comparison is exact and case-sensitive, so the shared name must already be
                // in the same form GetFullValidName produces.
                var matchingDirectory = directories.FirstOrDefault(x => ImageStorageAccess.GetFullValidName(x) == sharedJsonFileNameWithExtension);

                if (matchingDirectory is not null)
                {
                    duplicatedRootPath= new KeyValuePair<string, string>(sharedJsonFileNameWithExtension, matchingDirectory);
                }
            }
            return duplicatedRootPath;
        }

        /// <summary>
        /// Método estático para comparar el nombre del items en el Json que se cargará como Shared con el valor de la propiedad Directory de los items registrados.
        /// </summary>
        /// <param name="sharedJsonFileNameWithExtension"></param>
        internal static async Task<KeyValuePair<string, string>> CompareSharedPathToActivePathOnDuplicateFamilies(string sharedJsonFileNameWithExtension)
        {
            KeyValuePair<string, string> duplicatedRootPath = new KeyValuePair<string, string>(string.Empty, string.Empty);
            if (DocumentScanner.GetPathFromConfigureFileByType(ItemModeTypeEnum.Family).ToList() is List<DirectoryPath> directoryPaths)
            {

                // Family catalogues are matched through the family cache file name rather than the
                // image storage name used for views.
                var matchingDirectoryPath = directoryPaths.FirstOrDefault(x => JSONContext.GetJsonFamilyCacheFileName(x.Directory) == sharedJsonFileNameWithExtension);

                if (matchingDirectoryPath is not null)
                {
                    // Key is the shared file name, value the local directory that would produce
                    // the same file.
                    duplicatedRootPath = new KeyValuePair<string, string>(sharedJsonFileNameWithExtension, matchingDirectoryPath.Directory);
                }
            }
            return duplicatedRootPath;
        }

        /// <summary>
        /// Método estático para comparar el nombre de un item en la propiedad NewActivePath con el valor del path de cada item en los registrados en el Json.
        /// </summary>
        /// <param name="directoryPathViewModel"></param>
        internal static async Task<KeyValuePair<string, string>> CompareActivePathToSharedPathOnDuplicateFamilies(DirectoryPathViewModel directoryPathViewModel)
        {
            KeyValuePair<string, string> duplicatedRootPath = new KeyValuePair<string, string>(string.Empty, string.Empty);
            // Both sides must be built the same way: the family cache name for the local
            // directory, the prefixed name for each shared path.
            var validFileName = JSONContext.GetJsonFamilyCacheFileName(directoryPathViewModel.Directory);

            var sharedPath = (await DocumentScanner.GetSharedPathFromConfigureFile(ItemModeTypeEnum.Family)).FirstOrDefault(x => GetJsonSharedValidFileName(x, false) == validFileName);

            if (sharedPath is not null)
            {
                duplicatedRootPath = new KeyValuePair<string, string>(directoryPathViewModel.Directory, sharedPath);
            }

            return duplicatedRootPath;
        }


        /// <summary>
        /// Metodo para retornar el nuevo nombre que puede tener el valor de comparacion
        /// </summary>
        /// <param name="fileFullName"></param>
        /// <param name="isViews"></param>
        /// <returns></returns>
        private static string GetJsonSharedValidFileName(string fileFullName, bool isViews)
        {
            // Only the file name is compared, so shared files in different folders with the same
            // name clash.
            var fileName = Path.GetFileName(fileFullName);

            var defaultName = isViews ? "Views_" : "Families_";

            // The prefix check is case-sensitive; "views_A.json" would become
            // "Views_views_A.json".
            if (!fileName.StartsWith(defaultName))
            {
                fileName = $"{defaultName}{fileName}";
            }

            return fileName;
        }
    }
}
