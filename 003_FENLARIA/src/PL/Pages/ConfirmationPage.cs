using System;
using System.Windows;
using System.Windows.Controls;
using FENLARIA.PL.DocPaneViewModels;

namespace FENLARIA.PL.Pages
{
    /// <summary>
    /// The user's choice on a confirmation page: true for Confirm, false for Cancel; set only in
    /// the constructor.
    /// </summary>
    public class ConfirmationArgs : EventArgs
    {
        private readonly bool _isConfirm;

        public bool IsConfirm
        {
            get => _isConfirm;
        }

        public ConfirmationArgs(bool isConfirm)
        {
            _isConfirm = isConfirm;
        }
    }

    public partial class ConfirmationPage : BasePageView
    {
        private string _message;

        /// <summary>
        /// Set Message Text
        /// </summary>
        /// <code>
        /// ConfirmationPage = Container.Resolve(typeof(ConfirmationPage)) as ConfirmationPage;
        /// ConfirmationPage.Message = "Message Text";
        /// </code>
        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                // Relies on the XAML x:Name mesageText and on InitializeComponent having run in
                // the constructor.
                mesageText.Text = _message;
            }
        }
        /// <summary>
        /// Must add OnConfirmSubscriber
        /// OnConfirmSubscriber will raise when user do confirm action
        /// </summary>
        /// <code>
        /// ConfirmationPage = Container.Resolve(typeof(ConfirmationPage)) as ConfirmationPage;
        /// if (ConfirmationPage != null)
        /// {
        ///    ConfirmationPage.OnConfirmSubscriber += OnSuccessCodeSubscriber;
        ///      if (dlg.ShowDialog().GetValueOrDefault())
        ///      {
        ///     }
        ///  }
        /// </code>
        public event EventHandler OnConfirmSubscriber;

        public ConfirmationPage()
        {
            InitializeComponent();
            DataContext = new NotificationPageViewModel();
        }
        /// <summary>
        /// Hanlde confirm button action click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons raise this one event, which is typed EventHandler, so subscribers cast
            // e to ConfirmationArgs to read IsConfirm.
            OnConfirmSubscriber?.Invoke(this, new ConfirmationArgs(isConfirm: true));
        }
        /// <summary>
        /// Hanlde cancel button action click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel also notifies, with IsConfirm false; with no subscriber the click has no
            // effect.
            OnConfirmSubscriber?.Invoke(this, new ConfirmationArgs(isConfirm: false));
        }
    }
}
