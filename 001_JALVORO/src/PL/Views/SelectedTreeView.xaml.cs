/*
 * Handles events for a dialog that lists the catalog entries of a selected tree item. Selecting a
 * catalog row looks up its record in the active catalog and shows its fields in a message box,
 * except when the main view model's IsDebug is set. A row's delete button removes the entry from
 * ForShow's CatalogIds and from the list view. It then queues the RvtObjId and Value pair in
 * ListElementsForDelete and runs ShowCatBrowserCmd.
 */
using System.Windows;
using System.Windows.Controls;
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
            if (vm.IsDebug) return;
            if (e.AddedItems.Count > 0)
            {
                // Only the first newly selected row is read.
                var item = (ListViewCatItem)e.AddedItems[0];
                // Rows that are not catalog objects show nothing.
                if (!item.IsCatalogObj) return;
                // The lookup key is the active catalog's Uid together with the row's Value.
                var catalog_item = HostApp.IHstApp.GetService<ICatalogSrv>().GetCatalogItemById(vm.ActiveCatalogInfo.Uid, item.Value);
                var msg = $"Id: {catalog_item.ItemId}\n" +
                          $"Description: {catalog_item.Description}\n" +
                          $"Price: {catalog_item.Price}\n" +
                          $"CatUnitId: {catalog_item.CatUnitId}\n" +
                          $"UnitsCatalogM.id: {catalog_item.UnitsCatalogM.id}\n" +
                          $"UnitsCatalogM.UnitValue: {catalog_item.UnitsCatalogM.UnitValue}\n" +
                          $"UnitsCatalogM.UnitsRvt.Type: {catalog_item.UnitsCatalogM.UnitsRvt.Type}\n" +
                          $"UnitsCatalogM.CalculationUnit.Name: {catalog_item.UnitsCatalogM.CalculationUnit.Name}\n" +
                          $"UnitsCatalogM.CalculationUnit.Rvt_mapping_per_version: " +
                          $"{catalog_item.UnitsCatalogM.CalculationUnit.Rvt_mapping_per_version}";
                System.Windows.Forms.MessageBox.Show(msg, "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
        }

        private void Delete_ElementOfSelection(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the row it sits in.
            var data_ctx = (ListViewCatItem)((FrameworkElement)(sender as Button)).DataContext;
            var sl_vm = (SelectedTreeViewVM)DataContext;
            var for_show = sl_vm.ForShow as SelectedTreeViewItemM;
            // Only the first entry whose Id equals the row's Value is removed. The break after
            // Remove ends the loop, because continuing a foreach over a changed collection throws.
            foreach (var item in for_show.CatalogIds)
            {
                if (item.Id.Equals(data_ctx.Value))
                {
                    for_show.CatalogIds.Remove(item);
                    break;
                }
            }
            // Each queued entry is an object array of RvtObjId then Value.
            sl_vm.ListElementsForDelete.Add(new object[] { data_ctx.RvtObjId, data_ctx.Value });
            var vm = HostApp.IHstApp.GetService<MainVM>();
            var lv = (ListView)FindName("lvSelectedTreeItemDetails");
            lv.Items.Remove(data_ctx);
            // Layout is forced before the catalog browser command runs.
            lv.UpdateLayout();
            vm.ShowCatBrowserCmd.Execute(null);
        }
    }
}
