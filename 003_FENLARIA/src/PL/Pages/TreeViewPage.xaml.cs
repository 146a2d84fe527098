using FENLARIA.PL.DocPaneViewModels;

namespace FENLARIA.PL.Pages
{
    /// <summary>
    /// Tree of the active project: buildings, plans, areas and sheets.
    /// </summary>
    public partial class TreeViewPage : BasePageView
    {
        public TreeViewPage()
        {
            DataContext = HostApp.GetSrv<TreeViewPageViewModelNew>();
            InitializeComponent();
        }
    }
}
