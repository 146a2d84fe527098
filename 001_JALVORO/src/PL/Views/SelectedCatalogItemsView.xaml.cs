/*
 * WPF code-behind for a BaseView-derived view of selected catalog items; construction only builds
 * the XAML-declared element tree.
 */
using System.Windows;
using RENTERIX.PL.ViewModels;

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
