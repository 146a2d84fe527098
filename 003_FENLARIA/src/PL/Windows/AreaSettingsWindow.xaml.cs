using FENLARIA.PL.DocPaneViewModels;

namespace FENLARIA.PL.Windows
{
    public partial class AreaSettingsWindow : BaseDialogWindow
    {
        /// <summary>
        /// Keeps the base 540 by 540 size. The view model is bound before the XAML loads.
        /// </summary>
        public AreaSettingsWindow(AreaSettingsViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
            // The view model reads its data once the window is loaded.
            Loaded += (_, _) => vm.PageLoadedAsyncCommand.Execute(this);
        }
    }
}
