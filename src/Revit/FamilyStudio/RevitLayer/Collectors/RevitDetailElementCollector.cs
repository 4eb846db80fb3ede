/*
 * Collects drafting, legend and detail views from a Revit project and turns them into
 * DetailViewModel objects. It keeps one cached DocumentContainer per document and can export a
 * 512-pixel PNG preview for each view. GetDetailElements runs inside Revit context and looks up
 * the cached container by a hash of document name plus path. It then reuses that cache, reconciles
 * it with the live view ids through ActualizeContainer, or opens the document and rebuilds it
 * through DetailViews and UpdateModelsFromDocument. UpdateModelsFromDocument works inside a
 * transaction that is rolled back rather than committed, with a failure handler attached while it
 * runs. While another document is being opened, the ViewActivating handler records in
 * _activeDocumentChanged whether Revit switched documents, so the original document and view can
 * be brought back afterwards.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Alreto.Common.RevitAPI;
using Alreto.Common.RevitExtender;
using Alreto.Revit.FamilyStudio.Helpers;
using Alreto.Revit.FamilyStudio.Models.DetailElements;
using Alreto.Revit.FamilyStudio.Models.DetailElements.Contractors;
using Alreto.Revit.FamilyStudio.Models.Documents;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Services.DetailElements;
using Alreto.Revit.FamilyStudio.Views.Controls;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Alreto.Revit.FamilyStudio.RevitLayer.Collectors
{
    /// <summary>
    /// Stateful collector: the flag below is shared between GetDetailElements and the
    /// ViewActivating handler, so overlapping calls on one instance would share that flag.
    /// </summary>
    public class RevitDetailElementCollector
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Set to true by UiAppOnViewActivating when an activation moves between two documents with
        /// different local paths. GetDetailElements reads it after processing a document it opened
        /// itself, and resets it before reactivating the original document.
        /// </summary>
        private bool _activeDocumentChanged = false;

        /// <summary>
        /// Name of the transaction in UpdateModelsFromDocument; since that transaction is rolled
        /// back, no change made under this name stays in the document.
        /// </summary>
        private const string TransactionName = "CollectAndExportDetailElements";

        public RevitDetailElementCollector(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The local result with OperationSucceeded false is returned only when
        /// DoInRevitContextAsync itself throws. Errors inside the Revit-context body are logged
        /// there, and that body still reports success with whatever elements were gathered before
        /// the error.
        /// </summary>
        public async Task<GenericDoableOperationResult<HashSet<DetailElementModel>>> GetDetailElements(bool isUpdateImage, string requestedDocumentPath,
            string databaseLocation)
        {
            GenericDoableOperationResult<HashSet<DetailElementModel>> result = new GenericDoableOperationResult<HashSet<DetailElementModel>>()
                { OperationSucceeded = false, Return = null };
            try
            {
                // The whole body runs synchronously in Revit context, so every async helper below
                // is blocked on with Wait() and then read through Result.
                return await RevitContextUtilities.DoInRevitContextAsync(() =>
                {
                    var collectedDetailElements = new List<DetailElementModel>();
                    //For rfa family skip operation of geeting images
                    if (requestedDocumentPath.Contains(".rfa"))
                    {
                        // The check is a substring test on the whole path, so any path containing
                        // ".rfa" returns failure before any Revit state is touched.
                        return new GenericDoableOperationResult<HashSet<DetailElementModel>>
                        { OperationSucceeded = false, Return = null };
                    }

                    try
                    {
                        //Elements must have style for preview image presence, otherwise autodesk api return error
                        //The sections and elevations are required, but other need to be checked

                        if (!File.Exists(requestedDocumentPath))
                        {
                            // A path that is not on disk is accepted only if it equals the active
                            // document's PathName. For example, an empty path with an unsaved
                            // active document (whose PathName is empty) passes here and reaches
                            // the unsaved-document branch below.
                            if (RevitCentral.Data.Doc.PathName != requestedDocumentPath)
                                return new GenericDoableOperationResult<HashSet<DetailElementModel>>
                                { OperationSucceeded = false, Return = null };
                        }

                        var rvCtx = RevitCentral.Data;
                        var activeDocument = rvCtx.Doc;

                        // Unsaved document: there is no file to hash or timestamp, so a container
                        // is built from the title with a placeholder path, and the active document
                        // is processed directly.
                        if (string.IsNullOrEmpty(requestedDocumentPath))
                        {
                            Autodesk.Revit.DB.Document currentDocument = activeDocument;
                            requestedDocumentPath = "Never Saved Before";

                            var documentContainer = new DocumentContainer(currentDocument.Title, requestedDocumentPath, databaseLocation);

                            // The new container is passed in, so DetailViews does not look for a
                            // cached container and never reaches its await.
                            var detailViews = DetailViews(currentDocument, documentContainer);
                            detailViews.Wait();
                            var detailViewModels = detailViews.Result.ToHashSet();

                            // Images are always requested for an unsaved document. IsActual is
                            // overwritten afterwards with the caller's flag, so the stored
                            // container reflects what the caller asked for rather than what was
                            // exported.
                            var cachedDocumentContainer =
                                UpdateModelsFromDocument(currentDocument, detailViewModels, true, documentContainer);
                            collectedDetailElements.AddRange(cachedDocumentContainer.DetailViewModels);

                            cachedDocumentContainer.IsActual = isUpdateImage;
                            RevitCentral.Data.RefreshActiveDocument();
                            return new GenericDoableOperationResult<HashSet<DetailElementModel>>
                            { OperationSucceeded = true, Return = collectedDetailElements.ToHashSet() };
                        }

                        // The converted model path decides the cloud handling below through its
                        // CloudPath property.
                        var documentModelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(requestedDocumentPath);
                        // Local path and title of the active document, used when a cloud model is
                        // replaced by its local copy and when the original document is
                        // reactivated.
                        string localDocPath = activeDocument.RetrieveLocalPath();
                        string currentDocName = activeDocument.Title;
                        string requestedDocName = Path.GetFileNameWithoutExtension(requestedDocumentPath);
                        // The open document is recognised by its path, so a file of the same name
                        // in another folder is not taken for the open one.
                        bool isActualDoc = rvCtx.IsActiveDocument(requestedDocumentPath);
                        // A cloud model that is not the active document is not opened; the user
                        // sees a warning and the call reports success with an empty set.
                        if (documentModelPath.CloudPath && !isActualDoc)
                        {
                            var cloudPathWarning =
                                $"We do not yet support the external cloud model: {documentModelPath}";
                            MessageBoxDisplay.ShowSync(cloudPathWarning, "Default", MessageBoxButton.OKCancel,
                                MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly,
                                MessageBoxType.Warning, AlretoMessageBoxOptions.OkCancel, 500);

                            return new GenericDoableOperationResult<HashSet<DetailElementModel>>
                            {
                                OperationSucceeded = true, Return = new HashSet<DetailElementModel>(collectedDetailElements)
                            };
                        }

                        // Subscribed only after the early returns; the finally block removes it,
                        // so it is live only while documents may be opened or activated below.
                        rvCtx.UiApp.ViewActivating += UiAppOnViewActivating;

                        // For a cloud model, the timestamp, name, path and model path are all
                        // swapped to the active document's local copy, so the cache key and any
                        // open call refer to that file. Example: an active cloud model gets
                        // docName = its title and requestedDocumentPath = its local path.
                        var lastWriteTimeUtc = documentModelPath.CloudPath
                            ? File.GetLastWriteTime(localDocPath).ToUniversalTime()
                            : File.GetLastWriteTime(requestedDocumentPath).ToUniversalTime();
                        string docName = documentModelPath.CloudPath ? currentDocName : requestedDocName;
                        requestedDocumentPath = documentModelPath.CloudPath ? localDocPath : requestedDocumentPath;
                        documentModelPath = documentModelPath.CloudPath
                            ? ModelPathUtils.ConvertUserVisiblePathToModelPath(localDocPath)
                            : documentModelPath;

                        // Loads every cached container; blocking is required because the result is
                        // needed before deciding which branch to take.
                        var cacheJsonTask =
                            CachedElements.ExtractAllDetailElements();
                        cacheJsonTask.Wait();
                        // The cache key joins name and path, so a file with the same name in a
                        // different folder gets a different key.
                        int docHashCode = HashGenerator.FromString(docName + requestedDocumentPath);
                        var docContains =
                            cacheJsonTask.Result.HashAndDocumentContainers.TryGetValue(docHashCode,
                                out var container);
                        // The active view and UI application are captured before any document is
                        // opened, so the original view can be restored later.
                        var activeDocView = activeDocument.ActiveView;
                        var uiApp = rvCtx.UiApp;

                        if (docContains)
                        {
                            // A cached container whose file has since disappeared fails the whole
                            // call instead of returning stale models.
                            if (!File.Exists(container.Path))
                            {
                                return new GenericDoableOperationResult<HashSet<DetailElementModel>>()
                                { OperationSucceeded = false, Return = null };
                            }

                            var savedLastWriteDateUtc = container.SavedDateStamp.ToUniversalTime();
                            // The document counts as unchanged only if the file's write time
                            // equals the stored stamp exactly; any difference takes the rebuild or
                            // stale paths below.
                            var isDocumentUnchanged = DateTime.Compare(lastWriteTimeUtc, savedLastWriteDateUtc) == 0;

                            // Active document without an image update: the cache is reconciled
                            // with the live views by id rather than rebuilt, so no images are
                            // exported.
                            if (isActualDoc && !isUpdateImage)
                            {
                                var detailViews =
                                    DetailViews(activeDocument);
                                detailViews.Wait();
                                var detailViewModels = detailViews.Result.ToArray();

                                // No container is passed, so DetailViews resolves one from the
                                // cache by title and local path.
                                var idsExisting = detailViewModels.Select(x => x.Id).ToHashSet();
                                var idsViewsCached = container.DetailViewModels.Select(x => x.Id).ToHashSet();

                                // Example: live ids {1,2,3} and cached ids {1,2,4}. The counts are
                                // equal, but 3 is absent from the cache, so the container is
                                // reconciled.
                                if (idsExisting.Count != idsViewsCached.Count ||
                                    idsExisting.Any(x => !idsViewsCached.Contains(x)))
                                {
                                    // Copied to a local because a property cannot be passed by
                                    // ref; the reconciled list is written back after the call.
                                    var detailViewModelsActual = container.DetailViewModels;
                                    ActualizeContainer(idsExisting.ToArray(), idsViewsCached.ToArray(),
                                        detailViewModels,
                                        ref detailViewModelsActual);
                                    container.DetailViewModels = detailViewModelsActual;
                                }

                                collectedDetailElements.AddRange(container.DetailViewModels);
                                // The reconciled container is saved as actual even when the id
                                // sets matched and nothing changed.
                                container.IsActual = true;
                                CachedElements.SaveDocumentContainer(container);
                            }
                            else if (isDocumentUnchanged && !isUpdateImage)
                            {
                                // An unchanged file that is not active reuses the cache as-is.
                                // Nothing is saved here, so the stored container keeps its
                                // previous IsActual value.
                                container.IsActual = true;
                                collectedDetailElements.AddRange(container.DetailViewModels);
                            }
                            else if (isUpdateImage)
                            {
                                // Lazily evaluated; checks on disk whether each cached model's
                                // image file still exists.
                                var viewsWithMissingImage = container.DetailViewModels.Where(e => !File.Exists(e.Image));
                                // A rebuild happens when the file changed, any preview image is
                                // missing, or the document is the active one. Otherwise the cached
                                // models are returned and saved as actual.
                                if (!isDocumentUnchanged || viewsWithMissingImage.Any() || isActualDoc)
                                {
                                    // This branch allows opening a local file owned by another
                                    // user, while the no-cache branch below does not; neither
                                    // detaches from central nor audits.
                                    OpenOptions docOptions = new OpenOptions();
                                    docOptions.DetachFromCentralOption =
                                        DetachFromCentralOption.DoNotDetach;
                                    docOptions.AllowOpeningLocalByWrongUser = true;
                                    docOptions.Audit = false;
                                    docOptions.IgnoreExtensibleStorageSchemaConflict = true;

                                    // The active document is used in place; any other document is
                                    // opened from disk.
                                    var targetDoc = (isActualDoc ? activeDocument : rvCtx.App.OpenDocumentFile(documentModelPath, docOptions));
                                    // Only a document opened here is disposed; the open one is shared.
                                    using Autodesk.Revit.DB.Document? openedDocument = isActualDoc ? null : targetDoc;
                                    Autodesk.Revit.DB.Document currentDocument = targetDoc;
                                    var detailViews = DetailViews(currentDocument);
                                    detailViews.Wait();
                                    var detailViewModels = detailViews.Result.ToHashSet();
                                    // The previous cached container is discarded: a fresh
                                    // container holds only the newly collected models and replaces
                                    // it entirely.
                                    var newDocumentContainer = new DocumentContainer(currentDocument.Title,
                                        requestedDocumentPath, databaseLocation);
                                    var newCachedContainer = UpdateModelsFromDocument(currentDocument,
                                        detailViewModels, isUpdateImage, newDocumentContainer);

                                    collectedDetailElements.AddRange(newCachedContainer.DetailViewModels);
                                    container = newCachedContainer;
                                    container.IsActual = true;

                                    CachedElements.SaveDocumentContainer(container);

                                    // Cleanup is needed only for a document opened here. If
                                    // opening it switched Revit's active document, the original
                                    // local file is reactivated and its previous view is requested
                                    // again.
                                    if (!isActualDoc)
                                    {
                                        if (_activeDocumentChanged)
                                        {
                                            _activeDocumentChanged = false;
                                            var targetUiDoc = uiApp.OpenAndActivateDocument(localDocPath);
                                            AttemptToChangeView(activeDocView, targetUiDoc);
                                        }

                                        container.SetNotificationWindow(lastWriteTimeUtc);
                                        // Closed without saving. The transaction inside
                                        // UpdateModelsFromDocument was already rolled back, so the
                                        // file on disk is left as it was.
                                        currentDocument.Close(false);
                                    }

                                    return new GenericDoableOperationResult<HashSet<DetailElementModel>>
                                    { OperationSucceeded = true, Return = collectedDetailElements.ToHashSet() };
                                }

                                container.IsActual = true;
                                collectedDetailElements.AddRange(container.DetailViewModels);

                                //Actual option is for new users with cache without images
                                CachedElements.SaveDocumentContainer(container);
                            }
                            else
                            {
                                // Reached only when no image update was asked, the document is not
                                // active and its file changed since caching. The old models are
                                // returned but saved with IsActual false to mark them stale.
                                collectedDetailElements.AddRange(container.DetailViewModels);
                                container.IsActual = false;
                                CachedElements.SaveDocumentContainer(container);
                            }
                        }
                        else
                        {
                            // No cache entry for this document: it is always collected from Revit
                            // and a new container is saved.
                            OpenOptions docOptions = new OpenOptions();
                            docOptions.DetachFromCentralOption =
                                DetachFromCentralOption.DoNotDetach;
                            docOptions.AllowOpeningLocalByWrongUser = false;
                            docOptions.Audit = false;
                            docOptions.IgnoreExtensibleStorageSchemaConflict = true;

                            var targetDoc = (isActualDoc ? activeDocument : rvCtx.App.OpenDocumentFile(documentModelPath, docOptions));
                            // Only a document opened here is disposed; the open one is shared.
                            using Autodesk.Revit.DB.Document? openedDocument = isActualDoc ? null : targetDoc;
                            Autodesk.Revit.DB.Document currentDocument = targetDoc;
                            // Here the container is titled with docName, whereas the image-update
                            // branch above uses the opened document's title.
                            var newDocumentContainer = new DocumentContainer(docName, requestedDocumentPath, databaseLocation);

                            var detailViews = DetailViews(currentDocument, newDocumentContainer);
                            detailViews.Wait();
                            var detailViewModels = detailViews.Result.ToHashSet();
                            //Non actual images sets state to cached images
                            if (isActualDoc)
                            {
                                // The active document always gets images, even when the caller did
                                // not ask for them.
                                isUpdateImage = true;
                            }

                            var cachedDocumentContainer =
                                UpdateModelsFromDocument(currentDocument, detailViewModels, isUpdateImage,
                                    newDocumentContainer);
                            collectedDetailElements.AddRange(cachedDocumentContainer.DetailViewModels);
                            // IsActual records whether images were exported, so a document
                            // collected without images is stored as not actual and reported stale
                            // on later calls.
                            cachedDocumentContainer.IsActual = isUpdateImage;
                            container = cachedDocumentContainer;
                            CachedElements.SaveDocumentContainer(container);

                            // Same restore-and-close sequence as in the image-update branch, for a
                            // document opened here.
                            if (!isActualDoc)
                            {
                                if (_activeDocumentChanged)
                                {
                                    _activeDocumentChanged = false;
                                    var targetUiDoc = uiApp.OpenAndActivateDocument(localDocPath);
                                    AttemptToChangeView(activeDocView, targetUiDoc);
                                }

                                currentDocument.Close(false);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and not rethrown; the call then reports success with
                        // whatever was collected before the failure.
                        _logger.Error(ex, "Error on RevitDetailElementCollector");
                    }
                    finally
                    {
                        // Runs on every exit from the inner try, including the early cloud-model
                        // return, so the handler does not stay attached after the call.
                        RevitCentral.Data.UiApp.ViewActivating -= UiAppOnViewActivating;
                    }

                    return new GenericDoableOperationResult<HashSet<DetailElementModel>>
                    { OperationSucceeded = true, Return = collectedDetailElements.ToHashSet() };
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on RevitDetailElementCollector");
            }

            return result;
        }

        /// <summary>
        /// Brings a cached model list in line with the live views, updating the caller's list
        /// through ref. Example: live ids {1,2,3} and cached ids {1,2,4}. Id 3 is removed from the
        /// cache and the live model 3 is added; id 4 is removed. After deduplication, every live
        /// model then overwrites its cached entry by id, so the result holds the live models 1, 2
        /// and 3.
        /// </summary>
        private void ActualizeContainer(int[] idsExisting, int[] idsCached, DetailViewModel[] detailElements,
            ref List<DetailViewModel> cachedCollection)
        {
            try
            {
                var missedIds = idsExisting.Where(x => !idsCached.Contains(x)).ToList();
                if (missedIds.Any())
                {
                    var newAddedItems = detailElements.Where(f => missedIds.Contains(f.Id));
                    // Stale entries with a new id are removed before the live ones are added, so
                    // each new id appears once.
                    cachedCollection.RemoveAll(x => missedIds.Contains(x.Id));
                    cachedCollection.AddRange(newAddedItems);
                }

                var missedCachedIds = idsCached.Where(x => !idsExisting.Contains(x)).ToList();
                if (missedCachedIds.Any())
                {
                    cachedCollection.RemoveAll(x => missedCachedIds.Contains(x.Id));
                }

                // Grouping first keeps one entry per id, so ToDictionary does not throw on
                // duplicate keys left in the cached list.
                var dictionaryOfElements = cachedCollection
                    .GroupBy(x => x.Id)
                    .Select(group => group.First())
                    .ToDictionary(x => x.Id, x => x);

                // Null live entries are skipped; every other live model replaces the cached model
                // with the same id.
                for (int i = 0; i < detailElements.Count(); i++)
                {
                    var detailElement = detailElements[i];
                    if (detailElement != null)
                    {
                        dictionaryOfElements[detailElement.Id] = detailElement;
                    }
                }

                // Reassigning the ref parameter hands a new list back to the caller's variable;
                // the dictionary does not guarantee the old order.
                cachedCollection = dictionaryOfElements.Values.ToList();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on RevitDetailElementCollector : ActualizeContainer");
            }
        }

        /// <summary>
        /// Fills the container with the given models, saves it, deletes its old image files and,
        /// when asked, exports fresh images. All of this happens inside a transaction that is
        /// rolled back, so the document itself is not changed. On error the container is returned
        /// as it stands at that point. The finally block logs the count and detaches the failure
        /// handler on every path.
        /// </summary>
        private DocumentContainer UpdateModelsFromDocument(Autodesk.Revit.DB.Document document,
            IEnumerable<DetailViewModel> detailViews, bool isUpdateImage, DocumentContainer documentContainer)
        {
            try
            {
                // Attached only for the duration of this method; the finally block removes it.
                RevitCentral.Data.App.FailuresProcessing += App_FailuresProcessing;


                using (Autodesk.Revit.DB.Transaction transaction = new Transaction(document, TransactionName))
                {
                    var detailViewModels = new List<DetailViewModel>();
                    transaction.Start();

                    detailViewModels.AddRange(detailViews);
                    // Appends rather than replaces, so a container that already holds models would
                    // gain these in addition.
                    documentContainer.DetailViewModels.AddRange(detailViewModels);
                    documentContainer.IsActual = isUpdateImage;
                    // The stamp is the file's current write time, which GetDetailElements later
                    // compares exactly against the file to decide whether the cache is still
                    // valid.
                    documentContainer.SavedDateStamp = File.GetLastWriteTime(documentContainer.Path).ToUniversalTime();
                    // The container is saved before its old images are deleted and before new ones
                    // are exported, so the saved models do not depend on the export succeeding.
                    CachedElements.SaveDocumentContainer(documentContainer);
                    CachedElements.RemoveImageFiles(documentContainer);

                    if (isUpdateImage)
                        UpdateImagesElements(document, documentContainer);


                    // Rolling back instead of committing discards anything the export may have
                    // changed in the document.
                    transaction.RollBack();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on RevitDetailElementCollector : UpdateModelsFromDocument");
                return documentContainer;
            }
            finally
            {
                _logger.Information(
                    $"Successfully collected {nameof(RevitDetailElementCollector)} : {documentContainer?.TitleName} container with {documentContainer?.DetailViewModels.Count} Elements");
                RevitCentral.Data.App.FailuresProcessing -= App_FailuresProcessing;
            }

            return documentContainer;
        }

        /// <summary>
        /// Both branches call DeleteWarning, so every failure message reported while the handler is
        /// attached is passed to DeleteWarning, whatever its definition id.
        /// </summary>
        private static void App_FailuresProcessing(object sender, FailuresProcessingEventArgs e)
        {
            var failuresAccessor = e.GetFailuresAccessor();
            var failures = failuresAccessor.GetFailureMessages();
            if (!failures.Any())
                return;


            foreach (var failure in failures)
            {
                if (failure.GetFailureDefinitionId().Equals(BuiltInFailures.RenderFailures.LightSourceInsideGeometry))
                    failuresAccessor.DeleteWarning(failure);
                else
                    failuresAccessor.DeleteWarning(failure);
            }
        }

        /// <summary>
        /// Exports one view's image; GetDetailViewModels calls it for each element when it is given
        /// a document. The export file path is built from the Root image folder and the owner id.
        /// Export errors are logged and not thrown.
        /// </summary>
        private void UpdateImageForElement(Autodesk.Revit.DB.Document document, Element element, int documentOwnerId)
        {
            // The Root folder is created on demand so the export always has a target directory.
            var imagesPath = Path.Combine(ImageStorageAccess.GetDefaultImageLibraryPath(), "Root");

            if (!Directory.Exists(imagesPath))
            {
                Directory.CreateDirectory(imagesPath);
            }

            // Settings are shared with the batch export: 512 pixels wide with horizontal fit, PNG
            // for both hidden-line and shaded views, 72 DPI, and a set of views chosen explicitly.
            ImageExportOptions imgOptions = new ImageExportOptions
            {
                FilePath = $"{imagesPath} {documentOwnerId}",
                FitDirection = FitDirectionType.Horizontal,
                HLRandWFViewsFileType = ImageFileType.PNG,
                ExportRange = ExportRange.SetOfViews,
                PixelSize = 512,
                ZoomType = ZoomFitType.FitToPage,
                ShadowViewsFileType = ImageFileType.PNG,
                ImageResolution = ImageResolution.DPI_72
            };
            imgOptions.SetViewsAndSheets(new List<ElementId>() { element.Id });

            try
            {
                document.ExportImage(imgOptions);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on RevitDetailElementCollector : UpdateImagesElements");
            }
        }

        /// <summary>
        /// Exports images for every view in the container in a single ExportImage call, using the
        /// container's HashId in the file path. The closing log line runs even after a logged
        /// error.
        /// </summary>
        private void UpdateImagesElements(Autodesk.Revit.DB.Document document, DocumentContainer documentContainer)
        {
            try
            {
                var imagesPath = Path.Combine(ImageStorageAccess.GetDefaultImageLibraryPath(), "Root");

                if (!Directory.Exists(imagesPath))
                {
                    Directory.CreateDirectory(imagesPath);
                }

                // The models are copied into an IRevitEntity list because that is the parameter
                // type GetViewsForExport takes.
                List<IRevitEntity> detailViewModels = new List<IRevitEntity>();
                detailViewModels.AddRange(documentContainer.DetailViewModels);
                var detailViews = GetViewsForExport(document, detailViewModels).ToList();
                // If no model maps to a view in this document, nothing is exported and the method
                // returns before the success log.
                if (!detailViews.Any())
                {
                    _logger.Information("No elements where detected in the model: " + document.RetrieveLocalPath());
                    return;
                }

                ImageExportOptions imgOptions = new ImageExportOptions
                {
                    FilePath = $"{imagesPath} {documentContainer.HashId}",
                    FitDirection = FitDirectionType.Horizontal,
                    HLRandWFViewsFileType = ImageFileType.PNG,
                    ExportRange = ExportRange.SetOfViews,
                    PixelSize = 512,
                    ZoomType = ZoomFitType.FitToPage,
                    ShadowViewsFileType = ImageFileType.PNG,
                    ImageResolution = ImageResolution.DPI_72
                };
                imgOptions.SetViewsAndSheets(detailViews);

                try
                {
                    document.ExportImage(imgOptions);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error on RevitDetailElementCollector : UpdateImagesElements");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on RevitDetailElementCollector : UpdateImagesElements");
            }

            _logger.Information(
                $"Successfully Update Images {nameof(RevitDetailElementCollector)} : {documentContainer?.TitleName} container with {documentContainer?.DetailViewModels.Count} Elements");
        }

        /// <summary>
        /// Switches the given UI document to the view: a non-internal view is set through
        /// RequestViewChange, an internal one by assigning ActiveView. A failure is logged as a
        /// warning and is not rethrown.
        /// </summary>
        private void AttemptToChangeView(View activeView, UIDocument uiDocument)
        {
            try
            {
                if (activeView.ViewType != ViewType.Internal)
                {
                    uiDocument.RequestViewChange(activeView);
                }
                else
                {
                    uiDocument.ActiveView = activeView;
                }
            }
            catch (Exception ex)
            {
                _logger.Warning("Attempt to set view" + activeView.Name + " because it is internal view \n " + ex.StackTrace +
                                " \n " + ex.Message);
            }
        }

        /// <summary>
        /// Compares the local paths of the documents owning the current and the new view. When they
        /// differ, it records that the active document changed, then asks for the view that is
        /// currently active to be shown again in the active UI document. If the sender is not a
        /// UIApplication, or there is no current view, it does nothing.
        /// </summary>
        private void UiAppOnViewActivating(object sender, ViewActivatingEventArgs e)
        {
            var uiApp = sender as UIApplication;
            if (uiApp == null)
                return;
            try
            {
                var activeView = e.CurrentActiveView;
                if (activeView == null) return;

                string currentDocPath = activeView.Document.RetrieveLocalPath();
                string targetDocPath = e.NewActiveView.Document.RetrieveLocalPath();

                if (currentDocPath != targetDocPath)
                    _activeDocumentChanged = true;

                this.AttemptToChangeView(activeView, uiApp.ActiveUIDocument);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on RevitDetailElementCollector : UiAppOnViewActivating");
            }
        }

        /// <summary>
        /// Maps cached entity ids to element ids for export. A DetailViewModel is kept only if its
        /// element is a View; other entities are added directly. An id with no element makes
        /// revitElement null; the resulting exception is caught and logged for that id, and the
        /// loop carries on with the rest.
        /// </summary>
        private HashSet<ElementId> GetViewsForExport(Autodesk.Revit.DB.Document document,
            List<IRevitEntity> detailElementModels)
        {
            try
            {
                HashSet<ElementId> viewsToExport = new HashSet<ElementId>();
                detailElementModels.ForEach((detailElementModel) =>
                {
                    try
                    {
                        var revitElement =
                            document.GetElement(new ElementId(detailElementModel.Id));
                        if (detailElementModel is DetailViewModel)
                        {
                            if (revitElement is View revitElementDetail)
                                viewsToExport.Add(revitElementDetail.Id);
                        }
                        else
                        {
                            viewsToExport.Add(revitElement.Id);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, $"Error on {detailElementModel.Id} : {nameof(this.GetViewsForExport)}");
                    }
                });
                _logger.Information($"Successfully get views {viewsToExport.Count} ");
                return viewsToExport;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on RevitDetailElementCollector : GetViewsForExport");
            }

            // Reached only if the outer loop throws; callers then see an empty set and skip the
            // export.
            return Enumerable.Empty<ElementId>().ToHashSet();
        }


        /// <summary>
        /// Only awaits when no container is given, and it resolves one in order: the given
        /// container, then the cached container found by title and local path, then a new container
        /// pointing at the default library JSON. It returns the models built from the document's
        /// drafting, legend and detail views, or an empty sequence on error.
        /// </summary>
        private async Task<IEnumerable<DetailViewModel>> DetailViews(Autodesk.Revit.DB.Document doc,
            DocumentContainer? documentContainer = default)
        {
            try
            {
                // Collects elements of the Views category; GetViewsFromElements narrows them to
                // the view types that are kept.
                var views = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Views);
                var localPathName = doc.RetrieveLocalPath();
                if (documentContainer == null)
                    documentContainer = await CachedElements.GetDocumentContainer(doc.Title,
                        localPathName);

                if (documentContainer == null)
                    documentContainer = new DocumentContainer(doc.Title, localPathName,
                        ImageStorageAccess.GetDefaultLibraryJsonFullName());
                var viewElements = GetViewsFromElements(views.ToElements());
                _logger.Information(
                    $"Views founded in project {doc.PathName} : {viewElements.Count()}");

                // No document is passed, so no per-element image export happens here.
                return this.GetDetailViewModels(viewElements, documentContainer);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on RevitDetailElementCollector : DetailViews");
            }

            return Enumerable.Empty<DetailViewModel>();
        }

        /// <summary>
        /// Keeps only views whose type id is not the invalid value -1 and whose ViewType is
        /// drafting, legend or detail; any other element is dropped. Returns an empty list on
        /// error.
        /// </summary>
        public List<Element> GetViewsFromElements(IEnumerable<Element> elements)
        {
            try
            {
                // Materialised once so that the Any check and the query do not enumerate the
                // source twice.
                elements = elements.ToArray();
                if (!elements.Any())
                    return new List<Element>();

                return
                    (from viewElement in elements
                        where viewElement is View view &&
                              view.GetTypeId().IntegerValue != -1 && (ViewType.DraftingView == view.ViewType ||
                              ViewType.Legend == view.ViewType || ViewType.Detail == view.ViewType)
                        select viewElement).ToList();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on RevitDetailElementCollector : GetViewsFromElements");
            }

            return Enumerable.Empty<Element>().ToList();
        }

        /// <summary>
        /// Builds one DetailViewModel per supported view, tagging each with its DetailElementType
        /// and owning container. A null container is logged and gives an empty set. When a document
        /// is supplied, each element's image is exported before its model is built.
        /// </summary>
        public IEnumerable<DetailViewModel> GetDetailViewModels(IEnumerable<Element> detailViews,
            DocumentContainer documentContainer, Autodesk.Revit.DB.Document? document = default)
        {
            HashSet<DetailViewModel> detailViewModels = new HashSet<DetailViewModel>();
            if (documentContainer == null)
            {
                _logger.Error($"Empty document container for views: {detailViews}");
                return detailViewModels;
            }

            try
            {
                foreach (var element in detailViews)
                {
                    if (document is not null)
                    {
                        this.UpdateImageForElement(document, element, documentContainer.HashId);
                    }

                    // The per-element try means one failing view is logged and skipped without
                    // stopping the others.
                    try
                    {
                        DetailViewModel? viewModel = null;
                        if (element is View view)
                        {
                            var parameterValues = DetailViewService.GetViewParameters(view);
                            // Each arm also assigns viewModel inside the expression. Views from
                            // GetViewsFromElements never reach the Section arm, which maps to
                            // SectionView only when a caller passes section views directly; any
                            // other type yields null and is skipped.
                            viewModel =
                            view.ViewType switch
                            {
                                ViewType.Legend => viewModel = new DetailViewModel(view.ViewType.ToString(),
                                    element.Name, parameterValues, element.Id.IntegerValue, documentContainer,
                                    DetailElementType.Legend),
                                ViewType.DraftingView => viewModel = new DetailViewModel(view.ViewType.ToString(),
                                    element.Name, parameterValues, element.Id.IntegerValue, documentContainer,
                                    DetailElementType.DraftingView),
                                ViewType.Section => viewModel = new DetailViewModel(view.ViewType.ToString(),
                                    name: element.Name, parameterValues, element.Id.IntegerValue, documentContainer,
                                    DetailElementType.SectionView),
                                ViewType.Detail => viewModel = new DetailViewModel(view.ViewType.ToString(),
                                    element.Name, parameterValues,
                                    element.Id.IntegerValue, documentContainer, DetailElementType.DetailView),
                                _ => null
                            };

                            if (viewModel != null)
                            {
                                detailViewModels.Add(viewModel);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Error on RevitDetailElementCollector : GetDetailViewModels");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on RevitDetailElementCollector : GetDetailViewModels");
            }

            // Returns a copy of the set, so callers can modify it freely.
            return detailViewModels.ToHashSet();
        }
    }
}
