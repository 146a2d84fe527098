/*
 * Code-behind whose Loaded handler runs the view model's catalog-browser command, so the catalog
 * browser opens as soon as the view loads.
 */
using System.Windows;
using System.Windows.Controls;

using RENTERIX.PL.ViewModels;

namespace RENTERIX.PL.Views
{
    /// <summary> Логика взаимодействия для MainView.xaml </summary>
    public partial class MainView : BaseView
    {
        #region Constructors

        public MainView()
        {
            InitializeComponent();
        }

        #endregion
        #region Events Handlers

        private void BaseView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // DataContext must already be a MainVM when the view loads; otherwise mainVm is null
            // and the next line throws.
            MainVM mainVm = DataContext as MainVM;
            
            mainVm.ShowCatBrowserCmd.Execute(null);
        }
        #endregion

    }
}
