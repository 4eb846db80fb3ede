// Stand-in for the Autodesk Revit API (see Core.cs): the application (version, open documents,
// events), document events and the creation document.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using RevitArgumentException = Autodesk.Revit.Exceptions.ArgumentException;
using RevitInvalidOperationException = Autodesk.Revit.Exceptions.InvalidOperationException;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>The session: its version and open documents. A host or a test makes one with <c>new Application("2024")</c>.</summary>
    public class Application
    {
        internal readonly List<Document> _documents = new List<Document>();

        public Application() : this("2024") { }

        /// <summary>Stand-in constructor: <paramref name="versionNumber"/> is what files are saved with (e.g. "2024").</summary>
        public Application(string versionNumber) { VersionNumber = versionNumber; }

        public string VersionNumber { get; }
        public string VersionName => "Autodesk Revit " + VersionNumber;
        public string VersionBuild => VersionNumber + ".0.0.0";
        public string SubVersionNumber => VersionNumber + ".0";
        public string Username { get; set; } = Environment.UserName;
        public DocumentSet Documents => new DocumentSet(_documents);

        /// <summary>The document shown in the UI (set by UIApplication); it cannot be closed through Document.Close.</summary>
        internal Document ActiveDocument { get; set; }

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<DocumentSavingAsEventArgs> DocumentSavingAs;
        public event EventHandler<DocumentSavedAsEventArgs> DocumentSavedAs;

        /// <summary>Opens a stand-in .rvt/.rfa file; a file that is already open gives its open document. The document is not made active.</summary>
        public Document OpenDocumentFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) throw new RevitArgumentException("The file name is empty.");
            var full = Path.GetFullPath(fileName);
            var open = _documents.FirstOrDefault(d => string.Equals(d._pathName, full, StringComparison.OrdinalIgnoreCase));
            if (open != null) return open;
            if (!File.Exists(full)) throw new RevitArgumentException("The file does not exist: " + full);
            var data = RevitFile.Read(full);
            CheckVersion(data.Version, full);
            var doc = RevitFile.ToDocument(this, data, full);
            doc._pathName = full;
            AddDocument(doc);
            DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(doc));
            return doc;
        }

        /// <summary>
        /// The openOptions argument is ignored in this stub, unlike Revit, where OpenOptions govern
        /// such things as detaching from central and which worksets open.
        /// </summary>
        public Document OpenDocumentFile(ModelPath modelPath, OpenOptions openOptions) =>
            OpenDocumentFile(ModelPathUtils.ConvertModelPathToUserVisiblePath(modelPath));

        /// <summary>Stand-in builder: a new, unsaved project document (with its ProjectInfo).</summary>
        public Document CreateProjectDocument(string title = "Project1", DisplayUnit units = DisplayUnit.IMPERIAL)
        {
            var doc = AddDocument(new Document(this, false, title) { _units = units });
            doc._projectInfo = doc.AddNew(new ProjectInfo { _name = "Project Information", _category = Category.Get(BuiltInCategory.OST_ProjectInformation) });
            return doc;
        }

        /// <summary>Stand-in builder: a new, unsaved family document, titled "&lt;familyName&gt;.rfa". Add types and parameters with its FamilyManager.</summary>
        public Document CreateFamilyDocument(string familyName, BuiltInCategory category)
        {
            var doc = AddDocument(new Document(this, true, familyName + ".rfa"));
            doc._ownerFamily = doc.AddNew(new Family { _name = familyName, _familyCategory = Category.Get(category) });
            return doc;
        }

        internal Document AddDocument(Document doc)
        {
            _documents.Add(doc);
            return doc;
        }

        /// <summary>A file saved by a later version cannot be opened (the Revit InvalidOperationException).</summary>
        internal void CheckVersion(string fileVersion, string path)
        {
            if (int.TryParse(fileVersion, out var file) && int.TryParse(VersionNumber, out var mine) && file > mine)
                throw new RevitInvalidOperationException($"The file was saved in a later version ({fileVersion}): {path}");
        }

        internal void OnDocumentChanged(DocumentChangedEventArgs e) => DocumentChanged?.Invoke(this, e);
        internal void OnFailuresProcessing(FailuresProcessingEventArgs e) => FailuresProcessing?.Invoke(this, e);
        internal void OnDocumentClosing(DocumentClosingEventArgs e) => DocumentClosing?.Invoke(this, e);
        internal void OnDocumentSavingAs(DocumentSavingAsEventArgs e) => DocumentSavingAs?.Invoke(this, e);
        internal void OnDocumentSavedAs(DocumentSavedAsEventArgs e) => DocumentSavedAs?.Invoke(this, e);
    }

    /// <summary>What an IExternalApplication sees of the application at start-up.</summary>
    public class ControlledApplication
    {
        internal readonly Application _app;
        internal ControlledApplication(Application app) { _app = app; }
        public string VersionNumber => _app.VersionNumber;
        public string VersionName => _app.VersionName;
        public string VersionBuild => _app.VersionBuild;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened { add => _app.DocumentOpened += value; remove => _app.DocumentOpened -= value; }
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing { add => _app.DocumentClosing += value; remove => _app.DocumentClosing -= value; }
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged { add => _app.DocumentChanged += value; remove => _app.DocumentChanged -= value; }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public enum RevitAPIEventStatus { Cancelled = -1, Succeeded = 0, Failed = 1 }
    public enum UndoOperation { TransactionCommitted, TransactionUndone, TransactionRedone, TransactionGroupRolledBack }

    public class RevitAPIEventArgs : EventArgs
    {
        /// <summary>
        /// Cancellable and IsCancelled are fixed at false in this stub, unlike Revit, where
        /// pre-events such as DocumentClosing can be cancelled by a handler.
        /// </summary>
        public bool Cancellable => false;
        public bool IsCancelled() => false;
    }

    public class RevitAPIPreEventArgs : RevitAPIEventArgs { }

    public class RevitAPIPostEventArgs : RevitAPIEventArgs
    {
        /// <summary>
        /// Status is fixed at Succeeded in this stub, unlike Revit, where a post-event reports
        /// whether the operation succeeded, failed or was cancelled.
        /// </summary>
        public RevitAPIEventStatus Status => RevitAPIEventStatus.Succeeded;
    }

    public class DocumentChangedEventArgs : RevitAPIPostEventArgs
    {
        private readonly Document _doc;
        private readonly ICollection<ElementId> _added, _modified, _deleted;
        private readonly string _transactionName;

        internal DocumentChangedEventArgs(Document doc, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted, string transactionName)
        {
            _doc = doc; _added = added; _modified = modified; _deleted = deleted; _transactionName = transactionName;
        }

        /// <summary>
        /// Operation is fixed at TransactionCommitted in this stub, unlike Revit, which also
        /// reports undo and redo through DocumentChanged.
        /// </summary>
        public UndoOperation Operation => UndoOperation.TransactionCommitted;
        public Document GetDocument() => _doc;
        public ICollection<ElementId> GetAddedElementIds() => _added.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => _modified.ToList();
        public ICollection<ElementId> GetDeletedElementIds() => _deleted.ToList();
        /// <summary>
        /// This stub gives exactly one transaction name, unlike Revit, where an undo or redo
        /// spanning several transactions gives several names.
        /// </summary>
        public IList<string> GetTransactionNames() => new List<string> { _transactionName };
    }

    public class FailuresProcessingEventArgs : RevitAPIEventArgs
    {
        private readonly FailuresAccessor _accessor;
        private FailureProcessingResult _result = FailureProcessingResult.Continue;
        internal FailuresProcessingEventArgs(FailuresAccessor accessor) { _accessor = accessor; }
        public FailuresAccessor GetFailuresAccessor() => _accessor;
        public FailureProcessingResult GetProcessingResult() => _result;
        public void SetProcessingResult(FailureProcessingResult result) => _result = result;
    }

    public class DocumentClosingEventArgs : RevitAPIPreEventArgs
    {
        internal DocumentClosingEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentOpenedEventArgs : RevitAPIPostEventArgs
    {
        internal DocumentOpenedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentSavingAsEventArgs : RevitAPIPreEventArgs
    {
        internal DocumentSavingAsEventArgs(Document document, string pathName) { Document = document; PathName = pathName; }
        public Document Document { get; }
        public string PathName { get; }
    }

    public class DocumentSavedAsEventArgs : RevitAPIPostEventArgs
    {
        internal DocumentSavedAsEventArgs(Document document, string originalPath) { Document = document; OriginalPath = originalPath; }
        public Document Document { get; }
        public string OriginalPath { get; }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Document
    {
        private readonly Autodesk.Revit.DB.Document _doc;
        internal Document(Autodesk.Revit.DB.Document doc) { _doc = doc; }

        /// <summary>Places a group; a detail group belongs to the active view.</summary>
        public Group PlaceGroup(XYZ location, GroupType groupType)
        {
            _doc.CheckModifiable();
            if (groupType == null || groupType._doc != _doc) throw new RevitArgumentException("The group type is not in this document.");
            var isDetail = groupType._category?.Id.IntegerValue == (int)BuiltInCategory.OST_IOSDetailGroups;
            if (isDetail && _doc.ActiveView == null) throw new RevitInvalidOperationException("A detail group needs an active view.");
            return _doc.AddNew(new Group
            {
                _typeId = groupType.Id, _category = groupType._category, _point = location ?? XYZ.Zero,
                _ownerViewId = isDetail ? _doc.ActiveView.Id : ElementId.InvalidElementId,
            });
        }
    }
}
