namespace FENLARIA.PL.UserControls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for <see cref="ServicePanelControl.xaml"/>.
    /// </summary>
    public partial class ServicePanelControl : UserControl
    {
        public ServicePanelControl()
        {
            // Builds the visual tree from the XAML markup for this control.
            this.InitializeComponent();
        }
    }
}
