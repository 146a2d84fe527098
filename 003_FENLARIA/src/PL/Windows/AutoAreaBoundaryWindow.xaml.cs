/*
 * Dialog whose view model draws a preview on the window's canvas; pressing Enter runs the view
 * model's RunCommand and then closes the window.
 */
using FENLARIA.PL.ViewModels.AutoAreaBoundaryViewModels;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace FENLARIA.PL.Windows
{
    /// <summary>
    /// Логика взаимодействия для AutoAreaBoundaryWindow.xaml
    /// </summary>
    public partial class AutoAreaBoundaryWindow : BaseDialogWindow
    {
        public AutoAreaBoundaryWindow(AutoAreaBoundaryViewModel vm)
        {
            MinWidth = 720;
            Width = 900;
            // MinHeight here is still the base dialog's 540, so the window opens 900 by 540.
            Height = MinHeight;
            InitializeComponent();
            KeyDown += OnKeyDown;
            Closing += OnClosing;
            DataContext = vm;
            // The view model reads the Revit data and draws its preview on this canvas once loaded.
            Loaded += (_, _) => vm.WindowLoadedCommand.Execute(previewCanvas);
            // If the view model has no canvas yet, the null-conditional call does nothing.
            vm.PreviewCanvas?.InvalidateVisual();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                (DataContext as AutoAreaBoundaryViewModel).RunCommand.Execute(this);
                Close();
            }
        }

        private void OnClosing(object s, CancelEventArgs e)
        {
            Owner.Focus();
        }
    }
}
