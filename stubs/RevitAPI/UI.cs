// Stand-in for the Autodesk Revit API (see Core.cs): the UI side: UIApplication, UIDocument,
// selection, external events (Raise runs the handler at once), the add-in entry points and the ribbon.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using RevitArgumentException = Autodesk.Revit.Exceptions.ArgumentException;
using RevitInvalidOperationException = Autodesk.Revit.Exceptions.InvalidOperationException;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }
    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

    /// <summary>The UI session. The last one constructed is the one external events run with.</summary>
    public class UIApplication
    {
        internal static UIApplication _current;
        private readonly Dictionary<Document, UIDocument> _uiDocuments = new Dictionary<Document, UIDocument>();
        private UIDocument _active;

        public UIApplication(Application application)
        {
            Application = application ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("application");
            _current = this;
        }

        public Application Application { get; }
        public UIDocument ActiveUIDocument => _active != null && _active.Document.IsValidObject ? _active : null;
        /// <summary>
        /// This property can be set in this stub; in Revit it is read-only and gives the handle of
        /// Revit's main window.
        /// </summary>
        public IntPtr MainWindowHandle { get; set; }

        public event EventHandler<IdlingEventArgs> Idling;
        public event EventHandler<ViewActivatingEventArgs> ViewActivating;
        public event EventHandler<ViewActivatedEventArgs> ViewActivated;

        /// <summary>Opens the file (or takes it if open) and makes it the active document.</summary>
        public UIDocument OpenAndActivateDocument(string fileName) => ActivateDocument(Application.OpenDocumentFile(fileName));

        /// <summary>
        /// Stand-in builder: makes <paramref name="document"/> the active one, showing <paramref name="view"/> (default: its last
        /// active view, else its first non-template graphical view, else none). Raises ViewActivating and ViewActivated when a view is shown.
        /// </summary>
        public UIDocument ActivateDocument(Document document, View view = null)
        {
            view = view ?? document._activeView ?? document.AllElements().OfType<View>()
                .FirstOrDefault(v => !v._isTemplate && View.IsGraphical(v._viewType) && !(v is ViewSchedule));
            if (view != null) ActivateView(document, view);
            else
            {
                _active = GetUIDocument(document);
                Application.ActiveDocument = document;
            }
            return _active;
        }

        /// <summary>Stand-in builder: raises Idling.</summary>
        public void RaiseIdling() => Idling?.Invoke(this, new IdlingEventArgs());

        /// <summary>Starts a drag into Revit; the stand-in drops at once on the active document.</summary>
        public static void DoDragDrop(object data, IDropHandler handler) => handler.Execute(_current?.ActiveUIDocument, data);

        internal UIDocument GetUIDocument(Document document)
        {
            if (!_uiDocuments.TryGetValue(document, out var ui)) _uiDocuments[document] = ui = new UIDocument(document, this);
            return ui;
        }

        internal void ActivateView(Document document, View view)
        {
            var previous = ActiveUIDocument?.Document._activeView;
            if (previous == view && _active?.Document == document) return;
            ViewActivating?.Invoke(this, new ViewActivatingEventArgs(document, previous, view));
            document._activeView = view;
            if (!document._openedViews.Contains(view)) document._openedViews.Add(view);
            _active = GetUIDocument(document);
            Application.ActiveDocument = document;
            ViewActivated?.Invoke(this, new ViewActivatedEventArgs(document, previous, view));
        }

        internal void Deactivate(Document document)
        {
            if (_active?.Document != document) return;
            var next = Application._documents.LastOrDefault(d => d != document && d._activeView != null);
            if (next != null) ActivateView(next, next._activeView);
            else
            {
                _active = null;
                Application.ActiveDocument = null;
            }
        }
    }

    public class UIDocument
    {
        private readonly List<ElementType> _placementRequests = new List<ElementType>();

        public UIDocument(Document document) : this(document, UIApplication._current) { }

        internal UIDocument(Document document, UIApplication application)
        {
            Document = document;
            Application = application;
            Selection = new Autodesk.Revit.UI.Selection.Selection(document);
        }

        public Document Document { get; }
        public UIApplication Application { get; }
        public Autodesk.Revit.UI.Selection.Selection Selection { get; }

        /// <summary>Setting it shows the view at once (and makes this document the active one).</summary>
        public View ActiveView
        {
            get => Document._activeView;
            set
            {
                if (value == null || value._doc != Document || !value.IsValidObject) throw new RevitArgumentException("The view is not in this document.");
                if (value._isTemplate || !View.IsGraphical(value._viewType)) throw new RevitArgumentException("The view cannot be shown.");
                Application.ActivateView(Document, value);
            }
        }

        public View ActiveGraphicalView => ActiveView is View v && !(v is ViewSchedule) && View.IsGraphical(v._viewType) ? v : null;

        /// <summary>Stand-in: the types passed to PostRequestForElementTypePlacement, in order.</summary>
        public IList<ElementType> PostedPlacementRequests => _placementRequests.ToList();

        /// <summary>Stand-in: answers the placement prompt of PromptToPlaceViewOnSheet with a point, or null to cancel. Default: (1, 0.75, 0).</summary>
        public Func<View, XYZ> ViewPlacementAnswer { get; set; }

        /// <summary>
        /// The view changes at once here, through the ActiveView setter, with its checks and
        /// events; in Revit RequestViewChange only asks for the change, which takes place after
        /// control returns to Revit.
        /// </summary>
        public void RequestViewChange(View view) => ActiveView = view;
        /// <summary>
        /// Does nothing in this stub; in Revit it redraws the active view.
        /// </summary>
        public void RefreshActiveView() { }

        public IList<UIView> GetOpenUIViews() =>
            Document._openedViews.Where(v => v.IsValidObject).Select(v => new UIView(v.Id)).ToList();

        public bool CanPlaceElementType(ElementType elementType) =>
            elementType is FamilySymbol && elementType.IsValidObject && elementType._doc == Document && ActiveView != null;

        /// <summary>Records the request (see PostedPlacementRequests); nothing is placed.</summary>
        public void PostRequestForElementTypePlacement(ElementType elementType)
        {
            if (elementType == null || elementType._doc != Document || !elementType.IsValidObject) throw new RevitArgumentException("The type is not in this document.");
            _placementRequests.Add(elementType);
        }

        /// <summary>
        /// Places the view on the active sheet in a transaction of its own ("Place View"), so DocumentChanged announces the new
        /// Viewport. The active view must be a sheet and no transaction may be open. ViewPlacementAnswer returning null cancels.
        /// </summary>
        public void PromptToPlaceViewOnSheet(View view, bool allowReplaceExistingSheetViewport)
        {
            if (Document.IsModifiable) throw new RevitInvalidOperationException("A transaction is open.");
            if (!(Document._activeView is ViewSheet sheet)) throw new RevitInvalidOperationException("The active view is not a sheet.");
            if (view == null || view._doc != Document || !view.IsValidObject) throw new RevitArgumentException("The view is not in this document.");
            if (!Viewport.CanAddViewToSheet(Document, sheet.Id, view.Id)) throw new RevitArgumentException("The view cannot be placed on the sheet.");
            var point = ViewPlacementAnswer != null ? ViewPlacementAnswer(view) : new XYZ(1, 0.75, 0);
            if (point == null) return;
            using (var t = new Transaction(Document, "Place View"))
            {
                t.Start();
                Viewport.Create(Document, sheet.Id, view.Id, point);
                t.Commit();
            }
        }

        /// <summary>Saves (when it has a path and changes), shows another open document if there is one, then closes this one.</summary>
        public bool SaveAndClose()
        {
            if (Document.IsModified && Document.PathName.Length > 0) Document.Save();
            Application.Deactivate(Document);
            Document.CloseInternal();
            return true;
        }
    }

    public class UIView
    {
        /// <summary>
        /// The corners start as a fixed unit rectangle. ZoomToFit resets them to that rectangle
        /// instead of fitting the view's contents, and ZoomAndCenterRectangle stores the two given
        /// corners as they are. GetZoomCorners then returns exactly what was last set; in Revit the
        /// corners come from the visible area of the view window.
        /// </summary>
        private IList<XYZ> _corners = new List<XYZ> { new XYZ(0, 0, 0), new XYZ(1, 1, 0) };
        internal UIView(ElementId viewId) { ViewId = viewId; }
        public ElementId ViewId { get; }
        public void ZoomToFit() { _corners = new List<XYZ> { new XYZ(0, 0, 0), new XYZ(1, 1, 0) }; }
        public void ZoomAndCenterRectangle(XYZ viewCorner1, XYZ viewCorner2) { _corners = new List<XYZ> { viewCorner1, viewCorner2 }; }
        public IList<XYZ> GetZoomCorners() => _corners.ToList();
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    /// <summary>
    /// Raise runs the handler at once, on the caller's thread, with the last UIApplication built. A Raise made from inside a
    /// running handler is queued and run by the running thread right after it, as Revit would run it at its next idle moment;
    /// such a Raise returns at once. A Raise from another thread waits for the running handlers to end (Revit runs one at a
    /// time), then runs. Raise returns when the queue is empty.
    /// </summary>
    public class ExternalEvent : IDisposable
    {
        private static readonly object Gate = new object();
        private static readonly Queue<ExternalEvent> Pending = new Queue<ExternalEvent>();
        private static bool _running;
        private static System.Threading.Thread _runner;
        private readonly IExternalEventHandler _handler;
        private bool _disposed;

        private ExternalEvent(IExternalEventHandler handler) { _handler = handler; }

        public bool IsPending { get { lock (Gate) return Pending.Contains(this); } }

        public static ExternalEvent Create(IExternalEventHandler handler) =>
            new ExternalEvent(handler ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("handler"));

        public ExternalEventRequest Raise()
        {
            if (_disposed) return ExternalEventRequest.Denied;
            if (UIApplication._current == null) throw new RevitInvalidOperationException("There is no UIApplication.");
            lock (Gate)
            {
                if (_running && _runner == System.Threading.Thread.CurrentThread)
                {
                    if (!Pending.Contains(this)) Pending.Enqueue(this);
                    return ExternalEventRequest.Accepted;
                }
                while (_running) System.Threading.Monitor.Wait(Gate);
                _running = true;
                _runner = System.Threading.Thread.CurrentThread;
            }
            for (var next = this; next != null;)
            {
                next.Run();
                lock (Gate)
                {
                    next = Pending.Count > 0 ? Pending.Dequeue() : null;
                    if (next != null) continue;
                    _running = false;
                    _runner = null;
                    System.Threading.Monitor.PulseAll(Gate);
                }
            }
            return ExternalEventRequest.Accepted;
        }

        public void Dispose() => _disposed = true;

        private void Run()
        {
            try
            {
                _handler.Execute(UIApplication._current);
            }
            catch (Exception e)
            {
                // As in Revit, an exception in a handler does not reach the caller of Raise.
                System.Diagnostics.Trace.WriteLine($"External event handler '{_handler.GetName()}' failed: {e}");
            }
        }
    }

    public interface IDropHandler
    {
        void Execute(UIDocument document, object data);
    }

    // ---------------------------------------------------------------- add-in entry points

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        /// <summary>Stand-in constructor for the host that runs a command.</summary>
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
        public IDictionary<string, string> JournalData { get; set; } = new Dictionary<string, string>();
        public View View => Application.ActiveUIDocument?.ActiveView;
    }

    public class ElementSet : IEnumerable
    {
        private readonly List<Element> _items = new List<Element>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public bool Insert(Element element) { if (_items.Contains(element)) return false; _items.Add(element); return true; }
        public int Erase(Element element) => _items.Remove(element) ? 1 : 0;
        public bool Contains(Element element) => _items.Contains(element);
        public void Clear() => _items.Clear();
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    /// <summary>What an IExternalApplication gets at start-up. A host builds it from its Application.</summary>
    public class UIControlledApplication
    {
        public const string AddInsTabName = "Add-Ins";
        private readonly Dictionary<string, List<RibbonPanel>> _tabs = new Dictionary<string, List<RibbonPanel>> { [AddInsTabName] = new List<RibbonPanel>() };

        public UIControlledApplication(Application application) { ControlledApplication = new ControlledApplication(application); }
        public UIControlledApplication(string versionNumber) : this(new Application(versionNumber)) { }

        public ControlledApplication ControlledApplication { get; }
        public IntPtr MainWindowHandle { get; set; }

        public void CreateRibbonTab(string tabName)
        {
            if (string.IsNullOrWhiteSpace(tabName) || _tabs.ContainsKey(tabName)) throw new RevitArgumentException($"Tab \"{tabName}\" already exists or is not valid.");
            _tabs[tabName] = new List<RibbonPanel>();
        }

        public RibbonPanel CreateRibbonPanel(string panelName) => CreateRibbonPanel(AddInsTabName, panelName);

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!_tabs.TryGetValue(tabName, out var panels)) throw new RevitArgumentException($"Tab \"{tabName}\" does not exist.");
            if (panels.Any(p => p.Name == panelName)) throw new RevitArgumentException($"Panel \"{panelName}\" already exists.");
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels() => GetRibbonPanels(AddInsTabName);

        public List<RibbonPanel> GetRibbonPanels(string tabName) =>
            _tabs.TryGetValue(tabName, out var panels) ? panels.ToList() : throw new RevitArgumentException($"Tab \"{tabName}\" does not exist.");
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; Title = name; }
        public string Name { get; }
        public string Title { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (_items.Any(i => i.Name == itemData.Name)) throw new RevitArgumentException($"An item named \"{itemData.Name}\" already exists.");
            var item = itemData.CreateItem();
            _items.Add(item);
            return item;
        }

        /// <summary>
        /// AddSeparator does nothing in this stub, so nothing is recorded in the panel; in Revit it
        /// adds a separator to the panel.
        /// </summary>
        public void AddSeparator() { }
        public IList<RibbonItem> GetItems() => _items.ToList();
    }

    public abstract class RibbonItemData
    {
        internal object _toolTipImage;
        protected RibbonItemData(string name) { Name = name; }
        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public System.Windows.Media.ImageSource ToolTipImage { get => (System.Windows.Media.ImageSource)_toolTipImage; set => _toolTipImage = value; }
        internal abstract RibbonItem CreateItem();
    }

    // Images are kept in object fields so that code not touching them never loads WPF (Mono has no PresentationCore).
    public abstract class ButtonData : RibbonItemData
    {
        internal object _image, _largeImage;
        protected ButtonData(string name, string text) : base(name) { Text = text; }
        public System.Windows.Media.ImageSource Image { get => (System.Windows.Media.ImageSource)_image; set => _image = value; }
        public System.Windows.Media.ImageSource LargeImage { get => (System.Windows.Media.ImageSource)_largeImage; set => _largeImage = value; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName; ClassName = className;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        /// <summary>
        /// This stub copies the class name onto the button and never uses it; in Revit the named
        /// availability class is created to decide when the button is enabled.
        /// </summary>
        public string AvailabilityClassName { get; set; }

        internal override RibbonItem CreateItem() => new PushButton
        {
            Name = Name, ItemText = Text, ToolTip = ToolTip, LongDescription = LongDescription, _toolTipImage = _toolTipImage,
            _image = _image, _largeImage = _largeImage, AssemblyName = AssemblyName, ClassName = ClassName, AvailabilityClassName = AvailabilityClassName,
        };
    }

    public class RibbonItem
    {
        internal object _toolTipImage;
        internal RibbonItem() { }
        public string Name { get; internal set; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public System.Windows.Media.ImageSource ToolTipImage { get => (System.Windows.Media.ImageSource)_toolTipImage; set => _toolTipImage = value; }
    }

    public class RibbonButton : RibbonItem
    {
        internal object _image, _largeImage;
        internal RibbonButton() { }
        public System.Windows.Media.ImageSource Image { get => (System.Windows.Media.ImageSource)_image; set => _image = value; }
        public System.Windows.Media.ImageSource LargeImage { get => (System.Windows.Media.ImageSource)_largeImage; set => _largeImage = value; }
    }

    public class PushButton : RibbonButton
    {
        internal PushButton() { }
        public string AssemblyName { get; internal set; }
        public string ClassName { get; internal set; }
        public string AvailabilityClassName { get; set; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private readonly Document _doc;
        private List<ElementId> _ids = new List<ElementId>();
        internal Selection(Document document) { _doc = document; }

        public ICollection<ElementId> GetElementIds() => _ids.Where(id => _doc.GetElement(id) != null).ToList();

        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            if (elementIds == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("elementIds");
            if (elementIds.Any(id => _doc.GetElement(id) == null)) throw new RevitArgumentException("Some ids are not elements of the document.");
            _ids = elementIds.Distinct().ToList();
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : Autodesk.Revit.DB.Events.RevitAPIEventArgs
    {
        /// <summary>
        /// This does nothing here, because Idling is raised only when RaiseIdling is called; in
        /// Revit it asks for Idling to be raised again without waiting for user activity.
        /// </summary>
        public void SetRaiseWithoutDelay() { }
    }

    public class ViewActivatingEventArgs : Autodesk.Revit.DB.Events.RevitAPIPreEventArgs
    {
        internal ViewActivatingEventArgs(Document document, View current, View next) { Document = document; CurrentActiveView = current; NewActiveView = next; }
        public Document Document { get; }
        public View CurrentActiveView { get; }
        public View NewActiveView { get; }
    }

    public class ViewActivatedEventArgs : Autodesk.Revit.DB.Events.RevitAPIPostEventArgs
    {
        internal ViewActivatedEventArgs(Document document, View previous, View current) { Document = document; PreviousActiveView = previous; CurrentActiveView = current; }
        public Document Document { get; }
        public View CurrentActiveView { get; }
        public View PreviousActiveView { get; }
    }
}
