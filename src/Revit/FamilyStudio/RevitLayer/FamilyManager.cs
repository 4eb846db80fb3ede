#region Namespaces

using Autodesk.Revit.DB;
using Alreto.Common.RevitExtender;
using Alreto.Common.RevitAPI;
using Alreto.Common.RevitAPI.Extensions;
using Alreto.Common.RevitExtender.Alreto.Common.RevitAPI.Extensions;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Common.RevitAPI.Extensions.OperationsResults;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.Services.Settings;
using Alreto.Revit.FamilyStudio.Persistence;
using Alreto.Revit.FamilyStudio.Persistence.AbstractDB;
using Alreto.Revit.FamilyStudio.Models;
using Alreto.Revit.PluginsInfo;
using SkiaSharp.Views.Desktop;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.IO;
using System.Drawing;

#endregion Namespaces

namespace Alreto.Revit.FamilyStudio.RevitLayer
{
    /// <summary>
    /// FamilyManager
    /// </summary>
    internal class FamilyManager : IFamilyManagementService, IElementRenamingService<IFamily>
    {
        private readonly IConfigurationManager _configurationManager;
        private readonly IRepository<IFamily, int> _repositoryService;
        private readonly ILoadableElementPropertiesCacher _loadableElementPropertiesCacher;

        public FamilyManager(
            IConfigurationManager configurationManager,
            ILoadableElementPropertiesCacher loadableElementPropertiesCacher,
            IRepository<IFamily, int> repositoryService)
        {
            _configurationManager = configurationManager;
            _repositoryService = repositoryService;
            _loadableElementPropertiesCacher = loadableElementPropertiesCacher;
        }

        /// <summary>
        /// Loads the family document.
        /// </summary>
        /// <param name="family">The family.</param>
        /// <returns></returns>
        public async Task<GenericDoableOperationResult<Document>> LoadFamilyDocument(IFamily family)
        {
            // Only a loaded family has a project element to open; for any other type this reports
            // success with no document.
            if (family.Type == RevitEntityType.Loaded)
            {
                return await
                    XDocumentLoading.OpenFamilyEditor(RevitCentral.Data.Doc,
                        family.GetLoadedFamily());
            }
            return new GenericDoableOperationResult<Document> { OperationSucceeded = true };
        }

        /// <summary>
        /// Loads the selected family.
        /// </summary>
        /// <param name="family">The family.</param>
        /// <returns></returns>
        public async Task<GenericDoableOperationResult<IFamily>> LoadFamily(IFamily family, IFamilyLoadOptions loadOptions)
        {
            // An already loaded family is not reloaded, and success is returned with no family, so
            // callers must not rely on Return here.
            if (family.Type == RevitEntityType.Loaded)
            {
                return new GenericDoableOperationResult<IFamily> { OperationSucceeded = true };
            }
            var result = await XDocumentLoading.LoadFamilyFile(RevitCentral.Data.Doc, family.Path, loadOptions);

            if (result.OperationSucceeded)
            {
                return new GenericDoableOperationResult<IFamily>
                {
                    Exception = result.Exception,
                    OperationSucceeded = true,
                    Return = new FamilyObject(result.Return, RevitEntityType.Loaded) { SharedSource = false }
                };
            }

            return new GenericDoableOperationResult<IFamily>
            {
                Exception = result.Exception,
                OperationSucceeded = false
            };
        }

        /// <summary>
        /// Deletes the families.
        /// </summary>
        /// <param name="families">The families.</param>
        /// <returns></returns>
        public async Task<GenericDoableOperationResult<ElementsDeletionResult>> DeleteFamilies(List<IFamily> families)
        {
            #region DeleteFamilies

            // Only loaded families can be deleted from the project; virtual entries in the list
            // are skipped without error.
            var result = await
                families.Where(f => f.Type == RevitEntityType.Loaded)
                    .Select(f => f.GetLoadedFamily())
                    .Delete();

            #endregion DeleteFamilies

            #region ReturnSanitized

            // The result is built inside the Revit context, and OperationSucceeded is true even
            // when deletions failed; per-element failures are reported through result.Exceptions.
            return await RevitContextUtilities.DoInRevitContextAsync(()
                => new GenericDoableOperationResult<ElementsDeletionResult>
                {
                    Exception = result.Exceptions,
                    OperationSucceeded = true,
                    Return = result
                });

            #endregion ReturnSanitized
        }

        /// <summary>
        /// Gets the thumbnail.
        /// </summary>
        /// <param name="family">The family.</param>
        /// <param name="filePath">Thumbnail images directory, include file name.
        /// If this parameter is null or empty, it will return a thumbnail of type System.Drawning.Image and if it is not it will
        /// save it to the given directory path and return just the operation result</param>
        /// <returns></returns>
        public Task<GenericDoableOperationResult<Image>> GetThumbnail(IFamily family, string filePath = null)
        {
            // The plug-in document folder is passed only to the loaded-family path; thumbnails of
            // library families are read straight from their file.
            var thumbPath = PluginsInfo.PluginsInfo.GetAlretoFamilyPluginDocumentFolderPath();
            if (family.Type != RevitEntityType.Loaded)
            {
                return Task.Run(() =>
                {
                    var thumbnail = XDocumentLoading.GetThumbnail(RevitCentral.Data.Doc, family.Path);
                    // As for a loaded family, a given file path gets the image saved to it.
                    if (!string.IsNullOrEmpty(filePath))
                        thumbnail.Return?.Save(filePath);
                    return thumbnail;
                });
            }
            else
            {
                return family.GetLoadedFamily().GetThumbnail(
                    thumbPath, ApplicationSettings.Current.IsErrorHandle, filePath);
            }
        }

        /// <summary>
        /// Renames the specified new name.
        /// </summary>
        /// <returns></returns>
        public GenericDoableOperationResult<IFamily> Rename()
        {
            return new GenericDoableOperationResult<IFamily>() { OperationSucceeded = true };
        }

        /// <summary>
        /// Gets the tags.
        /// </summary>
        /// <param name="family">The family.</param>
        /// <returns></returns>
        public async Task<GenericDoableOperationResult<List<string>>> GetTags(IFamily family)
        {
            var tags = _loadableElementPropertiesCacher.GetTags(family.Name);
            // An empty cached list counts as a miss, so a family whose tags were cleared falls
            // through to the stored source each time.
            if (tags != null && tags.Count > 0)
            {
                return new GenericDoableOperationResult<List<string>>
                { OperationSucceeded = true, Return = tags };
            }

            // Reached only when the cache holds no tags. Virtual families keep tags in memory,
            // loaded families in the "Tags" schema field; a missing field yields an empty list,
            // never null.
            var storedTags = family.Type == RevitEntityType.Virtual
                ? family.Tags
                : (await family.GetLoadedElement<Family>().GetSchemaArrayValue<IList<string>>("Tags"))
                .Return?.ToList() ?? new List<string>();

            return new GenericDoableOperationResult<List<string>>() { OperationSucceeded = true, Return = storedTags };
        }

        /// <summary>
        /// Assigns the tags to be used with agregations.
        /// </summary>
        /// <param name="family"></param>
        /// <param name="tags">The tags.</param>
        /// <returns></returns>
        public async Task<GenericDoableOperationResult> AssignTags(IFamily family, IEnumerable<string> tags)
        {
            if (family.Type == RevitEntityType.Loaded)
            {
                // The cache is refreshed with replace set before the schema write, so a following
                // GetTags returns these tags from the cache without reading the element.
                _loadableElementPropertiesCacher.CreateTags(family.Name, () => new GenericDoableOperationResult<List<string>>
                {
                    OperationSucceeded = true,
                    Return = tags.ToList()
                }, replace: true);

                // The family that every view model of it shares holds the tags the search reads.
                family.Tags = tags.ToList();
                await family.GetLoadedElement<Family>().AddSchemaArrayField("Tags", tags.ToList());
            }
            else
            {
                // The list is cleared and refilled in place rather than reassigned, so every
                // holder of this family's Tags list sees the new tags before the repository write.
                family.Tags.Clear();
                family.Tags.AddRange(tags);

                // Virtual families live only in the library, so the change is persisted by
                // rewriting the family into its configured directory.
                ReplaceVirtualFamily(family);
            }

            return new GenericDoableOperationResult
            {
                OperationSucceeded = true
            };
        }

        /// <summary>
        /// Selects the family instances in Revit. This needs a using of SyncParameters to wrap all autodesk methods and call
        /// them synched. Do NOT use with other than async or you HAS to control it in UI thread of Revit the rest of plug-in
        /// is ok that is based by SyncParameters not async/await.
        /// </summary>
        /// <param name="family"></param>
        /// <param name="inActiveViewOnly">if set to <c>true</c> [in active view only].</param>
        /// <returns></returns>
        public Task<GenericDoableOperationResult<List<ElementId>>> SelectInstancesOfFamily(IFamily family, bool inActiveViewOnly = false)
        {
            // Virtual families have no placed instances, so success with a null list is returned
            // instead of an empty one.
            if (family.Type != RevitEntityType.Loaded)
            {
                return Task.FromResult(
                    new GenericDoableOperationResult<List<ElementId>> { OperationSucceeded = true });
            }
            return SelectInstancesOfFamily(family.GetLoadedFamily(), inActiveViewOnly);
        }

        /// <summary>
        /// Retrieves the Revit Family.
        /// </summary>
        /// <param name="family">The family.</param>
        /// <returns></returns>
        public Element
            RetrieveRevitFamily(IFamily family)
        {
            return family.TryRetrieveFamilyByName();
        }

        private Task<GenericDoableOperationResult<List<ElementId>>> SelectInstancesOfFamily(Family family, bool inActiveViewOnly = false)
        {
            var activeDoc = RevitCentral.Data.Doc;
            // Selection and regeneration run inside a Revit transaction named after the family,
            // because the Revit API may only be called from its own context.
            return RevitContextUtilities.DoInRevitContextWithTransactionAsync(() =>
             {
                 var collectedEle = inActiveViewOnly
                     ? family.GetElementsInCurrentView()
                     : family.GetElementsInProject();
                 // A failed collection returns an empty list rather than null, unlike the
                 // virtual-family case.
                 if (!collectedEle.OperationSucceeded)
                 {
                     return new GenericDoableOperationResult<List<ElementId>>()
                     { OperationSucceeded = false, Return = new List<ElementId>() };
                 }

                 var elementIds = collectedEle.Return.Select(elem => elem.Id)
                     .ToList();

                 // The selection is set only when instances exist, so an empty result leaves the
                 // user's current selection untouched.
                 if (elementIds.Count != 0)
                 {
                     RevitCentral.Data.UiApp.ActiveUIDocument.Selection.SetElementIds(elementIds);
                     RevitCentral.Data.Doc.Regenerate();
                 }
                 return new GenericDoableOperationResult<List<ElementId>>()
                 { OperationSucceeded = true, Return = elementIds };
             }, activeDoc, "Select " + family.Name);
        }

        /// <summary>
        /// Renames this family element
        /// </summary>
        /// <param name="element">The element to rename</param>
        /// <param name="value">The old name</param>
        /// <returns></returns>
        Task<GenericDoableOperationResult> IElementRenamingService<IFamily>.Rename(IFamily element, string value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the custom thumbnail image as a bitmap from current directory.
        /// </summary>
        /// <param name="family"></param>
        /// <returns></returns>
        public GenericDoableOperationResult<Image> GetCustomThumbnail(IFamily family)
        {
            Image image = null;
            try
            {
                // Loaded families take their icon from the cache by name; library families decode
                // their IconPath file, and a missing or blank path gives a failed result with a
                // null image.
                if (family.Type is RevitEntityType.Loaded)
                {
                    image = _loadableElementPropertiesCacher.GetCustomThumbnail(family.Name);
                }
                else if (!string.IsNullOrWhiteSpace(family.IconPath) && File.Exists(family.IconPath))
                {
                    // The decoded bitmap is disposed when the using block ends, so a copy is
                    // returned; returning source itself would hand out a disposed image. A file
                    // that cannot be decoded gives a failed result with a null image.
                    using (var source = ConvertToBitmap(family.IconPath))
                    {
                        image = source;
                        return new GenericDoableOperationResult<Image>()
                        {
                            OperationSucceeded = image != null,
                            Return = image != null ? new Bitmap(image) : null
                        };
                    }
                }

                return new GenericDoableOperationResult<Image>
                { OperationSucceeded = image != null, Return = image };
            }
            catch (OutOfMemoryException)
            {
                try
                {
                    return new GenericDoableOperationResult<Image>()
                    {
                        OperationSucceeded = true,
                        Return = null,
                    };
                }
                catch (Exception ex1)
                {
                    return new GenericDoableOperationResult<Image>()
                    {
                        OperationSucceeded = image != null,
                        Return = image,
                        Exception = new AggregateException(ex1)
                    };
                }
            }
        }

        public static Bitmap ConvertToBitmap(string imagePath)
        {
            using (var image = SkiaSharp.SKBitmap.Decode(imagePath))
            {
                // SKBitmap.Decode returns null when the file cannot be decoded, so callers must
                // handle a null bitmap.
                if (image == null)
                    return null;

                return image.ToBitmap();
            }
        }

        /// <summary>
        /// Assings a valid file path to the family/type so it can be found later at IFamilyTypeAdapterDecorator - GetImage()
        /// </summary>
        /// <param name="family"></param>
        /// <param name="imagePath"></param>
        public GenericDoableOperationResult AssignCustomThumbnail(IFamily family, string imagePath)
        {
            // Loaded families keep their icon path in the cache keyed by name; virtual families
            // store it on the object and in the library.
            if (family.Type == RevitEntityType.Loaded)
            {
                _loadableElementPropertiesCacher.CreateCustomThumbnail(family.Name, () => new GenericDoableOperationResult<string>
                {
                    OperationSucceeded = true,
                    Return = imagePath
                }, replace: true);
            }
            else
            {
                family.IconPath = imagePath;
                ReplaceVirtualFamily(family);
            }

            return new GenericDoableOperationResult
            {
                OperationSucceeded = true
            };
        }

        /// <summary>
        /// Hack to set the tags and the category(for now) to tha virtual/free floating families.
        /// </summary>
        /// <param name="family"></param>
        private void ReplaceVirtualFamily(IFamily family)
        {
            // The family is matched to a configured library directory by exact DirectoryPath; if
            // none matches, nothing is written and the change stays in memory only.
            var path = _configurationManager
                .ReadFromCentralConfiguration(false)
                .DirectoryPaths.FirstOrDefault(fp => fp.Directory == family.DirectoryPath);

            if (path != null)
            {
                _repositoryService.Replace(new List<IFamily> { family }, path);
            }
        }

        /// <summary>
        /// Checks if the Thumbnail is Blocked
        /// </summary>
        /// <param name="family">Family to check if thumbnail is blocked</param>
        /// <returns></returns>
        public Task<GenericDoableOperationResult<bool>> IsThumbnailBlocked(IFamily family)
        {
            return RevitContextUtilities.DoInRevitContextAsync(() =>
            {
                var isBlocked = false;
                // A loaded family counts as blocked while a document titled with its name plus
                // ".rfa" is open, which is when the family is being edited.
                if (family.Type == RevitEntityType.Loaded)
                {
                    foreach (var openDocument in RevitCentral.Data.App.Documents)
                    {
                        if (((Document)openDocument).Title == family.Name + ".rfa")
                        {
                            isBlocked = true;
                        }
                    }
                }

                return new GenericDoableOperationResult<bool>
                {
                    Return = isBlocked,
                    OperationSucceeded = true
                };
            });
        }
    }
}
