/*
 * Code-behind for a partial control; its constructor only loads the XAML layout.
 */
namespace FENLARIA.PL.UserControls
{
    public partial class TelAvivAreaPropControl
    {
        public TelAvivAreaPropControl()
        {
            InitializeComponent();
        }
    }
}
