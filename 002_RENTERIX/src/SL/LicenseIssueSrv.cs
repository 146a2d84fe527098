/*
 * Opens a LicenseIssueView through a LicenseIssueVM built from the message, as a dialog with the
 * given title.
 */
namespace RENTERIX.SL
{
    public class LicenseIssueSrv : ILicenseIssueSrv
    {
        public void ShowLicenseIssueView(string message, string title)
        {
            var rvw = new RENTERIX.PL.Views.LicenseIssueView();
            var vm = new PL.ViewModels.LicenseIssueVM(message);
            var res = vm.ShowDialog(rvw, title, 550, 300, false);
        }
    }
}
