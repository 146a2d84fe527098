using System.Windows.Controls;

namespace RENTERIX.PL.Views
{
    /// <summary>
    /// Base of the views shown in the dockable panel.
    /// </summary>
    public class BaseView : UserControl
    {
    }
}
