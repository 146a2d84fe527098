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
        }
    }
}
