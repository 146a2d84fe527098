/*
 * Code-behind that loads its XAML content and opens a combo box's drop-down as soon as text is
 * typed into it.
 */
namespace FENLARIA.PL.UserControls
{
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for <see cref="BaseAreaPropControl.xaml"/>.
    /// </summary>
    public partial class BaseAreaPropControl : UserControl
    {
        public BaseAreaPropControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The sender must be a ComboBox for the drop-down to open.
        /// </summary>
        private void OpenDropDownOnTextInput(object sender, TextCompositionEventArgs e)
        {
            (sender as ComboBox).IsDropDownOpen = true;
        }
    }
}
