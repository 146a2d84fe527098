/*
 * A WPF Page that Revit shows as a dockable pane through IDockablePaneProvider. The constructor
 * that takes arguments first runs the default constructor to build the XAML tree. It then builds
 * the shared view model from the external event, the request handler and this page's Dispatcher,
 * stores it in the static HostApp.HostVM and binds to it. SetupDockablePane docks the page on the
 * right, visible by default.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENTERIX.PL.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class HostView : Page, Autodesk.Revit.UI.IDockablePaneProvider
    {
        /// <summary>
        /// An int dependency property with a default value of 3. The page never reads it.
        /// </summary>
        public static readonly DependencyProperty DummyHostViewProperty =
                    DependencyProperty.Register("DummyHostView",
                      typeof(int),
                      typeof(MainView),
                      new UIPropertyMetadata(3));

        public int DummyHostView
        {
            get { return (int)GetValue(DummyHostViewProperty); }
            set { SetValue(DummyHostViewProperty, value); }
        }
        Autodesk.Revit.UI.DockablePaneProviderData thisData;
        /// <summary>
        /// Chaining to this() makes InitializeComponent run before the view model is created and
        /// assigned as DataContext.
        /// </summary>
        public HostView(Autodesk.Revit.UI.ExternalEvent exEvent, RVT.RvtRequestHandler handler) : this()
        {
            HostApp.HostVM = new ViewModels.HostVM(exEvent, handler, this.Dispatcher);
            DataContext = HostApp.HostVM;
        }
        public HostView()
        {
            InitializeComponent();
        }

        public void SetupDockablePane(Autodesk.Revit.UI.DockablePaneProviderData data)
        {
            data.VisibleByDefault = true;
            data.FrameworkElement = this;
            // InitialState must be a new DockablePaneState before its DockPosition can be set.
            data.InitialState = new Autodesk.Revit.UI.DockablePaneState();
            data.InitialState.DockPosition = Autodesk.Revit.UI.DockPosition.Right;
            // Modal editor interaction for the pane.
            data.EditorInteraction = new Autodesk.Revit.UI.EditorInteraction(Autodesk.Revit.UI.EditorInteractionType.Modal);
            // Keeps the provider data that was last passed in.
            thisData = data;
        }
    }
}
