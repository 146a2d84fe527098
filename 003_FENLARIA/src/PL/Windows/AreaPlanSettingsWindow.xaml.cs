using FENLARIA.PL.DocPaneViewModels;
using System.Windows;

namespace FENLARIA.PL.Windows
{
    public partial class AreaPlanSettingsWindow : BaseDialogWindow
    {
        public AreaPlanSettingsWindow(AreaPlanSettingsViewModel vm)
        {
            // Raise the base minimum width of 540 to 680. Height keeps the base 540.
            MinWidth = 680;
            DataContext = vm;
            InitializeComponent();
        }
    }
}
