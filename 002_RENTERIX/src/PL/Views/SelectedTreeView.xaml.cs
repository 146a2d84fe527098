/*
 * Code-behind for a dialog that lists the catalog items attached to a tree item. Outside debug
 * mode, selecting a catalog entry shows its database record in a message box. Each row's button
 * detaches that catalog from the view model's ForShow item and queues the Revit object and catalog
 * pair for deletion. It then removes the row and runs MainVM's ShowCatBrowserCmd.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using RENTERIX.PL.Controls;
using RENTERIX.PL.Models;
using RENTERIX.PL.ViewModels;
using RENTERIX.SL;

namespace RENTERIX.PL.Views
{
    /// <summary>
    /// Interaction logic for SelectedTreeView.xaml
    /// </summary>
    public partial class SelectedTreeView : BaseDialogView
    {
        public SelectedTreeView()
        {
            InitializeComponent();
        }

        private void ListProps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = HostApp.IHstApp.GetService<MainVM>();
            // In debug mode no details are shown. Otherwise only the first newly selected item is
            // used, and non-catalog entries are ignored.
            if (vm.IsDebug) return;
            if (e.AddedItems.Count > 0)
            {
                var item = (ListViewCatItem)e.AddedItems[0];
                if (!item.IsCatalogObj)
                {
                    return;

                }

                var cIS = HostApp.IHstApp.GetService<ICatalogSrv>();
                // The record is looked up in the MainVM's active catalog by the item's Value.
                var fromDb = cIS.GetCatalogItemById(vm.ActiveCatalogInfo.Uid, item.Value);
                var str = @$"num_cat: {fromDb.ItemId}
Description: {fromDb.Description}
Price: {fromDb.Price}
CatUnitId: {fromDb.CatUnitId} - UnitsCatalogM.id: {fromDb.UnitsCatalogM.id}
numeric value: {fromDb.UnitsCatalogM.UnitValue}
calc type: {fromDb.UnitsCatalogM.UnitsRvt.Type}
calc unit name: {fromDb.UnitsCatalogM.CalculationUnit.Name}
calc unit rvt_mapping_per_version: {fromDb.UnitsCatalogM.CalculationUnit.Rvt_mapping_per_version}";
                System.Windows.Forms.MessageBox.Show(str, "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Groups the list's default view by the Value property; each call adds another grouping
        /// level.
        /// </summary>
        public void GroupList()
        {
            CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(ListProps.ItemsSource);
            PropertyGroupDescription groupDescription = new PropertyGroupDescription("Value");
            view.GroupDescriptions.Add(groupDescription);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {            

            var vm = HostApp.IHstApp.GetService<MainVM>();
            var button = sender as Button;
            var dataItem = (ListViewCatItem)button.DataContext;

            var selectedTreeViewVM = (SelectedTreeViewVM)this.DataContext;
            var treeItem = selectedTreeViewVM.ForShow;
            // Only the first entry whose Id equals the row's Value is removed. The loop stops
            // right after, so enumeration does not continue over the changed collection.
            foreach (var cat in treeItem.CatalogIds)
            {
                if (cat.Id.Equals(dataItem.Value))
                {
                    treeItem.CatalogIds.Remove(cat);
                    break;
                }
            }

            // Each entry is an object pair of the row's Revit object id and catalog value.
            selectedTreeViewVM.ListElementsForDelete.Add(new object[] { dataItem.RvtObjId, dataItem.Value });
            var listView = (ListView)this.FindName("ListProps");
            // Without an ItemsSource, the row is removed from Items. With a resizable bound list,
            // it is removed from that list and the view is refreshed. A fixed-size source is left
            // unchanged.
            if (listView.ItemsSource == null)
            {
                listView.Items.Remove(dataItem);
            }
            else if (listView.ItemsSource is System.Collections.IList sourceList && !sourceList.IsFixedSize)
            {
                sourceList.Remove(dataItem);
                CollectionViewSource.GetDefaultView(listView.ItemsSource)?.Refresh();
            }
            listView.UpdateLayout();
            vm.ShowCatBrowserCmd.Execute(null);
        }
    }
}
