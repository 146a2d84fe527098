/*
 * Hosts a WPF dialog view inside a Windows Forms window, shown modally over the Revit main window,
 * and reports whether the user confirmed it. ShowDialog creates the host form, sizes it, puts the
 * view in the form's element host, makes this view model the view's DataContext and blocks until
 * the form closes. The view's buttons bind to OkCmd, CloseCmd and CloseWithoutResultCmd, which set
 * DlgResult and close that same form, and ShowDialog then returns DlgResult. ShowDialog must run
 * before any command executes, because the commands close the form it stores.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

using Autodesk.Revit.UI;

using CommunityToolkit.Mvvm.Input;

using RENTERIX.PL.Views;

using WinForms = System.Windows.Forms;

namespace RENTERIX.PL.ViewModels
{
    public class BaseDialogVM : BaseVM
    {
        /// <summary>
        /// Set by each ShowDialog call and closed by the commands; it is null until ShowDialog has
        /// run.
        /// </summary>
        HostDialogForm hostWindow;

        /// <summary>
        /// ShowDialog returns this after the form closes. It starts false and keeps its last value
        /// between ShowDialog calls, because ShowDialog does not reset it.
        /// </summary>
        public bool DlgResult
        {
            get { return _dlgResult;}
            set
            {                
                SetProperty(ref _dlgResult, value);
                OnPropertyChanged("DlgResult");
            }
        }
        bool _dlgResult = false;

        public BaseDialogVM() : base()
        {
            InitCmd();
        }
        #region commands
        public RelayCommand OkCmd { get; private set; }
        public RelayCommand CloseCmd { get; private set; }
        public RelayCommand CloseWithoutResultCmd { get; private set; }

        void InitCmd()
        {
            OkCmd = new RelayCommand(okCmd_Execute, okCmd_CanExecute);
            CloseCmd = new RelayCommand(closeCmd_Execute, closeCmd_CanExecute);
            CloseWithoutResultCmd = new RelayCommand(closeWithoutResultCmd_Execute, closeWithoutResultCmd_CanExecute);
        }

        /// <summary>
        /// Closes without touching DlgResult, so ShowDialog returns whatever value DlgResult
        /// already held.
        /// </summary>
        void closeWithoutResultCmd_Execute()
        {
            closeHostWindow();
        }

        bool closeWithoutResultCmd_CanExecute()
        {
            return true;
        }

        void closeCmd_Execute()
        {
            DlgResult = false;
            closeHostWindow();
        }

        bool closeCmd_CanExecute()
        {
            return true;
        }

        void okCmd_Execute()
        {
            DlgResult = true;


            closeHostWindow();
        }

        bool okCmd_CanExecute()
        {
            return true;
        }

        void closeHostWindow()
        {
            hostWindow.Close();
        }
        #endregion
        #region functionalities
        
        /// <summary>
        /// Returns 40 percent of the Revit main window's width, truncated; a window spanning 0 to
        /// 1920 gives 768.
        /// </summary>
        int getAutoDialogWidth()
        {
            UIApplication revitApp = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider.RvtUIApp;
            Autodesk.Revit.DB.Rectangle mainScreen = revitApp.MainWindowExtents;
            int width = (int)((mainScreen.Right - mainScreen.Left) * 0.4);
            return width;
        }

        /// <summary>
        /// Works like the width, using the top and bottom extents; a window 1080 pixels tall gives
        /// 432.
        /// </summary>
        int getAutoDialogHeight()
        {
            UIApplication revitApp = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider.RvtUIApp;
            Autodesk.Revit.DB.Rectangle mainScreen = revitApp.MainWindowExtents;
            int width = (int)((mainScreen.Bottom - mainScreen.Top) * 0.4);
            return width;
        }
        #endregion
        #region public method
        public bool ShowDialog(BaseDialogView view, string title, int width = 700, int height = 450, bool isAutoSize = true, int minWidth = 700, int minHeight = 450, bool resizable = true)
        {
            hostWindow = new HostDialogForm();
            hostWindow.Text = title;

            if(isAutoSize)
            {
                hostWindow.Height = getAutoDialogHeight();
                hostWindow.Width = getAutoDialogWidth();
            }
            else
            {
                hostWindow.Height = height;
                hostWindow.Width = width;
            }

            // The minimum drops to the requested height or width when that is smaller, so width
            // 500 with the default minWidth 700 gives a minimum width of 500. These checks read
            // the width and height arguments even when auto size has set the form's size.
            if (height < minHeight)
            {
                minHeight = height;
            }
            if (width < minWidth)
            {
                minWidth = width;
            }

            hostWindow.MinimumSize = new System.Drawing.Size(minWidth, minHeight);
            // A fixed dialog pins both its minimum and maximum size to the width and height
            // arguments.
            if (!resizable)
            {
                hostWindow.MinimumSize = new System.Drawing.Size(width, height);
                hostWindow.MaximumSize = new System.Drawing.Size(width, height);
            }

            hostWindow.eHost.Child = view;


            var windowsFormsHost = (System.Windows.Controls.UserControl)hostWindow.eHost.Child;
            // Binding the view to this instance lets its buttons reach the commands above.
            view.DataContext = this;
            // Blocks until the form closes, with the Revit main window as owner; the value
            // returned comes from DlgResult, not from the form's own dialog result.
            WinForms.DialogResult result = hostWindow.ShowDialog(HostApp.RvtNativeWindow);
            return DlgResult;
        }
        #endregion
    }
}
