namespace FENLARIA.PL.UserControls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for <see cref="BehavioursSettings.xaml"/>.
    /// </summary>
    public partial class BehavioursSettings : UserControl
    {
        public BehavioursSettings()
        {
            // Builds the visual tree from the XAML markup for this control.
            this.InitializeComponent();
        }
    }
}
