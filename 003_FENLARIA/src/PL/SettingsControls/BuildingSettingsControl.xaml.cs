/*
 * Code-behind for a settings control; its constructor only loads the XAML layout.
 */
namespace FENLARIA.PL.SettingsControls
{
    public partial class BuildingSettingsControl
    {
        public BuildingSettingsControl()
        {
            InitializeComponent();
        }
    }
}
