using System.Windows.Controls;

using RENTERIX.PL.ViewModels;

namespace RENTERIX.PL.Views
{
    /// <summary> Логика взаимодействия для CatalogBrowserTreeView.xaml </summary>
    public partial class CatalogBrowserTreeView : BaseView
    {
        #region Constructors

        /// <summary> Конструктор обозревателя каталогов </summary>
        public CatalogBrowserTreeView()
        {
            // Builds the catalog browser from its XAML.
            InitializeComponent();
            
        }

        #endregion

        #region Events Handlers

        /// <summary> Действие после выбора элемента дерева в обозревателе каталогов </summary>
        /// <param name="sender"> Кто вызвал событие </param>
        /// <param name="e"> Параметры события </param>
        private void TreeView_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
        }
        #endregion
    }
}
