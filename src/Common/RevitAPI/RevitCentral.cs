/*
 * Keeps one shared wrapper, held in Data and built by CreateCentralConfiguration, around the Revit
 * UI application, its external event and its request handler, and tracks which document is active.
 * Doc returns the cached document while it is still valid; otherwise it finds the open document
 * whose title matches the active UI document. Revit events subscribed in the constructor, or in
 * AttachDocumentChangedListeners, are turned into this class's own events. ElementsChanged fires
 * for element edits, ViewChanged for a view switch inside one document, DocumentChanged and
 * UIAppStatusChanged when another document becomes active, DocumentChanged after a save-as renames
 * a project, and UIAppStatusChanged when the only open document closes.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Alreto.Common.RevitAPI;
using Alreto.Common.RevitExtender.Alreto.Common.RevitAPI.Extensions;
using System;
using System.Linq;

namespace Alreto.Common.RevitAPI
{
    internal class RevitCentral : IDisposable
    {
        private UIDocument _uiDoc;
        private Document _doc;

        /// <summary>
        /// False when there is no document; otherwise the given path is compared case-insensitively
        /// with the local path of the document Doc resolves.
        /// </summary>
        public bool IsActiveDocument(string documentPath)
        {
            return Doc is not null
                && string.Equals(documentPath, DocumentExtension.RetrieveLocalPath(Doc), StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Assigned only by CreateCentralConfiguration, and a second call replaces it; the earlier
        /// instance's subscriptions stay in place unless it was disposed.
        /// </summary>
        public static RevitCentral Data { get; private set; }
        public static bool SuppressDialogs { get; set; }

        public RevitRequestHandler RequestHandler { get; set; }
        public ExternalEvent ExternalEvent { get; set; }

        public UIApplication UiApp { get; set; }
        public IntPtr RevitWindowPointer => UiApp.MainWindowHandle;

        /// <summary>
        /// Holds the last non-null active UI document, so it keeps its value while Revit briefly
        /// has no active one; it stays null until one has been seen.
        /// </summary>
        public UIDocument UiDoc
        {
            get
            {
                _uiDoc = UiApp.ActiveUIDocument is not null
                    ? _uiDoc = UiApp.ActiveUIDocument
                    : _uiDoc;

                return _uiDoc;
            }
        }

        private void UiAppOnIdling(object sender, IdlingEventArgs e)
        {
        }

        public Autodesk.Revit.ApplicationServices.Application App => UiApp.Application;

        public Document Doc
        {
            get
            {
                // A closed document fails IsValidObject, which sends the lookup below to
                // re-resolve the active document.
                if (_doc.IsValidObject)
                    return _doc;

                var docs = UiApp.Application.Documents;

                // With nothing in the application's document set, it falls back to whatever UiDoc
                // still holds.
                if (docs is null || docs.Size <= 0)
                {
                    return _doc = UiDoc.Document;
                }

                // Uses the active UI document's title; the cached one can belong to the closed
                // document.
                var title = UiDoc.Document.Title;

                foreach (var d in docs)
                {
                    var doc = d as Document;

                    // The first document with an equal title wins, so of two open documents
                    // sharing a title only the one enumerated first is returned.
                    if (doc is null || doc.Title != title)
                        continue;

                    return _doc = doc;
                }

                return _doc = UiDoc.Document;
            }
            private set
            {
                // An equal document is not reassigned; null is always stored.
                if (value is not null && value.Equals(_doc))
                    return;

                _doc = value;
            }
        }

        public string RevitVersion { get; private set; }



        public event EventHandler<DocumentChangedEventArgs> ElementsChanged;
        public event EventHandler DocumentChanged;
        public event EventHandler ViewChanged;
        public event EventHandler UIAppStatusChanged;

        public Guid TestGUID { get; set; }

        /// <summary>
        /// Order matters here: UiApp must be set before UiDoc is read, and Doc before
        /// DocumentClosing is subscribed. Only this first document gets the closing handler here;
        /// others get it when their view is activated.
        /// </summary>
        RevitCentral(UIApplication uiApp, ExternalEvent externalEvent, RevitRequestHandler handler)
        {
            uiApp.Idling += UiAppOnIdling;

            UiApp = uiApp;
            RequestHandler = handler;
            ExternalEvent = externalEvent;
            Doc = UiDoc.Document;

            App.DocumentChanged +=
                App_DocumentChanged;

            UiApp.ViewActivated +=
                UiAppViewActivated;

            Doc.DocumentClosing += Doc_DocumentClosing;
            UiApp.Application.DocumentSavedAs += Application_DocumentSavedAs;
            UiApp.Application.DocumentSavingAs += Application_DocumentSavingAs;

            TestGUID = Guid.NewGuid();
            RevitVersion = uiApp.Application.VersionNumber;
        }

        /// <summary>
        /// Static, so it carries the title from a DocumentSavingAs call to the DocumentSavedAs call
        /// that follows it.
        /// </summary>
        static string _previousDocName;

        private void Application_DocumentSavingAs(object sender, DocumentSavingAsEventArgs e)
        {
            _previousDocName = e.Document.Title;
        }

        private void Application_DocumentSavedAs(object sender, DocumentSavedAsEventArgs e)
        {
            // For example, a project saved from title "A" to "B" raises DocumentChanged, while a
            // save that keeps the title, or any family document, is ignored.
            if (_previousDocName == e.Document.Title || e.Document.IsFamilyDocument)
            {
                return;
            }

            DocumentChanged?.Invoke(this, e);
        }

        private void Doc_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            var documents = App.GetCurrentDocuments();

            // Only the case where the closing document is the last one open is reported.
            if (documents.Count == 1 && documents.First().PathName == e.Document.PathName)
            {
                UIAppStatusChanged?.Invoke(this, e);
            }
        }

        /// <summary>
        /// The closing handler is removed only from the current Doc; Dispose also removes it from
        /// every open document, since view activation adds it to each one.
        /// </summary>
        public void DeAttachDocumentChangedListeners()
        {
            App.DocumentChanged -=
                App_DocumentChanged;

            UiApp.ViewActivated -=
                UiAppViewActivated;

            Doc.DocumentClosing -= Doc_DocumentClosing;
            UiApp.Application.DocumentSavedAs -= Application_DocumentSavedAs;
            UiApp.Application.DocumentSavingAs -= Application_DocumentSavingAs;
        }

        /// <summary>
        /// Each call subscribes again, so calls should alternate with
        /// DeAttachDocumentChangedListeners to avoid duplicate events.
        /// </summary>
        public void AttachDocumentChangedListeners()
        {
            App.DocumentChanged +=
                App_DocumentChanged;

            UiApp.ViewActivated +=
                UiAppViewActivated;

            Doc.DocumentClosing += Doc_DocumentClosing;
            UiApp.Application.DocumentSavedAs += Application_DocumentSavedAs;
            UiApp.Application.DocumentSavingAs += Application_DocumentSavingAs;
        }

        private void UiAppViewActivated(object sender, ViewActivatedEventArgs e)
        {
            // When both views belong to the same document, only ViewChanged is raised; any other
            // activation counts as a change of document.
            if (e.PreviousActiveView is not null && e.PreviousActiveView.Document.Equals(e.CurrentActiveView.Document))
            {
                ViewChanged?.Invoke(this, e);
            }
            else
            {
                if (e.Document is null)
                {
                    return;
                }

                // Removed first, so returning to a document does not add a further handler.
                e.Document.DocumentClosing -= Doc_DocumentClosing;
                e.Document.DocumentClosing += Doc_DocumentClosing;

                // Doc is switched before the events are raised, so their listeners read the new
                // document.
                Doc = e.Document;

                DocumentChanged?.Invoke(this, e);
                UIAppStatusChanged?.Invoke(this, e);
            }
        }
        
        private void App_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            ElementsChanged?.Invoke(this, e);
        }

        public static RevitCentral CreateCentralConfiguration(UIApplication UIapp, ExternalEvent externalEvent, RevitRequestHandler handler)
        {
            Data = new RevitCentral(UIapp, externalEvent, handler);
            return Data;
        }

        /// <summary>
        /// Forces Doc to the active UI document's document without waiting for a view activation.
        /// </summary>
        public void RefreshActiveDocument()
        {
            Doc = UiDoc.Document;
        }

        public void Dispose()
        {
            DeAttachDocumentChangedListeners();
            foreach (var document in App.GetCurrentDocuments())
                document.DocumentClosing -= Doc_DocumentClosing;
        }
    }
}
