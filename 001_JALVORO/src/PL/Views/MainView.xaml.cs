/*
 * WPF code-behind for the main view; when the view finishes loading, it runs a command on its
 * MainVM view model.
 */
using System.Windows;
using Autodesk.Revit.DB;
using RENTERIX.PL.ViewModels;
using RENTERIX.PL.ViewModels.Base;

namespace RENTERIX.PL.Views
{
    /// <summary>
    /// Логика взаимодействия для MainView.xaml
    /// </summary>
    public partial class MainView : BaseView
    {
        public MainView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Requires DataContext to already be a MainVM; the command gets a null parameter.
        /// </summary>
        private void BaseView_Loaded(object sender, RoutedEventArgs e) {
            (this.DataContext as MainVM).ShowCatBrowserCmd.Execute (null);
        }
    }
}
