/*
 * WPF page that Revit shows as a dockable pane. The two-argument constructor creates the shared
 * HostVM from the Revit external event, its request handler and this page's Dispatcher, stores it
 * in HostApp.HostVM and binds it as the DataContext.
 */
using Autodesk.Revit.UI;

using System.Windows;
using System.Windows.Controls;

using RENTERIX.PL.ViewModels;
using RENTERIX.RVT;

namespace RENTERIX.PL.Views
{
    public partial class HostView : Page, IDockablePaneProvider
    {
        private DockablePaneProviderData fldPaneData;

        /// <summary>
        /// This constructor sets no DataContext and creates no HostVM.
        /// </summary>
        public HostView()
        {
            InitializeComponent();
        }

        public HostView( ExternalEvent exEvent, RvtRequestHandler handler)
        {
            InitializeComponent();

            HostApp.HostVM = new HostVM(exEvent,handler, Dispatcher);

            DataContext = HostApp.HostVM;
        }

        /// <summary>
        /// Called by Revit to describe the pane: visible by default, docked on the right, with
        /// light-touch interaction with the editor.
        /// </summary>
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.VisibleByDefault = true; 
            data.FrameworkElement = (System.Windows.FrameworkElement)this;
            
            data.InitialState = new DockablePaneState();
            data.InitialState.DockPosition = DockPosition.Right;
            data.EditorInteraction = new EditorInteraction(EditorInteractionType.LightTouchOnly);

            // Keeps the pane data Revit passed in.
            fldPaneData = data;
        }

        public int DummyHostView
        {
            get { return (int)GetValue(DummyHostViewProperty); }
            set { SetValue(DummyHostViewProperty, value); }
        }

        /// <summary>
        /// Registered with MainView as its owner type, with a default value of 3.
        /// </summary>
        public static readonly DependencyProperty DummyHostViewProperty =
            DependencyProperty.Register("DummyHostView", typeof(int), typeof(MainView), new UIPropertyMetadata(3));

    }
}
