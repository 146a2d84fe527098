// Stand-in for Revit's UI API (RevitAPIUI.dll): the UI application, documents, commands and external events.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public interface IDropHandler
    {
        void Execute(UIDocument document, object data);
    }

    public partial class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    /// <summary>Runs its handler at once, on the UIApplication that was current when it was created.</summary>
    public partial class ExternalEvent
    {
        private readonly IExternalEventHandler _handler;
        private readonly UIApplication _application;

        private ExternalEvent(IExternalEventHandler handler, UIApplication application)
        {
            _handler = handler;
            _application = application;
        }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler, UIApplication.Current);

        /// <summary>
        /// Revit instead queues the request, returns an ExternalEventRequest at once and runs the
        /// handler later, when it is idle and no command is running.
        /// </summary>
        public void Raise() => _handler.Execute(_application);
    }

    public enum PostableCommand { Area, AreaBoundary, AreaPlan, AreaTag }

    public partial class RevitCommandId
    {
        /// <summary>
        /// Id is the member's position in this short enum and Name is built from its member name,
        /// so they are not Revit's own command ids or names.
        /// </summary>
        private RevitCommandId(PostableCommand command) { Id = (int)command; Name = "ID_" + command; }
        public int Id { get; }
        public string Name { get; }
        public static RevitCommandId LookupPostableCommandId(PostableCommand command) => new RevitCommandId(command);
    }

    /// <summary>
    /// Every UIApplication over the same Application sees one session (the first one made over it):
    /// its active document, posted commands and UI events. External events and task dialogs run on
    /// the last session made.
    /// </summary>
    public partial class UIApplication
    {
        private static readonly Dictionary<Application, UIApplication> Sessions = new Dictionary<Application, UIApplication>();
        internal static UIApplication Current { get; private set; }
        private readonly UIApplication _session;
        private readonly List<RevitCommandId> _postedCommands = new List<RevitCommandId>();
        private UIDocument _activeUIDocument;
        private EventHandler<ViewActivatedEventArgs> _viewActivated;
        private EventHandler<DialogBoxShowingEventArgs> _dialogBoxShowing;
        private EventHandler<SelectionChangedEventArgs> _selectionChanged;

        public UIApplication(Application application)
        {
            Application = application;
            if (application == null || !Sessions.TryGetValue(application, out _session))
            {
                _session = this;
                if (application != null)
                    Sessions[application] = this;
            }
            Current = _session;
        }

        public Application Application { get; }

        /// <summary>Set by the host to make a document active.</summary>
        public UIDocument ActiveUIDocument
        {
            get => _session._activeUIDocument;
            set { _session._activeUIDocument = value; if (value != null) value.Application = _session; }
        }

        internal static Rectangle Screen() => new Rectangle(0, 0, 1920, 1080);

        /// <summary>The main window fills a full HD screen unless the host sets it.</summary>
        public Rectangle MainWindowExtents { get; set; } = Screen();

        /// <summary>
        /// The stand-in keeps documents in memory only, so the file must be one the application
        /// already holds; it becomes the active document and its active view is activated.
        /// </summary>
        public UIDocument OpenAndActivateDocument(string fileName)
        {
            Document document = Application.Documents.FirstOrDefault(d => d.PathName == fileName)
                ?? throw new System.IO.FileNotFoundException("No document is held at this path.", fileName);
            View previous = ActiveUIDocument?.ActiveView;
            ActiveUIDocument = new UIDocument(document);
            if (document.ActiveView != null)
                OnViewActivated(new ViewActivatedEventArgs(document, previous, document.ActiveView));
            return ActiveUIDocument;
        }

        public DockablePane GetDockablePane(DockablePaneId id) => DockablePane.Get(id);

        /// <summary>Commands posted to run once the current command ends, in order.</summary>
        public List<RevitCommandId> PostedCommands => _session._postedCommands;

        public void PostCommand(RevitCommandId commandId) => PostedCommands.Add(commandId);

        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        {
            add => _session._viewActivated += value;
            remove => _session._viewActivated -= value;
        }

        public event EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing
        {
            add => _session._dialogBoxShowing += value;
            remove => _session._dialogBoxShowing -= value;
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged
        {
            add => _session._selectionChanged += value;
            remove => _session._selectionChanged -= value;
        }

        internal void OnViewActivated(ViewActivatedEventArgs e) => _session._viewActivated?.Invoke(_session, e);
        internal void OnDialogBoxShowing(DialogBoxShowingEventArgs e) => _session._dialogBoxShowing?.Invoke(_session, e);
        internal void OnSelectionChanged(SelectionChangedEventArgs e) => _session._selectionChanged?.Invoke(_session, e);
    }

    public partial class UIDocument
    {
        private readonly List<UIView> _openViews = new List<UIView>();

        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection(this);
        }

        public Document Document { get; }
        public UIApplication Application { get; internal set; }
        public Selection.Selection Selection { get; }

        /// <summary>Setting it opens the view, makes it the document's active view and raises ViewActivated.</summary>
        public View ActiveView
        {
            get => Document.ActiveView;
            set
            {
                View previous = Document.ActiveView;
                Document.ActiveView = value;
                if (!_openViews.Exists(v => v.ViewId == value.Id))
                    _openViews.Add(new UIView(value.Id, Application?.MainWindowExtents ?? UIApplication.Screen()));
                Application?.OnViewActivated(new ViewActivatedEventArgs(Document, previous, value));
            }
        }

        /// <summary>The ids the last ShowElements call zoomed to.</summary>
        public List<ElementId> ShownElementIds { get; } = new List<ElementId>();

        public void ShowElements(Element element) => ShowElements(new List<ElementId> { element.Id });

        public void ShowElements(ICollection<ElementId> elementIds)
        {
            ShownElementIds.Clear();
            ShownElementIds.AddRange(elementIds);
        }

        /// <summary>
        /// Does nothing here; in Revit it redraws the active view during the running command.
        /// </summary>
        public void RefreshActiveView() { }

        public IList<UIView> GetOpenUIViews() => new List<UIView>(_openViews);
    }

    public partial class UIView
    {
        private readonly Rectangle _windowRectangle;

        public UIView(ElementId viewId, Rectangle windowRectangle)
        {
            ViewId = viewId;
            _windowRectangle = windowRectangle;
        }

        public ElementId ViewId { get; }

        public Rectangle GetWindowRectangle() => _windowRectangle;
        private IList<XYZ> _zoomCorners = new List<XYZ>();

        public void ZoomAndCenterRectangle(XYZ viewCorner1, XYZ viewCorner2) => _zoomCorners = new List<XYZ> { viewCorner1, viewCorner2 };

        /// <summary>
        /// Before any zoom this gives an empty list here, while Revit gives the two corners of the
        /// area currently in view.
        /// </summary>
        public IList<XYZ> GetZoomCorners() => _zoomCorners;
    }
}
