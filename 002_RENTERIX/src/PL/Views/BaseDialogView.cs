using System.Windows.Controls;

namespace RENTERIX.PL.Views
{
    /// <summary>
    /// Base of the views that BaseDialogVM.ShowDialog hosts in a HostDialogForm.
    /// </summary>
    public class BaseDialogView : UserControl
    {
    }
}
