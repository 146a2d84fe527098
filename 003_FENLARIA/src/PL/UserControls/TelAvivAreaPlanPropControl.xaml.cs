/*
 * Code-behind for a UserControl that lets only typed text parsable as a double into a text box,
 * and refills an emptied box with zero.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace FENLARIA.PL.UserControls
{
    public partial class TelAvivAreaPlanPropControl : UserControl
    {
        public TelAvivAreaPlanPropControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marking the event handled discards the typed text before it reaches the box.
        /// </summary>
        private void LimitLengthNum(object sender, TextCompositionEventArgs e)
        {
            var textBox = sender as TextBox;

            textBox.TextChanged += (sender, e) =>
            {
                if (string.IsNullOrWhiteSpace(textBox.Text))
                {
                    // A blank box becomes "0", with the caret moved past it.
                    textBox.Text = "0";
                    textBox.CaretIndex = textBox.Text.Length;
                }
            };

            // בדיקת אימות עבור הקלט
            e.Handled = !IsValidNumber(e.Text);
        }

        private static bool IsValidNumber(string input)
        {
            double result;
            // Only the newly typed text is checked, not the whole box: "5" passes, "a" is
            // rejected.
            return double.TryParse(input, out result);
        }
    }
}
