using FENLARIA.PL.DocPaneViewModels;

namespace FENLARIA.PL.Pages
{
    /// <summary>
    /// Messages and warnings; PageManager sets its view model's Message and Warnings.
    /// </summary>
    public partial class NotificationPage : BasePageView
    {
        public NotificationPage()
        {
            DataContext = new NotificationPageViewModel();
            InitializeComponent();
        }
    }
}
