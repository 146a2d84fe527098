/*
 * Code-behind for a UserControl whose constructor only builds the components declared in its XAML.
 */
using System.Windows.Controls;

namespace FENLARIA.PL.SettingsControls
{
    public partial class CreatePlansControl : UserControl
    {
        public CreatePlansControl()
        {
            InitializeComponent();
        }
    }
}
