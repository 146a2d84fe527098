using FENLARIA.BL.BuisinessServices;
using FENLARIA.PL.DocPaneViewModels;

namespace FENLARIA.PL.Windows
{
    /// <summary>
    /// Логика окна создания этажных планов
    /// </summary>
    public partial class CreatePlansWindow : BaseDialogWindow
    {
        public CreatePlansWindow()
        {
            // Resolved from the service container, not passed in by the caller.
            DataContext = HostApp.GetSrv<CreatePlansViewModel>();
            InitializeComponent();
            // The view model reads the levels once the window is loaded.
            Loaded += (_, _) => (DataContext as CreatePlansViewModel)?.PageLoadedCommand.Execute(this);
        }
    }
}
