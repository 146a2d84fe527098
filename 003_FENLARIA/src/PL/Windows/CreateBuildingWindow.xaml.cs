using Autodesk.Windows;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.PL.DocPaneViewModels;
using FENLARIA.PL.Models;

namespace FENLARIA.PL.Windows
{
    /// <summary>
    /// Окно создания нового здания
    /// </summary>
    public partial class CreateBuildingWindow : BaseDialogWindow
    {
        public CreateBuildingWindow(CreateBuildingViewModel vm)
        {
            // Set before InitializeComponent so the XAML bindings start against this view model.
            DataContext = vm;
            InitializeComponent();
            // The view model reads its data once the window is loaded.
            Loaded += (_, _) => vm.PageLoadedCommand.Execute(this);
        }
    }
}
