/*
 * Provides the dialog plumbing shared by dialog view models: OK, Close and close-without-result
 * commands, plus a DlgResult flag that the caller reads back. ShowDialog builds a new host form,
 * sizes it, and places the view inside with this object as its DataContext. It then blocks until
 * the form closes. The commands close that form, so they work only after ShowDialog has created
 * it.
 */
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;
using RENTERIX.PL.Views;

namespace RENTERIX.PL.ViewModels
{
    public class BaseDialogVM : BaseVM
    {
        bool mDlgResult;

        public bool DlgResult
        {
            get => mDlgResult;
            set
            {
                SetProperty(ref mDlgResult, value);
                OnPropertyChanged(nameof(DlgResult));
            }
        }

        public BaseDialogVM()
        {
            RelayCommands();
        }

        //Command
        public RelayCommand OkCmd { get; private set; }
        public RelayCommand CloseCmd { get; private set; }
        public RelayCommand CloseWithoutResultCmd { get; private set; }

        void RelayCommands()
        {
            OkCmd = new RelayCommand(Ok, canOk);
            CloseCmd = new RelayCommand(Close, canClose);
            CloseWithoutResultCmd = new RelayCommand(CloseWithoutResult, canCloseWithoutResult);
        }

        /// <summary>
        /// DlgResult keeps whatever value it already had, which is false unless it was set earlier.
        /// </summary>
        void CloseWithoutResult()
        {
            CloseHostForm();
        }

        bool canCloseWithoutResult()
        {
            return true;
        }

        void Ok()
        {
            DlgResult = true;
            CloseHostForm();
        }

        bool canOk()
        {
            return true;
        }

        void Close()
        {
            DlgResult = false;
            CloseHostForm();
        }

        bool canClose()
        {
            return true;
        }


        void CloseHostForm()
        {
            HostDialogFrm.Close();
        }

        // Host form
        HostDialogForm HostDialogFrm;

        public bool ShowDialog(BaseDialogView view, string title, int width = 700, int height = 450,
            bool isAutoSize = true, int minWidth = 700, int minHeight = 450, bool resizable = true)
        {
            // A fresh form is made on each call, so the commands close the most recently shown
            // dialog.
            HostDialogFrm = new HostDialogForm();
            HostDialogFrm.Text = title;

            if (isAutoSize)
            {
                // Auto-size takes 40% of the host main window extents and ignores the width and
                // height arguments.
                HostDialogFrm.Height = UIheight();
                HostDialogFrm.Width = UIwidth();
            }
            else
            {
                HostDialogFrm.Height = height;
                HostDialogFrm.Width = width;
            }

            // The minimum is lowered to the requested size when that is smaller, so height 300
            // with minHeight 450 gives a minimum of 300. These checks use the arguments even when
            // auto-size chose the actual size.
            if (height < minHeight)
            {
                minHeight = height;
            }

            if (width < minWidth)
            {
                minWidth = width;
            }


            HostDialogFrm.MinimumSize = new System.Drawing.Size(minWidth, minHeight);

            // Setting minimum and maximum to the same size blocks resizing, and it uses the width
            // and height arguments.
            if (!resizable)
            {
                HostDialogFrm.MinimumSize = new System.Drawing.Size(width, height);
                HostDialogFrm.MaximumSize = new System.Drawing.Size(width, height);
            }

            HostDialogFrm.eHost.Child = view;
            view.DataContext = this;

            // Modal over the host window, returning once a command or the user closes the form.
            HostDialogFrm.ShowDialog(HostApp.RvtNativeWindow);

            return DlgResult;
        }

        private int UIwidth()
        {
            var bounds = HostApp.IHstApp.GetService<HostVM>()
                .RvtDataProvider.RvtUIApp.MainWindowExtents;
            // Takes the extent width times 0.40, truncated, so a window 1920 wide gives 768.
            return (int)((bounds.Right - bounds.Left) * 0.40);
        }

        private int UIheight()
        {
            var bounds = HostApp.IHstApp.GetService<HostVM>()
                .RvtDataProvider.RvtUIApp.MainWindowExtents;

            return (int)((bounds.Bottom - bounds.Top) * 0.40);
        }
    }
}
