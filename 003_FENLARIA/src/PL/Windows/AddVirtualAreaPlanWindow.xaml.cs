/*
 * Code-behind for a dialog derived from BaseDialogWindow. The constructor sets a minimum width of
 * 830 and then loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;


namespace FENLARIA.PL.Windows
{
    public partial class AddVirtualAreaPlanWindow : BaseDialogWindow
    {
        public AddVirtualAreaPlanWindow()
        {
            this.MinWidth = 830;
            this.InitializeComponent();
        }

        private void CbUnits_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
