using FENLARIA.PL.Pages;
using FENLARIA.PL.ViewModels;

namespace FENLARIA.PL.Helpers
{
    /// <summary>
    /// Asks the user through the pane's confirmation page; the page shown before comes back once
    /// the user has chosen.
    /// </summary>
    public static class ConfirmActionHelper
    {
        /// <summary>
        /// True when the user confirms, false when the user cancels.
        /// </summary>
        public static Task<bool> ShowConfirmPage(string message)
        {
            var pageManager = HostApp.GetSrv<PageManager>();
            var previousPage = pageManager.ActivePage;
            var choice = new TaskCompletionSource<bool>();

            pageManager.SetActivePage<ConfirmationPage>(message);
            var confirmationPage = (ConfirmationPage)pageManager.ActivePage;

            void OnConfirm(object sender, EventArgs e)
            {
                confirmationPage.OnConfirmSubscriber -= OnConfirm;
                pageManager.ActivePage = previousPage;
                choice.SetResult(((ConfirmationArgs)e).IsConfirm);
            }

            confirmationPage.OnConfirmSubscriber += OnConfirm;
            return choice.Task;
        }
    }
}
