/*
 * Code-behind for the selected catalog items view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace RENTERIX.PL.Views
{
    /// <summary>
    /// Логика взаимодействия для SelectedCatalogItemsView.xaml
    /// </summary>
    public partial class SelectedCatalogItemsView : BaseView
    {
        public SelectedCatalogItemsView()
        {
            InitializeComponent();
        }
    }
}
