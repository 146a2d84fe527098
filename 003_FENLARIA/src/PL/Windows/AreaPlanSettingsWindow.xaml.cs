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
            // The view model reads the plan when the window loads and undoes unsaved virtual-plan
            // changes when it closes.
            Loaded += (_, _) => vm.PageLoadedCommand.Execute(this);
            Closing += (_, _) => vm.PageClosingCommand.Execute(this);
        }
    }
}
