/*
 * Copies views from library project documents into the open Revit model and places views on
 * sheets, with every public operation running its Revit work through
 * RevitContextUtilities.DoInRevitContextAsync. CopyElementFromFile opens the source project,
 * copies the view and then its view-owned elements inside one transaction, and attaches two
 * handlers only while that work runs: App_FailuresProcessing records pasted names that Revit
 * renamed on conflict, and Application_DocumentChangedOnCopy captures the View added by the
 * commit. Create and PlaceView attach Application_DocumentChanged around PromptToPlaceViewOnSheet
 * to learn which view ended up in a new Viewport. CanCreate places a duplicate on the active sheet
 * as a trial and then rolls it back. The handlers write into instance fields, so calls made on one
 * instance share that state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Alreto.Common.RevitAPI;
using Alreto.Common.RevitExtender;
using Alreto.Common.RevitExtender.Discards;
using Alreto.Revit.FamilyStudio.Helpers.DetailElements;
using Alreto.Revit.FamilyStudio.Models.DetailElements;
using Alreto.Revit.FamilyStudio.Models.Documents;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Services.DetailElements;
using Alreto.Revit.FamilyStudio.Services.Settings;
using Alreto.Revit.FamilyStudio.ViewModels;
using Alreto.Revit.FamilyStudio.Views.Controls;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Events;
using RandomString = Alreto.Revit.FamilyStudio.Helpers.RandomString;

namespace Alreto.Revit.FamilyStudio.RevitLayer.RevitEvents
{
    /// <summary>
    /// Results come back wrapped in GenericDoableOperationResult. User cancellations and missing
    /// elements give OperationSucceeded false with no Exception, while caught exceptions are
    /// wrapped in an AggregateException.
    /// </summary>
    public class SheetViewportPlacementEvent
    {
        /// <summary>
        /// Holds the ViewId of the most recent Viewport that Application_DocumentChanged saw added.
        /// It is set to null before each placement prompt, so a value still null afterwards means
        /// nothing was placed.
        /// </summary>
        private ElementId _createdViewId;
        /// <summary>
        /// Assigned only by Application_DocumentChangedOnCopy, during the copy commit.
        /// CopyElementFromFile reads it afterwards to get the copied view as the current model now
        /// holds it.
        /// </summary>
        private View? _copiedView;
        /// <summary>
        /// Maps an original name to the name Revit gave the pasted element. It is rebuilt empty on
        /// every failures-processing pass while App_FailuresProcessing is attached, so it must be
        /// read before another transaction commits.
        /// </summary>
        private Dictionary<string, string> _conflictedOldNewName;
        private readonly Serilog.ILogger _logger;
        /// <summary>
        /// The name given to the transaction in each operation. CopyElementFromFile renames the
        /// same transaction object with SetName for its follow-up steps.
        /// </summary>
        private const string TransactionName = "Create new detail element";

        public SheetViewportPlacementEvent(Serilog.ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Uses one Transaction object that is started, committed and started again under new
        /// names. The finally block closes the source document without saving, rolls back any
        /// transaction still open, detaches the failures handler and asks to switch back to
        /// originView, on every exit path.
        /// </summary>
        public Task<GenericDoableOperationResult<View?>> CopyElementFromFile(
            DetailElementModel detailEntity, View originView)
        {
            return RevitContextUtilities.DoInRevitContextAsync(() =>
            {
                var currentDocument = RevitCentral.Data.Doc;
                // Declared outside the try block so that the finally block can close it. It is set
                // to null once it has been closed early.
                Document? document = null;
                using var transaction = new Transaction(currentDocument, TransactionName);
                _createdViewId = null;
                try
                {
                    // Blocks on the lookup task with .Result while already inside the Revit
                    // context.
                    document = RevitDocumentReceiver.GetDocumentByTitle(detailEntity).Result;
                    if (document == null)
                    {
                        // The FileNotFoundException catch below picks this up and shows its
                        // message in a "Project not found" box.
                        throw new System.IO.FileNotFoundException("Family Studio was unable to load the following view into Revit because the project not found:" +
                                                        "\r\n\r\n" +
                                                        detailEntity.DocumentOwnerPath +
                                                        "\r\n\r\n" +
                                                        "That project may have been moved, renamed, or deleted since your Family Studio search library " +
                                                        "was last updated." +
                                                        "\r\n\r\n" +
                                                        "Please use the tools in Family Studio's \"Folders to Search\" window to ensure your search library " +
                                                        "is pointing at the current locations of all the projects you want to work with." +
                                                        "\r\n\r\n" +
                                                        "If you need any help with this, please reach out to Alreto Support for help at support@familystudio-help.example or 555-0100.");
                    }

                    // Only sheet views and legends skip the confirmation. Drafting, section and
                    // detail views all ask the user before copying.
                    if (detailEntity.DetailElementType is not DetailElementType.SheetView and not DetailElementType.Legend)
                    {
                        Host.Instance.GetService<MainViewModel>().WindowFocusRequested = true;
                        var result = MessageBoxDisplay.ShowSync("This view has a binding to the geometry of another file, " +
                                                                "after copying all elements that were bound to this geometry will be lost. " + 
                                                                "Should we copy this view?",
                            "Revit warning",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question,
                            MessageBoxResult.No,
                            MessageBoxOptions.DefaultDesktopOnly,
                            MessageBoxType.Information,
                            AlretoMessageBoxOptions.OkCancel,
                            500);
                        // Only an explicit No cancels; any other result goes on with the copy.
                        // Returning here happens before the transaction starts, so the finally
                        // block has nothing to roll back.
                        if (result == MessageBoxResult.No)
                        {
                            return new GenericDoableOperationResult<View?>
                            {
                                OperationSucceeded = false,                            
                            };
                        }
                    }

                    // Attached before Start so that the failures raised by this transaction's
                    // commit are parsed for renamed names.
                    RevitCentral.Data.App.FailuresProcessing += App_FailuresProcessing;
                    transaction.Start();
                    // detailEntity.Id is read as an element id in the source project. If that id
                    // no longer resolves, the first non-type View with the same Name is used in
                    // its place.
                    var elementId = new ElementId(detailEntity.Id);
                    if (document.GetElement(elementId) is null)
                    {
                        elementId = new FilteredElementCollector(document)
                            .OfClass(typeof(View))
                            .WhereElementIsNotElementType()
                            .ToElements().FirstOrDefault(e => e.Name == detailEntity.Name)?.Id;
                    }

                    // Null here means the name fallback also found no view. The transaction
                    // already started is rolled back by the finally block, and the message box is
                    // not awaited.
                    if (elementId is null)
                    {
                        Log.Warning($"Element {elementId} not in document");
                        MessageBoxDisplay.ShowAsync("Element is not exist in a located project. Please update the library folder.",
                            "Warning",
                            MessageBoxButton.OKCancel,
                            MessageBoxImage.None,
                            MessageBoxResult.None,
                            MessageBoxOptions.DefaultDesktopOnly,
                            MessageBoxType.Information,
                            AlretoMessageBoxOptions.OkCancel);
                        return new GenericDoableOperationResult<View?>
                        {
                            OperationSucceeded = false,
                        };
                    }

                    var elementIds = new Collection<ElementId>() { elementId };
                    var copyOptions = new CopyPasteOptions();
                    var viewElementOnOriginal = document.GetElement(elementId);
                    // Reached when the id does not resolve in the source project. The same integer
                    // id is then tried in the current model, and a View found there counts as
                    // already copied.
                    if (viewElementOnOriginal == null)
                    {
                        var viewElementOnCurrent = currentDocument.GetElement(elementId);
                        if (viewElementOnCurrent is View viewCopiedToCurrentDocument)
                        {
                            // In this case the view has been copied to the current document already but
                            // the original document that it was copied from doesn't have it.  This 
                            // won't have any naming conflict because it's already there with the 
                            // (presumably correct) name it has.
                            transaction.RollBack();
                            document?.Close(false);
                            return new GenericDoableOperationResult<View?>
                            {
                                OperationSucceeded = true,
                                Return = viewCopiedToCurrentDocument
                            };                            
                        }
                        
                        // The id matches nothing in either document, or matches a non-View in the
                        // current model. Both cases report failure without an exception.
                        Log.Warning($"Element {elementId} not in document");
                        MessageBoxDisplay.ShowAsync("Element is not exist in a located project. Please update the library folder.",
                            "Warning",
                            MessageBoxButton.OKCancel,
                            MessageBoxImage.None,
                            MessageBoxResult.None,
                            MessageBoxOptions.DefaultDesktopOnly,
                            MessageBoxType.Information,
                            AlretoMessageBoxOptions.OkCancel);
                        return new GenericDoableOperationResult<View?>
                        {
                            OperationSucceeded = false,
                        };
                    }
                    
                    // CopyNameHandler decides how to handle pasted types whose names already exist
                    // in the current model.
                    copyOptions.SetDuplicateTypeNamesHandler(new CopyNameHandler());
                    // A non-View element shows a warning and then throws. The general catch below
                    // shows a second box with the exception text and returns the failure.
                    if (viewElementOnOriginal is not View viewElement)
                    {
                        Log.Warning($"Element {elementId} not in document");
                        MessageBoxDisplay.ShowAsync("Element is not exist in a located project. Please update the library folder.",
                            "Warning",
                            MessageBoxButton.OKCancel,
                            MessageBoxImage.None,
                            MessageBoxResult.None,
                            MessageBoxOptions.DefaultDesktopOnly,
                            MessageBoxType.Information,
                            AlretoMessageBoxOptions.OkCancel);
                        throw new Exception("CopyElementFromFile Element is not exist in document");
                    }
                    // Collects elements that belong to this view and have a Location. They are
                    // copied after the view, using the view-to-view overload, once the copied view
                    // exists.
                    var viewElementsId = new FilteredElementCollector(document, viewElement.Id).ToElements()
                        .Where(x => x.Location != null &&
                                    x.OwnerViewId.IntegerValue == viewElement.Id.IntegerValue)
                        .Select(x => x.Id)
                        .ToList();
                    ICollection<ElementId>? ids = null;

                    try
                    {
                        // Copies across documents with no offset. ids receives the new element ids
                        // in the current model.
                        ids = ElementTransformUtils.CopyElements(document, elementIds, currentDocument, Transform.Identity, copyOptions);
                    }
                    catch (System.InvalidOperationException ioe)
                    {
                        // On InvalidOperationException the copy is tried once more with a zero
                        // translation. If that retry succeeds, the first exception is only logged
                        // and the copy carries on.
                        try
                        {
                            ids = ElementTransformUtils.CopyElements(document, elementIds, currentDocument, Transform.CreateTranslation(new XYZ(0, 0, 0)), copyOptions);
                        }
                        catch (System.InvalidOperationException ioe2)
                        {

                            // If the retry also fails, the original exception is logged and a new
                            // Exception is thrown. The general catch of the method reports it.
                            Log.Error(ioe, "Error on SheetViewportPlacementEvent");
                            throw new Exception("");
                        }
                        catch (Exception e)
                        {
                            Log.Error(ioe, "Error on SheetViewportPlacementEvent");
                            throw new Exception("");
                        }

                        Log.Error(ioe, "Error on SheetViewportPlacementEvent");
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error on SheetViewportPlacementEvent");
                        throw;
                    }

                    // Treats the first returned id as the view. An empty result maps to id -1,
                    // which resolves to no element and takes the throw below.
                    ElementId newElementId = ids.Any() ? ids.FirstOrDefault() : new ElementId(-1);
                    var newElement = currentDocument.GetElement(newElementId);
                    if (newElement is not View copiedView)
                    {
                        throw new Exception("CopyElementFromFile Cant find copied element in document");
                    }

                    // Captured before the commit so that the view can be given this name again
                    // after the type-conflict clean-up.
                    var copiedViewName = copiedView.Name;
                    // View-owned elements are copied only when the source view has any.
                    if (viewElementsId.Any())
                    {
                        // Maps positions from the source view into the copied view. On
                        // ArgumentException it falls back to a zero translation and then to
                        // identity. A failure on the last attempt is raised inside a catch clause,
                        // so it skips the sibling catch and reaches the method's outer catch.
                        var transform = ElementTransformUtils.GetTransformFromViewToView(viewElement, copiedView);
                        try
                        {
                            ElementTransformUtils.CopyElements(viewElement, viewElementsId, copiedView, transform, copyOptions);
                        }
                        catch (Autodesk.Revit.Exceptions.ArgumentException ae)
                        {
                            try
                            {
                                transform = Transform.CreateTranslation(new XYZ(0, 0, 0));
                                ElementTransformUtils.CopyElements(viewElement, viewElementsId, copiedView, transform, copyOptions);
                            }
                            catch (Autodesk.Revit.Exceptions.ArgumentException ae2)
                            {
                                ElementTransformUtils.CopyElements(viewElement, viewElementsId, copiedView, Transform.Identity, copyOptions);
                            }
                        }
                        catch (Exception e)
                        {
                                // For other exceptions, only DetailLine and IndependentTag
                                // elements are copied, with identity. Any error there is logged
                                // and ignored, so the view copy itself still goes ahead.
                                Log.Warning(e, "Handled Warning on SheetViewportPlacementEvent");
                            try
                            {
                                viewElementsId = new FilteredElementCollector(document, viewElement.Id).ToElements()
                                    .Where(x =>
                                    {
                                        var isValid = x.Location != null &&
                                                      x.OwnerViewId.IntegerValue == viewElement.Id.IntegerValue;
                                        if (isValid)
                                        {
                                            isValid = x is DetailLine or IndependentTag;
                                        }
                                            
                                        return isValid;
                                    })
                                    .Select(x => x.Id)
                                    .ToList();
                                if (viewElementsId.Any())
                                {
                                    ElementTransformUtils.CopyElements(viewElement, viewElementsId, copiedView, Transform.Identity, copyOptions);
                                }
                            }
                            catch (Exception e2)
                            {
                                Log.Error(e2, "Handled error on SheetViewportPlacementEvent");
                            }


                        }
                    }

                    _logger.Information("Element successfully copied " + newElement.Name);
                    // Attached only around Commit, so that the handler sees just the elements this
                    // transaction added.
                    currentDocument.Application.DocumentChanged += Application_DocumentChangedOnCopy;
                    transaction.Commit();
                    currentDocument.Application.DocumentChanged -= Application_DocumentChangedOnCopy;
                    // If the commit added no View, the copy is treated as failed and the library
                    // document is closed, here and not again in the finally block.
                    if (_copiedView == null)
                    {
                        document?.Close(false);
                        document = null;
                        return new GenericDoableOperationResult<View?>
                        {
                            OperationSucceeded = false,
                        }; ;
                    }

                    // Example: if pasting renamed a type "T" to "T 2", the map holds "T" → "T 2".
                    // Elements in the copied view named "T 2" are then moved to the existing "T"
                    // type.
                    if (_conflictedOldNewName.Any())
                    {
                        // Elements are taken from the copied view only, while types come from the
                        // whole model, so an existing type anywhere can be matched.
                        var elements = new FilteredElementCollector(currentDocument, _copiedView.Id).ToElements();
                        var elementTypes = new FilteredElementCollector(currentDocument).WhereElementIsElementType().ToElements();
                        foreach (var conflictedOldNewName in _conflictedOldNewName)
                        {
                            // Matches elements by Name against the pasted name, skipping any that
                            // an earlier pass has already deleted.
                            var elementsToType = elements.Where(e => e.IsValidObject && e.Name == conflictedOldNewName.Value).ToArray();
                            if (elementsToType.Any())
                            {
                                // Looks up the type that already existed in this model under the
                                // original name. If no such type is found, the renamed elements
                                // are left as they are. A type removed for an earlier rename is
                                // skipped.
                                var oldNameType = elementTypes.FirstOrDefault(e => e.IsValidObject && e.Name == conflictedOldNewName.Key);
                                if (oldNameType != null)
                                {
                                    // The types pasted under the new name, taken before the
                                    // elements move to the original type.
                                    var renamedTypeIds = elementsToType.Select(e => e.GetTypeId()).Distinct().ToArray();
                                    try
                                    {
                                        // The first commit has closed the transaction, so a new
                                        // one is opened under a new name. After it is committed
                                        // for one conflict entry, the next entry opens another.
                                        if (!currentDocument.IsModifiable)
                                        {
                                            transaction.SetName("Delete views renamed elements view");
                                            transaction.Start();
                                        }
                                        foreach (var element in elementsToType)
                                        {
                                            try
                                            {
                                                // If no transaction could be opened, every element
                                                // is skipped rather than changed.
                                                if (!currentDocument.IsModifiable)
                                                {
                                                    continue;
                                                }
                                                // IsValidType guards ChangeTypeId. An element that
                                                // cannot take the original type stays on the renamed
                                                // type.
                                                if (element.IsValidType(oldNameType.Id))
                                                {
                                                    element.ChangeTypeId(oldNameType.Id);
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Log.Error(e, "Error on SheetViewportPlacementEvent");
                                            }
                                        }

                                        // After any type changes, the pasted duplicate types are
                                        // removed, with any element a type change missed. This runs
                                        // even when some type changes threw.
                                        currentDocument.Delete(renamedTypeIds);
                                        if (transaction.HasStarted())
                                        {
                                            transaction.Commit();
                                        }

                                    }
                                    catch (Exception e)
                                    {
                                        Log.Error(e, "Error on SheetViewportPlacementEvent");
                                    }

                                } 
                            }
                        }

                    }

                    // Runs after the conflict clean-up and restores the name that was read right
                    // after the copy.
                    transaction.SetName("Set name to copied view");
                    transaction.Start();
                    _copiedView.Name = copiedViewName;
                    transaction.Commit();
                    _logger.Information("Element Renamed copied " + _copiedView.Name);

                    // After this return the finally block still closes the source project and asks
                    // to switch back to originView.
                    return new GenericDoableOperationResult<View?>
                    {
                        OperationSucceeded = true,
                        Return = _copiedView
                    }; ;
                }
                catch (System.IO.FileNotFoundException e)
                {
                    _logger.Error(e, "Cannot create element " + e.Message);
                    MessageBoxDisplay.ShowAsync(e.Message, 
                        "Project not found",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error,
                        MessageBoxResult.OK, 
                        MessageBoxOptions.DefaultDesktopOnly,
                        MessageBoxType.Information, 
                        AlretoMessageBoxOptions.OkCancel);
                    return new GenericDoableOperationResult<View?>
                    {
                        Exception = new AggregateException(e),
                        OperationSucceeded = false
                    }; 
                    
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Cannot create element " + e.Message);
                    MessageBoxDisplay.ShowAsync(e.Message,
                        "Warning",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning,
                        MessageBoxResult.OK,
                        MessageBoxOptions.DefaultDesktopOnly,
                        MessageBoxType.Information,
                        AlretoMessageBoxOptions.OkCancel);
                    return new GenericDoableOperationResult<View?>
                    {
                        Exception = new AggregateException(e),
                        OperationSucceeded = false
                    };
                }
                finally
                {
                    // Close(false) discards changes to the source project. The null-conditional
                    // skips a document that the no-copied-view branch has already closed.
                    document?.Close(false);
                    // Covers throws and early returns that leave the transaction open, such as the
                    // missing-element returns.
                    if (transaction.HasStarted())
                    {
                        transaction.RollBack();
                    }

                    RevitCentral.Data.App.FailuresProcessing -= App_FailuresProcessing;

                    // The task this returns is not awaited, so the view switch is not finished
                    // when CopyElementFromFile completes.
                    AttemptToChangeView(originView);
                    
                }
            });

        }

        /// <summary>
        /// Reports OperationSucceeded true with Return true on every path, including when an
        /// exception is caught and logged. A null originView throws at its first member access and
        /// ends in that catch.
        /// </summary>
        public static Task<GenericDoableOperationResult<bool>> AttemptToChangeView(View? originView)
        {
            return RevitContextUtilities.DoInRevitContextAsync(() =>
            {
                try
                {
                    var currentUiDocument = RevitCentral.Data.UiDoc;
                    var uiApplication = RevitCentral.Data.UiApp; 
                    var currentDocument = RevitCentral.Data.Doc;
                    // When no view is active, a switch to originView is requested unless it is an
                    // internal view. For a read-only document, the document is first activated
                    // again from its path.
                    var view = currentUiDocument.ActiveView;
                    if (view == null)
                    {
                        if (originView.ViewType != ViewType.Internal)
                        {
                            if (!currentDocument.IsReadOnly)
                            {
                                // RequestViewChange only requests the switch, which Revit performs
                                // after the current API call returns.
                                currentUiDocument.RequestViewChange(originView);
                            }
                            else
                            {
                                uiApplication.OpenAndActivateDocument(currentDocument.PathName);
                                currentUiDocument.RefreshActiveView();
                                currentUiDocument.RequestViewChange(originView);
                            }

                        }

                        return new GenericDoableOperationResult<bool>
                        {
                            OperationSucceeded = true,
                            Return = true
                        }; ;
                    }

                    // Views are compared by Title. A matching title means the requested view is
                    // already showing and nothing changes.
                    if (view.Title == originView.Title)
                    {
                        return new GenericDoableOperationResult<bool>
                        {
                            OperationSucceeded = true,
                            Return = true
                        }; ;
                    }

                    if (originView.ViewType != ViewType.Internal)
                    {
                        currentUiDocument.RequestViewChange(originView);
                    }
                    else
                    {
                        // An internal view cannot be requested, so the current active view is
                        // simply assigned again.
                        currentUiDocument.ActiveView = view;
                    }

                }
                catch (Exception e)
                {
                    Log.Logger.Warning("Attempt to set view because it is internal view \n " + e.StackTrace + " \n " + e.Message);
                }

                return new GenericDoableOperationResult<bool>
                {
                    OperationSucceeded = true,
                    Return = true
                }; ;
            });
        }

        /// <summary>
        /// Runs on every failures-processing pass while it is attached, and it resets the rename
        /// map first, even when the pass has no failures. Every failure is passed to
        /// RevitWarningCollector. ElementRenamedOnPaste warnings that have a failing element are
        /// deleted so Revit does not show them.
        /// </summary>
        private void App_FailuresProcessing(object sender, FailuresProcessingEventArgs e)
        {
            var failuresAccessor = e.GetFailuresAccessor();
            _conflictedOldNewName = new Dictionary<string, string>();
            IList<FailureMessageAccessor> failures = failuresAccessor.GetFailureMessages();
            if (!failures.Any())
            {
                return;
            }
                
            // Captures the text between each pair of double quotes. For example, a description
            // containing "A" and then "A 1" yields the values A and A 1.
            string pattern = "\"([^\"]*)\"";
            foreach (var failure in failures)
            {
                FailureDefinitionId id = failure.GetFailureDefinitionId();
                var text = failure.GetDescriptionText();
                RevitWarningCollector.Instance.AddWarning(new RevitWarning(text, id.Guid));
                if (id.Equals(BuiltInFailures.CopyPasteFailures.ElementRenamedOnPaste))
                {
                    if (failure.GetFailingElementIds().FirstOrDefault() != null)
                    {
                        var matches = Regex.Matches(text, pattern);
                        var values = matches.Cast<Match>().Select(match => match.Groups[1].Value).ToList();
                        // Only a description with exactly two quoted names is recorded, with the
                        // first as the key. A repeated key keeps the last value, and the warning
                        // is deleted whether or not it was recorded.
                        if (values.Count == 2)
                        {
                            _conflictedOldNewName[values[0]] = values[1];
                        }
                        failuresAccessor.DeleteWarning(failure);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the active view inside the Revit context and always reports success.
        /// </summary>
        public static Task<GenericDoableOperationResult<View?>> GetCurrentView()
        {
            return RevitContextUtilities.DoInRevitContextAsync(() =>
            {
                var viewElement = RevitCentral.Data.Doc.ActiveView;
                return new GenericDoableOperationResult<View?>
                {
                    OperationSucceeded = true,
                    Return = viewElement
                }; ;
            });
        }

        /// <summary>
        /// Makes viewSheet the active view before any placement prompt. If no viewport in the model
        /// shows a view with this name, the user places the view itself. Otherwise a duplicate is
        /// made through PlaceView, after a confirmation when the setting asks for one.
        /// </summary>
        public Task<GenericDoableOperationResult<DetailViewModel>> Create(View view, ViewSheet viewSheet)
        {
            return RevitContextUtilities.DoInRevitContextAsync(() =>
            {
                var currentDocument = RevitCentral.Data.Doc;

                using var transaction = new Transaction(currentDocument, TransactionName);
                RevitCentral.Data.UiDoc.ActiveView = viewSheet;
                try
                {
                    var pathToFile = currentDocument.RetrieveLocalPath();
                    // Blocks on the cached container lookup. A missing container is replaced by a
                    // new one, with "Never Saved Before" standing in for a model that has no local
                    // path.
                    var containerResult = CachedElements.GetDocumentContainer(view.Document.Title, pathToFile);
                    containerResult.Wait();
                    var container = containerResult.Result;
                    var workingPath = string.IsNullOrEmpty(pathToFile) ? "Never Saved Before" : pathToFile;
                    if (container == null)
                    {
                        container = new DocumentContainer(RevitCentral.Data.Doc.Title,
                                                          workingPath,
                                                          ImageStorageAccess.GetDefaultLibraryJsonFullName());
                    }

                    if (AlreadyPlacedElement(view) is null)
                    {
                        _createdViewId = null;
                        currentDocument.Application.DocumentChanged += Application_DocumentChanged;
                        try
                        {
                            // The user places the view. If they cancel, no Viewport is added,
                            // _createdViewId stays null, and a failure result is returned.
                            RevitCentral.Data.UiDoc.PromptToPlaceViewOnSheet(view, false);
                        }
                        catch (InternalException ie)
                        {
                            Log.Error(ie, $"Error on {nameof(SheetViewportPlacementEvent)} with valid:{view.IsValidObject} and view:{view.Title}");
                            return new GenericDoableOperationResult<DetailViewModel>
                            {
                                OperationSucceeded = false,
                            };
                        }
                        
                        currentDocument.Application.DocumentChanged -= Application_DocumentChanged;
                        if (_createdViewId is null)
                        {
                            return new GenericDoableOperationResult<DetailViewModel>
                            {
                                OperationSucceeded = false,
                            };
                        }

                        // Built from the original view's own id and parameters. View types outside
                        // these four give a null Return that is still marked as success.
                        var newDetailViewModel = view.ViewType switch
                        {
                            ViewType.Legend => new DetailViewModel(
                                view.ViewType.ToString(),
                                view.Name,
                                view.GetViewParameters(),
                                view.Id.IntegerValue,
                                container,
                                DetailElementType.Legend),
                            ViewType.DraftingView => new DetailViewModel(
                                view.ViewType.ToString(),
                                view.Name,
                                view.GetViewParameters(),
                                view.Id.IntegerValue,
                                container,
                                DetailElementType.DraftingView),
                            ViewType.Section => new DetailViewModel(
                                view.ViewType.ToString(),
                                view.Name,
                                view.GetViewParameters(),
                                view.Id.IntegerValue,
                                container,
                                DetailElementType.SectionView),
                            ViewType.Detail => new DetailViewModel(
                                view.ViewType.ToString(),
                                view.Name,
                                view.GetViewParameters(),
                                view.Id.IntegerValue,
                                container,
                                DetailElementType.DetailView),
                            _ => null
                        };

                        return new GenericDoableOperationResult<DetailViewModel>
                        {
                            OperationSucceeded = true,
                            Return = newDetailViewModel
                        };
                    }

                    // With the duplicate confirmation turned off in settings, Yes is assumed and a
                    // duplicate is placed without asking.
                    var messageBoxResult =
                        ApplicationSettings.Current.IsDuplicateCreationMessage
                            ? MessageBoxDisplay.ShowSync("Seems like this view already placed. Should we create a duplicate with the sheet name?",
                                "Conflict",
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Question,
                                MessageBoxResult.None,
                                MessageBoxOptions.DefaultDesktopOnly,
                                MessageBoxType.Information,
                                AlretoMessageBoxOptions.OkCancel,
                                500)
                            : MessageBoxResult.Yes;
                    switch (messageBoxResult)
                    {
                        case MessageBoxResult.Yes:
                            var duplicatedDetailViewModel = PlaceView(viewSheet, view, container, currentDocument, transaction);

                            return new GenericDoableOperationResult<DetailViewModel>
                            {
                                OperationSucceeded = true,
                                Return = duplicatedDetailViewModel
                            };
                        // No keeps the existing placement and reports success with no model.
                        case MessageBoxResult.No:
                            return new GenericDoableOperationResult<DetailViewModel>
                            {
                                OperationSucceeded = true,
                            };
                        // Any result other than Yes or No, such as a closed box, also places a
                        // duplicate.
                        default:
                            var detailViewModel = PlaceView(viewSheet, view, container, currentDocument, transaction);

                            return new GenericDoableOperationResult<DetailViewModel>
                            {
                                OperationSucceeded = true,
                                Return = detailViewModel
                            };
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error on SheetViewportPlacementEvent");
                    // Rolls back only a transaction that PlaceView started but did not commit.
                    if (transaction.HasStarted())
                    {
                        transaction.RollBack();
                    }
                    return new GenericDoableOperationResult<DetailViewModel>
                    {
                        Exception = new AggregateException(e),
                        OperationSucceeded = false
                    };
                }

            });
        }

        /// <summary>
        /// Makes a duplicate with detailing and names it "&lt;view&gt;_&lt;sheet&gt;". Example:
        /// view D1 on sheet S1 becomes "D1_S1". If a view on this sheet already has that name,
        /// ignoring case, the duplicate's own generated name is used as the base, giving
        /// "&lt;duplicate&gt;_S1". If renaming throws ArgumentException, a random suffix is
        /// appended. Returns null when the user places nothing, or when the view type is
        /// unsupported.
        /// </summary>
        private DetailViewModel? PlaceView(ViewSheet viewSheet, View view, DocumentContainer documentContainer, Document currentDocument, Transaction transaction)
        {
            // Read before the duplicate exists, so that only views already on the sheet are
            // checked for the name clash.
            var alreadyPlacedViews = viewSheet.GetAllPlacedViews();
            transaction.Start();
            var duplicateOption = ViewDuplicateOption.WithDetailing;
            string viewName = view.Name;
            var duplicatedView = currentDocument
                .GetElement(view.Duplicate(duplicateOption)) as View;
            var newViewName = view.Name + "_" + viewSheet.Name;
            var placedView = alreadyPlacedViews
                .FirstOrDefault(placedViewId => string.Equals(
                    (currentDocument.GetElement(placedViewId) as View)?.Name, newViewName,
                    StringComparison.InvariantCultureIgnoreCase));
            if (placedView != null)
            {
                newViewName = duplicatedView.Name + "_" + viewSheet.Name;
            }

            try
            {
                duplicatedView.Name = newViewName;
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException e)
            {
                duplicatedView.Name = newViewName + RandomString.Get();
            }
            // Committed before the prompt, so the duplicate stays in the model even if the user
            // then cancels the placement.
            transaction.Commit();
            _createdViewId = null;
            currentDocument.Application.DocumentChanged += Application_DocumentChanged;
            RevitCentral.Data.UiDoc.PromptToPlaceViewOnSheet(duplicatedView, false);
            currentDocument.Application.DocumentChanged -= Application_DocumentChanged;
            if (_createdViewId is null)
            {
                return null;
            }

            if (currentDocument.GetElement(_createdViewId) is not View viewElement)
            {
                return null;
            }

            // The type and id come from the view that was actually placed, while the parameters
            // come from the source view.
            var duplicatedDetailViewModel = viewElement.ViewType switch
            {
                ViewType.Legend => new DetailViewModel(
                    viewElement.ViewType.ToString(),
                    viewElement.Name,
                    view.GetViewParameters(),
                    viewElement.Id.IntegerValue,
                    documentContainer,
                    DetailElementType.Legend),
                ViewType.DraftingView => new DetailViewModel(
                    viewElement.ViewType.ToString(),
                    viewElement.Name,
                    view.GetViewParameters(),
                    viewElement.Id.IntegerValue,
                    documentContainer,
                    DetailElementType.DraftingView),
                ViewType.Section => new DetailViewModel(
                    viewElement.ViewType.ToString(),
                    viewElement.Name,
                    view.GetViewParameters(),
                    viewElement.Id.IntegerValue,
                    documentContainer,
                    DetailElementType.SectionView),
                ViewType.Detail => new DetailViewModel(
                    viewElement.ViewType.ToString(),
                    viewElement.Name,
                    view.GetViewParameters(),
                    viewElement.Id.IntegerValue,
                    documentContainer,
                    DetailElementType.DetailView),
                _ => null
            };
            if (duplicatedDetailViewModel is null)
            {
                return null;
            }

            // Receives the source view's name rather than the duplicate's new name.
            duplicatedDetailViewModel.SetPathForImage(viewName);
            return duplicatedDetailViewModel;
        }

        /// <summary>
        /// Looks at every Viewport in the model, not just the target sheet, and compares view names
        /// while ignoring case. Returns null when nothing matches.
        /// </summary>
        private Element? AlreadyPlacedElement(View view) =>
            new FilteredElementCollector(RevitCentral.Data.Doc)
                .OfClass(typeof(Viewport))
                .FirstOrDefault(element =>
                {
                    if (element is Viewport viewport &&
                        RevitCentral.Data.Doc.GetElement(viewport.ViewId) is View placedView)
                    {
                        return string.Equals(placedView.Name, view.Name, StringComparison.InvariantCultureIgnoreCase);
                    }

                    return false;
                });

        /// <summary>
        /// Reads the ids added by a change event. If several Viewports are added at once, the last
        /// one processed wins.
        /// </summary>
        private void Application_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            var addedElements = e.GetAddedElementIds();
            foreach (var elementId in addedElements)
            {
                if (RevitCentral.Data.Doc.GetElement(elementId) is Viewport viewport)
                {
                    _createdViewId = viewport.ViewId;
                }
            }
        }

        /// <summary>
        /// Keeps the first View among the added ids and ignores the rest.
        /// </summary>
        private void Application_DocumentChangedOnCopy(object sender, DocumentChangedEventArgs e)
        {
            var addedElements = e.GetAddedElementIds();
            foreach (var elementId in addedElements)
            {
                if (RevitCentral.Data.Doc.GetElement(elementId) is View copiedView)
                {
                    _copiedView = copiedView;
                    break;
                }
            }
        }

        /// <summary>
        /// Runs a trial placement inside a transaction that is always rolled back, so nothing is
        /// kept. Success carries an empty string, and a failure carries the reason text.
        /// </summary>
        public Task<GenericDoableOperationResult<string>> CanCreate(View view, Document currentDocument)
        {
            return RevitContextUtilities.DoInRevitContextAsync(() =>
            {

                using var transaction = new Transaction(currentDocument, TransactionName);
                try
                {
                    // Placement is possible only while a sheet is the active view.
                    if (currentDocument.ActiveView is not ViewSheet)
                    {
                        if (transaction.HasStarted())
                        {
                            transaction.RollBack();

                        }
                        return new GenericDoableOperationResult<string>
                        {
                            OperationSucceeded = false,
                            Return = "Cannot create this view because of a wrong placement view"
                        };
                    }

                    transaction.Start();
                    var activeView = currentDocument.ActiveView;
                    var duplicateOption = ViewDuplicateOption.WithDetailing;
                    var duplicatedView = currentDocument
                        .GetElement(view.Duplicate(duplicateOption)) as View;
                    // The random suffix keeps the trial name from clashing with the view's own
                    // name.
                    duplicatedView.Name = view.Name + RandomString.Get();

                    // Viewport.Create throws when the view cannot go on this sheet, and that
                    // exception becomes the failure reason.
                    Viewport.Create(currentDocument, activeView.Id, duplicatedView.Id, new XYZ());
                    transaction.RollBack();
                    return new GenericDoableOperationResult<string>
                    {
                        OperationSucceeded = true,
                        Return = string.Empty
                    };
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error on SheetViewportPlacementEvent");
                    if (transaction.HasStarted())
                    {
                        transaction.RollBack();
                    }
                    return new GenericDoableOperationResult<string>
                    {
                        Exception = new AggregateException(e),
                        OperationSucceeded = false,
                        Return = "Cannot create because of " + e.Message
                    };
                }
            });
        }
    }
}
