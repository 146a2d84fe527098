namespace FENLARIA.PL.UserControls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for <see cref="BuildingPropertiesControl.xaml"/>.
    /// </summary>
    public partial class BuildingPropertiesControl : UserControl
    {
        public BuildingPropertiesControl()
        {
            // Builds the visual tree from the XAML markup for this control.
            this.InitializeComponent();
        }
    }
}
