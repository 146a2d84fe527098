namespace FENLARIA.PL.UserControls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for <see cref="JerusalemAreaPlanPropControl.xaml"/>.
    /// </summary>
    public partial class JerusalemAreaPlanPropControl : UserControl
    {
        public JerusalemAreaPlanPropControl()
        {
            // Builds the visual tree from the XAML markup for this control.
            this.InitializeComponent();
        }
    }
}
