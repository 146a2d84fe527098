using FENLARIA.PL.Models;

namespace FENLARIA.PL.Windows
{
    /// <summary>
    /// Окно выбора команд при двойном клике
    /// </summary>
    public partial class DoubleClickOptionsDialog : BaseDialogWindow
    {
        public DoubleClickOptionsDialog()
        {
            MinHeight = 450;
            MinWidth = 400;

            // The window opens at its minimum size, 400 wide by 450 high.
            Height = MinHeight;
            Width = MinWidth;

            InitializeComponent();
        }
    }
}
