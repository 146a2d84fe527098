namespace FENLARIA.PL.UserControls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for <see cref="BaseAreaPlanPropControl.xaml"/>.
    /// </summary>
    public partial class BaseAreaPlanPropControl : UserControl
    {
        public BaseAreaPlanPropControl()
        {
            // Builds the visual tree from the XAML markup for this control.
            this.InitializeComponent();
        }
    }
}
