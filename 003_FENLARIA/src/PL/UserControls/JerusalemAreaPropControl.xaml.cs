namespace FENLARIA.PL.UserControls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for <see cref="JerusalemAreaPropControl.xaml"/>.
    /// </summary>
    public partial class JerusalemAreaPropControl : UserControl
    {
        public JerusalemAreaPropControl()
        {
            // Builds the visual tree from the XAML markup for this control.
            this.InitializeComponent();
        }
    }
}
