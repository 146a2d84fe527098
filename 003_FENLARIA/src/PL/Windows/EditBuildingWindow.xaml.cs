using FENLARIA.PL.DocPaneViewModels;

namespace FENLARIA.PL.Windows
{
    /// <summary>
    /// Окно редактирования здания
    /// </summary>
    public partial class EditBuildingWindow : BaseDialogWindow
    {
        public EditBuildingWindow(EditBuildingViewModel vm)
        {
            // The caller supplies the view model; it is bound before the XAML loads.
            DataContext = vm;
            InitializeComponent();
            // The view model reads its data once the window is loaded.
            Loaded += (_, _) => vm.PageLoadedCommand.Execute(this);
        }
    }
}
