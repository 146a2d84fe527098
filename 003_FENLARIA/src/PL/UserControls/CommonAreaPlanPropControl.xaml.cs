namespace FENLARIA.PL.UserControls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for <see cref="CommonAreaPlanPropControl.xaml"/>.
    /// </summary>
    public partial class CommonAreaPlanPropControl : UserControl
    {
        public CommonAreaPlanPropControl()
        {
            // Builds the visual tree from the XAML markup for this control.
            this.InitializeComponent();
        }
    }
}
