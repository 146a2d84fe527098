using Autodesk.Revit.UI;
using System.Windows.Controls;
using FENLARIA.PL.ViewModels;

namespace FENLARIA.PL.Pages
{
    /// <summary>
    /// The dockable pane HostApp registers at ApplicationInitialized: it hosts MainPanelViewModel
    /// and shows PageManager's active page in its frame.
    /// </summary>
    public partial class MainPanel : Page, IDockablePaneProvider
    {
        public static Guid Guid => SD.MAIN_DOC_PANE_GUID;

        public MainPanel()
        {
            DataContext = new MainPanelViewModel();
            InitializeComponent();
        }

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            data.InitialState = new DockablePaneState { DockPosition = HostApp.CachedDocPanelPosition };
            HostApp.CachedPaneData = data;
        }
    }
}
