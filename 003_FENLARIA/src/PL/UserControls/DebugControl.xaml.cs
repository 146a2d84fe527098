namespace FENLARIA.PL.UserControls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for <see cref="DebugControl.xaml"/>.
    /// </summary>
    public partial class DebugControl : UserControl
    {
        public DebugControl()
        {
            // Builds the visual tree from the XAML markup for this control.
            this.InitializeComponent();
        }
    }
}
