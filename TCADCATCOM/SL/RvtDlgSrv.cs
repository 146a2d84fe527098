/*
 * Wraps WPF message boxes, Win32 file dialogs and the WinForms folder browser behind IRvtDlgSrv.
 * Both file dialogs run SetTitleOrFilter first and then interpret their second argument, and all
 * three dialogs return an empty path on cancel.
 */
using System.IO;
using System.Windows;
using WinForms = System.Windows.Forms;

namespace TCADCATCOM.SL
{
    /// <summary>
    /// The add-in's message boxes and file/folder dialogs. Callers pass either a dialog title or a
    /// "desc|*.ext" filter first, and either a folder or a ".ext" default extension second.
    /// </summary>
    public class RvtDlgSrv : IRvtDlgSrv
    {
        public void Info(string msg, string title = "")
        {
            MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void Warning(string msg, string title = "")
        {
            MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public void Error(string msg, string title = "")
        {
            MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public bool QuestionYesNo(string msg, string title = "")
        {
            return MessageBox.Show(msg, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public string SaveFileDialogShow(string titleOrFilter, string dirOrExtension, string fileName)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog { FileName = fileName ?? string.Empty };
            SetTitleOrFilter(dlg, titleOrFilter);
            // A leading dot marks an extension, so '.xlsx' becomes DefaultExt. Any other non-empty
            // text is taken as a folder.
            if (!string.IsNullOrEmpty(dirOrExtension) && dirOrExtension.StartsWith("."))
                dlg.DefaultExt = dirOrExtension;
            else if (!string.IsNullOrEmpty(dirOrExtension))
            {
                // Creating the folder first lets the dialog open in it, and the call does nothing
                // when the folder already exists.
                Directory.CreateDirectory(dirOrExtension);
                dlg.InitialDirectory = dirOrExtension;
            }
            return dlg.ShowDialog() == true ? dlg.FileName : string.Empty;
        }

        public bool SelectFileDialog(out string filePath, string titleOrFilter, string filterOrExtension)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { CheckFileExists = true };
            SetTitleOrFilter(dlg, titleOrFilter);
            // A filter here replaces any filter set from the first argument. A plain extension
            // such as '.json' becomes '*.json|*.json', but only when no filter has been set yet.
            if (!string.IsNullOrEmpty(filterOrExtension) && filterOrExtension.Contains("|"))
                dlg.Filter = filterOrExtension;
            else if (!string.IsNullOrEmpty(filterOrExtension) && string.IsNullOrEmpty(dlg.Filter))
                dlg.Filter = $"*{filterOrExtension}|*{filterOrExtension}";
            bool res = dlg.ShowDialog() == true;
            filePath = res ? dlg.FileName : string.Empty;
            return res;
        }

        public string SelectFolder(string initialDirectory)
        {
            using (var dlg = new WinForms.FolderBrowserDialog())
            {
                // A folder that does not exist is ignored, and the dialog opens at its own default
                // place.
                if (Directory.Exists(initialDirectory)) dlg.InitialDirectory = initialDirectory;
                return dlg.ShowDialog() == WinForms.DialogResult.OK ? dlg.SelectedPath : string.Empty;
            }
        }

        private static void SetTitleOrFilter(Microsoft.Win32.FileDialog dlg, string titleOrFilter)
        {
            if (string.IsNullOrEmpty(titleOrFilter)) return;
            // For example, 'Excel|*.xlsx' becomes the filter and 'Export' becomes the title. Null
            // or empty text leaves both at their defaults.
            if (titleOrFilter.Contains("|")) dlg.Filter = titleOrFilter;
            else dlg.Title = titleOrFilter;
        }
    }
}
