/*
 * Two WPF controls for formula text: an editing box that keeps Tab as input, and a compact header
 * that shows a formula on one trimmed line and opens the full wrapped text in a popup beneath it.
 * Both text blocks of the header bind to the one Formula dependency property, so a single value
 * drives both views.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TCADCATCOM.PL.Controls
{
    /// <summary>The formula editing box of the parameter mapping screen: a text box, as its key handlers read it.</summary>
    public class RichTextBoxCtrl : TextBox
    {
        public RichTextBoxCtrl()
        {
            // Tab inserts a tab character instead of moving focus to the next control.
            AcceptsTab = true;
        }
    }

    /// <summary>A header line that shows the formula and opens it in a popup when clicked.</summary>
    public class PopupFormulaCtrl : ContentControl
    {
        public static readonly DependencyProperty FormulaProperty = DependencyProperty.Register(
            nameof(Formula), typeof(string), typeof(PopupFormulaCtrl), new PropertyMetadata(string.Empty));

        private readonly TextBlock _header = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        /// <summary>
        /// StaysOpen false closes the popup on any click outside it, and Bottom places it under the
        /// header that becomes its PlacementTarget.
        /// </summary>
        private readonly Popup _popup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom };

        public PopupFormulaCtrl()
        {
            _header.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Formula)) { Source = this });
            var full = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 400, Padding = new Thickness(4), Background = System.Windows.SystemColors.InfoBrush };
            full.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Formula)) { Source = this });
            _popup.Child = full;
            _popup.PlacementTarget = _header;
            var panel = new StackPanel();
            panel.Children.Add(_header);
            panel.Children.Add(_popup);
            Content = panel;
            // A click only ever opens the popup, and a null or empty Formula keeps it shut;
            // closing is left to StaysOpen.
            _header.MouseLeftButtonUp += (s, e) => _popup.IsOpen = !string.IsNullOrEmpty(Formula);
        }

        public string Formula
        {
            get => (string)GetValue(FormulaProperty);
            set => SetValue(FormulaProperty, value);
        }
    }
}
