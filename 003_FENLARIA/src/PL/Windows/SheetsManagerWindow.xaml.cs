using System.Windows;
using FENLARIA.PL.CustomControls;
using FENLARIA.PL.DocPaneViewModels;

namespace FENLARIA.PL.Windows
{
    /// <summary>
    /// Логика взаимодействия для SheetsManagerWindow.xaml
    /// </summary>
    public partial class SheetsManagerWindow : BaseDialogWindow
    {
        public SheetsManagerWindow(AreaSheetsManagerViewModel vm)
        {

            // DataContext is assigned before InitializeComponent, so the XAML bindings resolve
            // against the view model from their first evaluation.
            DataContext = vm;
            InitializeComponent();
            // The view model reads its data once the window is loaded.
            Loaded += (_, _) => vm.PageLoadedCommand.Execute(this);

        }

    }
}
