using Autodesk.Windows;
using System.Windows;
using System.Windows.Controls;
using FENLARIA.PL.DocPaneViewModels;

namespace FENLARIA.PL.Windows
{
    /// <summary>
    /// Логика окна переименования листов
    /// </summary>
    public partial class SheetRenamingWindow : BaseDialogWindow
    {
        public SheetRenamingWindow(SheetRenamingViewModel vm)
        {
            // Only the height is pinned here, at 170; width is not set in code.
            MinHeight = 170;
            Height = 170;
            DataContext = vm;
            InitializeComponent();
            // The view model reads its data once the window is loaded.
            Loaded += (_, _) => vm.PageLoadedCommand.Execute(this);
        }
    }
}
