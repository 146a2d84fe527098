/*
 * Binds the welcome page to a view model taken from the host's service container.
 */
using System.Windows;
using FENLARIA.PL.DocPaneViewModels;

namespace FENLARIA.PL.Pages;

/// <summary>
/// Логика взаимодействия для WelcomePage.xaml
/// </summary>
public partial class WelcomePage : BasePageView
{
    public WelcomePage()
    {
        // Set before InitializeComponent, so XAML bindings find the view model as soon as the
        // markup loads.
        DataContext = HostApp.GetSrv<WelcomePageViewModel>();
        InitializeComponent();
    }
}
