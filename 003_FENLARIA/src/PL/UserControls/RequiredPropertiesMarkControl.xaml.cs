/*
 * Code-behind for a marker control that binds to its own notification page view model.
 */
using System.Windows.Controls;
using FENLARIA.PL.DocPaneViewModels;


namespace FENLARIA.PL.UserControls
{
    public partial class RequiredPropertiesMarkControl : UserControl
    {
        public RequiredPropertiesMarkControl()
        {
            // The view model is assigned before InitializeComponent, so the XAML bindings resolve
            // against it as the control builds.
            DataContext = new NotificationPageViewModel();
            InitializeComponent();
        }   

    }
}
