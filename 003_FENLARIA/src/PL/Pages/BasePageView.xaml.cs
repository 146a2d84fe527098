using System.Windows.Controls;

namespace FENLARIA.PL.Pages
{
    /// <summary>
    /// Common base for add-in pages; ConfirmationPage's XAML root uses this type.
    /// </summary>
    public class BasePageView : Page
    {
        public BasePageView()
        {
            // The page's view model learns of loading and unloading through its page commands.
            Loaded += (_, _) => (DataContext as ViewModels.BasePageViewModel)?.PageLoadedCommand.Execute(this);
            Unloaded += (_, _) => (DataContext as ViewModels.BasePageViewModel)?.PageUnloadedCommand.Execute(this);
        }
    }
}
