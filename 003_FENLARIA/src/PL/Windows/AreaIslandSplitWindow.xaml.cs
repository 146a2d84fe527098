/*
 * Dialog for an angle value whose view model draws on the window's canvas. The angle text box
 * accepts only an optionally signed integer, clamped to -90..90.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using FENLARIA.PL.ViewModels;
namespace FENLARIA.PL.Windows;

public partial class AreaIslandSplitWindow : BaseDialogWindow
{
    public AreaIslandSplitWindow(AreaIslandSplitViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
        // The view model draws its preview on this window's canvas once the window is loaded.
        Loaded += (_, __) => vm.WindowLoadedCommand.Execute(previewCanvas);
        SizeChanged += (_, __) =>
        {
            // Перерисовать Canvas при изменении размера окна
            vm.PreviewCanvas?.InvalidateVisual();
            // Обновить привязку угла
            vm.AngleText = vm.AngleText;
        };
    }

    private static readonly Regex _numericValidation = new Regex("^[-+]?[0-9]*$");

    private void TextBoxTextInputChek(object sender, TextCompositionEventArgs e)
    {
        // Tests the text as it would be after the input is inserted at the caret: with "4" and the
        // caret at 1, typing "5" gives "45" and passes, while typing "a" gives "4a" and is
        // blocked.
        e.Handled = !_numericValidation.IsMatch(((TextBox)sender).Text.Insert(((TextBox)sender).SelectionStart, e.Text));
    }

    private void TextBoxTextChange(object sender, TextChangedEventArgs e)
    {
        TextBox textBox = (TextBox)sender;
        // Text such as "-" or "" fails parsing and is left as is. "120" becomes "90", and after
        // each successful parse the caret goes to the end.
        if (int.TryParse(textBox.Text, out int resoult))
        {
            if (resoult < -90)
            {
                textBox.Text = "-90";
            }
            else if (resoult > 90)
            {
                textBox.Text = "90";
            }
            textBox.CaretIndex = textBox.Text.Length;
        }
    }

    private void TextBoxTextInputKeyDownCheck(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Back || e.Key == Key.Delete) e.Handled = false;
    }
}
