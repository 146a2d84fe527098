/*
 * Code-behind for an export settings control that hides its blocks switch once built.
 */
using System.Windows;
using System.Windows.Controls;

namespace FENLARIA.PL.UserControls
{
    public partial class ExportSettingsControl : UserControl
    {

        public ExportSettingsControl()
        {
            InitializeComponent();
            // This runs after InitializeComponent, because the named switch exists only once the
            // XAML has loaded.
            UseBlocksSwitch.Visibility = Visibility.Collapsed;
        }
    }
}
