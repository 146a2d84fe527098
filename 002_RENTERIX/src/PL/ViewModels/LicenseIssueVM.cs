/*
 * View model for a license-problem dialog. It shows a message and offers two commands. One opens a
 * web page through the shell. The other stores the value returned by Protect.Unlock as the dialog
 * result and then runs the close command.
 */
using CommunityToolkit.Mvvm.Input;
using System.Diagnostics;

namespace RENTERIX.PL.ViewModels
{
    public class LicenseIssueVM : BaseDialogVM
    {
        public string Message { get; set; }
        public RelayCommand BeltatraRefCmd { get; private set; }

        public RelayCommand ShowBeltatraLicenseCmd { get; private set; }

        #region Command methods

        private void InicCommands()
        {
            BeltatraRefCmd = new RelayCommand(ExecBeltatraRefCmd, CanExecBeltatraRefCmd);
            ShowBeltatraLicenseCmd = new RelayCommand(ExecShowBeltatraLicenseCmd, CanExecShowBeltatraLicenseCmd);
        }

        private void ExecBeltatraRefCmd()
        {
            // UseShellExecute lets the operating system open the address with its default handler,
            // such as a web browser.
            Process.Start(new ProcessStartInfo("https://reference.example/") { UseShellExecute = true });
        }
        private bool CanExecBeltatraRefCmd()
        {
            return true;
        }
        private void ExecShowBeltatraLicenseCmd()
        {
            DlgResult = Protect.Unlock();
            CloseWithoutResultCmd.Execute(null);
        }
        private bool CanExecShowBeltatraLicenseCmd()
        {
            return true;
        }
        #endregion
        public LicenseIssueVM(string message)
        {
            Message = message;
            // The commands are created only here, after Message is set, and both always report
            // that they can execute.
            InicCommands();
        }


    }
}
