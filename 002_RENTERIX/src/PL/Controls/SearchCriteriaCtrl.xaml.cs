/*
 * A WPF user control that carries a bindable SearchCriteria string and turns key presses into
 * commands on the CatalogBrowserTreeVM set as its DataContext. Enter runs the search command,
 * while Backspace and Delete run the clear command.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using RENTERIX.PL.ViewModels;
using RENTERIX.DL;

namespace RENTERIX.PL.Controls
{
    public partial class SearchCriteriaCtrl : UserControl
    {

        public string SearchCriteria
        {
            get { return (string)GetValue(SearchCriteriaProperty); }
            set { SetValue(SearchCriteriaProperty, value); }
        }

        /// <summary>
        /// The default is string.Empty, so the property reads as empty rather than null until a
        /// value is bound or set.
        /// </summary>
        public static readonly DependencyProperty SearchCriteriaProperty =
            DependencyProperty.Register("SearchCriteria", typeof(string), typeof(SearchCriteriaCtrl), new PropertyMetadata(string.Empty));

        public SearchCriteriaCtrl()
        {
            InitializeComponent();
        }




        private bool IsNullObj(object v)
        {
            if (v == null)
                return true;

            return false;
        }

        private void SearchItemsByCriteria(object sender, KeyEventArgs e)
        {

            // The provider is resolved from the host's services on every key press, before the key
            // is checked.
            IDataProvider provider = HostApp.IHstApp.GetService<IDataProvider>();



            if (e.Key == Key.Enter)
            {
                // This is a direct cast, so a sender that is not a TextBox throws instead of
                // reaching the null check.
                var currentCriteriaCtrl = (TextBox)sender;
                if (IsNullObj(currentCriteriaCtrl))
                    return;

                // A DataContext of another type throws here, and a missing DataContext leaves the
                // handler without running any command.
                var mvLibraryPluginVM =
                    (CatalogBrowserTreeVM)DataContext;
                if (IsNullObj(mvLibraryPluginVM))
                    return;

                mvLibraryPluginVM.SearchCatalogCmd.Execute(null);
                return;
            }

            //backspace or delete
            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                var mvLibraryPluginVM =
                    (CatalogBrowserTreeVM)DataContext;
                if (IsNullObj(mvLibraryPluginVM))
                    return;

                mvLibraryPluginVM.ClearBtnCmd.Execute(null);
                return;
            }
        }

    }
}
