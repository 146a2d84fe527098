/*
 * Dialog window whose click handler flips dGrid's layout direction between left-to-right and
 * right-to-left.
 */
using System.Windows;
using System.Windows.Controls;

namespace FENLARIA.PL.Windows;

public partial class WarningsWindow : BaseDialogWindow
{
    public WarningsWindow() =>
        InitializeComponent();

    private void RowDetails_OnClick(object sender, RoutedEventArgs e)
    {
        // Each click toggles the direction, so a second click restores the one shown before.
        dGrid.FlowDirection = dGrid.FlowDirection == FlowDirection.LeftToRight
            ? FlowDirection.RightToLeft
            : FlowDirection.LeftToRight;
    }
}
