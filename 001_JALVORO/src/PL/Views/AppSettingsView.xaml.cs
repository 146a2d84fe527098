/*
 * Code-behind for a settings dialog view that builds its XAML content and takes keyboard focus in
 * its Loaded handler.
 */
using System.Windows.Controls;

namespace RENTERIX.PL.Views;

/// <summary>
/// Interaction logic for AppSettingsView.xaml
/// </summary>
public partial class AppSettingsView : BaseDialogView
{
    public AppSettingsView()
    {
        InitializeComponent();
    }
    private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        Focus();
    }
}
