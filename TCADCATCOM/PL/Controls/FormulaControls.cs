using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace TCADCATCOM.PL.Controls
{
    /// <summary>The formula editing box of the parameter mapping screen: a rich text box whose plain text is Text.</summary>
    public class RichTextBoxCtrl : RichTextBox
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(RichTextBoxCtrl),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        private bool _updating;

        public RichTextBoxCtrl()
        {
            AcceptsTab = true;
            TextChanged += (s, e) =>
            {
                if (_updating) return;
                _updating = true;
                Text = new TextRange(Document.ContentStart, Document.ContentEnd).Text.TrimEnd('\r', '\n');
                _updating = false;
            };
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (RichTextBoxCtrl)d;
            if (ctrl._updating) return;
            ctrl._updating = true;
            ctrl.Document.Blocks.Clear();
            ctrl.Document.Blocks.Add(new Paragraph(new Run((string)e.NewValue ?? string.Empty)));
            ctrl._updating = false;
        }
    }

    /// <summary>A header line that shows the formula and opens it in a popup when clicked.</summary>
    public class PopupFormulaCtrl : ContentControl
    {
        public static readonly DependencyProperty FormulaProperty = DependencyProperty.Register(
            nameof(Formula), typeof(string), typeof(PopupFormulaCtrl), new PropertyMetadata(string.Empty));

        private readonly TextBlock _header = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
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
            _header.MouseLeftButtonUp += (s, e) => _popup.IsOpen = !string.IsNullOrEmpty(Formula);
        }

        public string Formula
        {
            get => (string)GetValue(FormulaProperty);
            set => SetValue(FormulaProperty, value);
        }
    }
}
