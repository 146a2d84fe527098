namespace FENLARIA.PL.UserControls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for <see cref="CommonAreaPropControl.xaml"/>.
    /// </summary>
    public partial class CommonAreaPropControl : UserControl
    {
        public CommonAreaPropControl()
        {
            // Builds the visual tree from the XAML markup for this control.
            this.InitializeComponent();
        }
    }
}
