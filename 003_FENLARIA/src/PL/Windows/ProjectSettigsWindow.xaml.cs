using System.Windows;
using System.Windows.Controls;
using FENLARIA.PL.DocPaneViewModels;

namespace FENLARIA.PL.Windows
{
    /// <summary>
    /// Окно настроек проекта
    /// </summary>
    public partial class ProjectSettigsWindow : BaseDialogWindow
    {
        public ProjectSettigsWindow(ProjectSettingsViewModel vm)
        {
            // Bound before InitializeComponent so XAML bindings see the view model immediately.
            DataContext = vm;
            InitializeComponent();
            // The view model reads its data once the window is loaded and refreshes the bindings
            // once it is rendered.
            Loaded += (_, _) => vm.PageLoadedAsyncCommand.Execute(this);
            ContentRendered += (_, _) => vm.ContentRenderedCommand.Execute(this);
        }
    }
}
