/*
 * Checks, copies and places detail views for the active Revit document. The Revit-side work goes
 * to a SheetViewportPlacementEvent, and its results become DetailViewModel objects. The operations
 * decide whether a view belongs to the open document by hashing the document title plus its local
 * path, or plus the "Never Saved Before" marker when there is no path, and comparing that hash
 * with the model's DocumentOwnerId. CanCreateNewDetailElement returns a message string,
 * CopyDetailElement hands a view model and the active view to CopyElementFromFile, and
 * CreateNewDetailElement places a view of the open document on the active sheet. Exceptions are
 * logged and turned into a message or a null result.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using Alreto.Common.RevitAPI;
using Alreto.Common.RevitExtender;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Revit.FamilyStudio.Models.Documents;
using Alreto.Revit.FamilyStudio.Models.DetailElements;
using Alreto.Revit.FamilyStudio.Models.DetailElements.Contractors;
using Alreto.Revit.FamilyStudio.RevitLayer.RevitEvents;
using Alreto.Revit.FamilyStudio.Views.Controls;
using System.Diagnostics.CodeAnalysis;
using Alreto.Revit.FamilyStudio.Helpers;
using Serilog;

namespace Alreto.Revit.FamilyStudio.Services.DetailElements
{
    /// <summary>
    ///     Provides methods for the placement operations for detail elements.
    /// </summary>
    public class DetailElementPlacement
    {
        /// <summary>
        /// Runs the Revit-side check, copy and create steps for all three operations.
        /// </summary>
        private readonly SheetViewportPlacementEvent _sheetViewportPlacementEvent;
        private readonly ILogger _logger;
        public DetailElementPlacement(SheetViewportPlacementEvent sheetViewportPlacementEvent
        , ILogger logger)
        {
            _logger = logger;
            _sheetViewportPlacementEvent = sheetViewportPlacementEvent;
        }

        /// <summary>
        ///     Checks whether an element can be created based on the given detailEntity.
        /// </summary>
        /// <returns>The result message of the check, or an empty string if the entity is not a view.</returns>
        public async Task<string> CanCreateNewDetailElement(IDetailEntity detailEntity)
        {
            // Any exception, including one from the placement event, is caught below and returned
            // as a message instead of propagating.
            try
            {
                Document document = RevitCentral.Data.Doc;

                View view;

                // Only DetailViewModel entities are checked; any other entity falls through to the
                // empty string.
                if (detailEntity is DetailViewModel detailViewModel)
                {
                    ElementId viewId = new(detailViewModel.Id);
                    string pathName = document.RetrieveLocalPath();
                    // An unsaved project's views are recorded under this marker text, not its empty path.
                    pathName = string.IsNullOrEmpty(pathName) ? "Never Saved Before" : pathName;

                    // A view recorded for another document cannot be placed directly, so the
                    // caller is told to copy it first. For example, the same title saved at a new
                    // path hashes differently and so also counts as foreign.
                    if (HashGenerator.FromString(RevitCentral.Data.Doc.Title + pathName) != detailViewModel.DocumentOwnerId)
                        return "Can create after copying";

                    // The stored Id must still resolve to a View in this document; a deleted id or
                    // a non-view element stops here.
                    if (document.GetElement(viewId) is View tempView)
                        view = tempView;
                    else
                        return "This view cannot be used for placement";

                    // The check runs on a thread-pool thread and is awaited without capturing the
                    // calling context, so the code after the await may continue off the UI thread.
                    Task<GenericDoableOperationResult<string>> taskView = Task.Run(() 
                        => _sheetViewportPlacementEvent.CanCreate(view, document));
                    
                    await taskView.ConfigureAwait(false);

                    // Reading Result does not block here because the awaited task has already
                    // completed.
                    return taskView.Result.Return;
                }

                return string.Empty;
            }
            catch (Exception e)
            {
                // The same text is logged and returned, so the caller receives the exception
                // message.
                _logger.Error(e, $"Cannot create because of {e.Message}");
                return $"Cannot create because of {e.Message}";
            }
        }

        /// <summary>
        ///     Creates an instance of the element based on the given detailEntity.
        /// </summary>
        public async Task<DetailElementModel?> CopyDetailElement(DetailElementModel detailEntity)
        {
            try
            {
                // A model that is not a view throws here and lands in the general catch below, so
                // the method returns null rather than throwing.
                if (detailEntity is not DetailViewModel detailViewModel)
                    throw new ArgumentNullException(nameof(detailViewModel), "DetailViewModel cannot be null.");

                // The active view is the copy target; unlike CreateNewDetailElement, it need not
                // be a sheet.
                GenericDoableOperationResult<View> result = await SheetViewportPlacementEvent.GetCurrentView();

                View activeView = result.Return;
                string pathName = RevitCentral.Data.Doc.RetrieveLocalPath();

                // Uses the same marker as the ownership checks, so an unsaved document is
                // recognised below.
                pathName = string.IsNullOrEmpty(pathName) ? "Never Saved Before" : pathName;

                // The copy runs on a thread-pool thread; when OperationSucceeded is false the
                // method returns null and logs nothing.
                Task<GenericDoableOperationResult<View>> task = Task.Run(() 
                    => _sheetViewportPlacementEvent.CopyElementFromFile(detailViewModel, activeView));

                await task.ConfigureAwait(false);

                GenericDoableOperationResult<View> taskResult = task.Result;
                if (!taskResult.OperationSucceeded)
                {
                    return null;
                }

                View view = taskResult.Return;
                // The container for the current document may be null, and the two cases below
                // handle that.
                DocumentContainer documentOwner = await CachedElements.GetCurrentDocumentContainer();

                // With no container but a real path, the copy has already been made in Revit, yet
                // the caller gets null and the user gets a warning queued on the current thread's
                // dispatcher, so no model exists for the copied view.
                if (documentOwner == null && pathName != "Never Saved Before")
                {
                    Dispatcher.CurrentDispatcher.BeginInvoke(
                        new Action(() => MessageBoxDisplay.ShowSync(
                                "Your view has been copied with warning. Since you have never saved an open project copied views will not be displayed. Please save your project",
                                "Warning",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning)));

                    return null;
                }

                // Only a found container or an unsaved document gets here; an unsaved document
                // gets a fresh container pointing at the default view library JSON file.
                documentOwner ??= new DocumentContainer(RevitCentral.Data.Doc.Title, pathName, ImageStorageAccess.GetDefaultLibraryJsonFullName());

                // The new model describes the copied view (its type, name, parameters and new
                // element id) but keeps the source model's image and DetailElementType.
                DetailViewModel newDetailViewModel = new(
                    view.ViewType.ToString(),
                    view.Name,
                    DetailViewService.GetViewParameters(view),
                    view.Id.IntegerValue,
                    documentOwner,
                    detailViewModel.DetailElementType)
                    {
                        Image = detailViewModel.Image
                    };

                // The thumbnail shows only when an image path is set and that file exists on disk.
                newDetailViewModel.ThumbnailVisible = !string.IsNullOrEmpty(newDetailViewModel.Image) && File.Exists(newDetailViewModel.Image);
                // The property is read only for whatever its getter does; the value is discarded.
                _ = newDetailViewModel.IsContentLoadedToProject;

                _logger.Information("View copied");
                return newDetailViewModel;
            }
            catch (FileNotFoundException ex)
            {
                // A missing file is the one failure shown to the user; every other exception is
                // only logged.
                _logger.Error(ex, $"Cannot create element FileNotFoundException: {ex.Message}");
                MessageBoxDisplay.ShowSync(
                    ex.Message,
                    "Project not found",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return null;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Cannot create element {ex.Message}");
                return null;
            }
        }

        /// <summary>
        ///     Creates a new element in the active Revit document based on the given detailEntity.
        /// </summary>
        public async Task<IDetailEntity?> CreateNewDetailElement(DetailElementModel detailEntity,
            IWindowService windowService)
        {
            try
            {
                Document document = RevitCentral.Data.Doc;

                // As in CopyDetailElement, a model that is not a view throws into the general
                // catch and yields null.
                if (detailEntity is not DetailViewModel detailViewModel)
                    throw new ArgumentNullException(nameof(detailViewModel), "Detail View Model cannot be null.");

                ElementId viewId = new(detailViewModel.Id);

                View view = null;
                GenericDoableOperationResult<View> result = await SheetViewportPlacementEvent.GetCurrentView();
                // Views can be placed only on a sheet; any other active view gets a warning queued
                // on the dispatcher at Send priority and a null result.
                if (result.Return is not ViewSheet activeView)
                {
                    windowService.BeginInvokeFromDispatcher(DispatcherPriority.Send, () => MessageBoxDisplay.ShowAsync(
                        $"The View {detailEntity.Name} cannot be placed on active view because it is not a sheet view.",
                        "Create element warning",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning,
                        MessageBoxResult.None));
                    return null;
                }

                string pathName = document.RetrieveLocalPath();

                pathName = string.IsNullOrEmpty(pathName) ? "Never Saved Before" : pathName;

                // The view is looked up only when it belongs to this document: by owner hash here,
                // or, in the branch below, for an unsaved document whose title matches. The lookup
                // tries the stored id first and uses the first non-type View with the same name
                // only when the id resolves to nothing. If the id resolves to an element that is
                // not a View, the name is not tried and view stays null.
                if (HashGenerator.FromString(RevitCentral.Data.Doc.Title + pathName) == detailViewModel.DocumentOwnerId)
                {
                    // Try to retrieve view by viewId
                    if ((document.GetElement(viewId) ?? new FilteredElementCollector(document).OfClass(typeof(View))
                        .WhereElementIsNotElementType().ToElements()
                        .FirstOrDefault(e => e.Name == detailEntity.Name)) is View newView)
                        view = newView;
                    else
                    {
                        _logger.Information("Cannot find view with id {viewId} in document {documentName}", viewId, document.Title);
                    }
                }
                else if (pathName == "Never Saved Before" && detailEntity.DocumentOwnerName == RevitCentral.Data.Doc.Title)
                {
                    // Try to retrieve view by viewId
                    if ((document.GetElement(viewId) ?? new FilteredElementCollector(document).OfClass(typeof(View))
                        .WhereElementIsNotElementType().ToElements()
                        .FirstOrDefault(e => e.Name == detailEntity.Name)) is View newView)
                        view = newView;
                    else
                    {
                        _logger.Information("Cannot find view with id {viewId} in document {documentName}", viewId, document.Title);
                    }
                }

                // Covers both a failed lookup and a view from another document; no message is
                // shown for either.
                if (view == null)
                {
                    return null;
                }

                // Awaited without the calling context, so the rest may run off the UI thread.
                GenericDoableOperationResult<DetailViewModel> taskResult = await _sheetViewportPlacementEvent.Create(view, activeView).ConfigureAwait(false);

                // A null Return means no model came out of the placement, and the caller gets
                // null.
                if (taskResult.Return == null)
                {
                    return null;
                }

                DetailViewModel newDetailViewModel = taskResult.Return;
                newDetailViewModel.Image = detailViewModel.Image;

                _logger.Information("Successful element created");
                return newDetailViewModel;
            }
            catch (FileNotFoundException ex)
            {
                _logger.Error(ex, $"Cannot create element FileNotFoundException: {ex.Message}");
                // Here the asynchronous message box is started but not awaited before null is
                // returned.
                MessageBoxDisplay.ShowAsync(
                    ex.Message,
                    "Project not found",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return null;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Cannot create element {ex.Message}");
                return null;
            }
        }
    }
}
