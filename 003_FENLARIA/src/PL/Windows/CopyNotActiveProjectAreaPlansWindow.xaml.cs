using FENLARIA.PL.DocPaneViewModels;

namespace FENLARIA.PL.Windows
{
    /// <summary>
    /// Логика взаимодействия для CopyNotActiveProjectAreaPlansWindow.xaml
    /// </summary>
    public partial class CopyNotActiveProjectAreaPlansWindow : BaseDialogWindow
    {
        /// <summary>
        /// Keeps the base 540 by 540 size. DataContext is set before the XAML loads, so bindings
        /// see the model at once.
        /// </summary>
        public CopyNotActiveProjectAreaPlansWindow(CopyNotActiveProjectAreaPlansViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
            // The view model reads its data once the window is loaded.
            Loaded += (_, _) => vm.PageLoadedAsyncCommand.Execute(this);
        }
    }
}
