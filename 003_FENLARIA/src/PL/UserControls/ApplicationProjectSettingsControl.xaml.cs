/*
 * Code-behind that only loads the control's XAML-defined content, with no logic.
 */
namespace FENLARIA.PL.UserControls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for <see cref="ApplicationProjectSettingsControl.xaml"/>.
    /// </summary>
    public partial class ApplicationProjectSettingsControl : UserControl
    {
        public ApplicationProjectSettingsControl()
        {
            // Builds the content declared in XAML; without it the control shows nothing.
            this.InitializeComponent();
        }
    }
}
