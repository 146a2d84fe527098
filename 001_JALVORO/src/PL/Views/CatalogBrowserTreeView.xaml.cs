/*
 * WPF code-behind for a BaseView-derived view; constructing it only builds the element tree
 * declared in its XAML markup.
 */
using System.Windows;
using RENTERIX.PL.ViewModels;

namespace RENTERIX.PL.Views
{
    /// <summary>
    /// Логика взаимодействия для CatalogBrowserTreeView.xaml
    /// </summary>
    public partial class CatalogBrowserTreeView : BaseView
    {
        public CatalogBrowserTreeView()
        {
            InitializeComponent();
        }
    }
}
