/*
 * A tree control that reacts to a change of selection by handing the new node to the parent view's
 * view model and refilling a list in that view with one entry for each catalog id of the node that
 * resolves to a catalog element in the active catalog. The parent view comes from ParentObj, which
 * must hold a SelectedTreeView whose DataContext is a SelectedTreeViewVM. The list and a button
 * are looked up by name inside that view. Focus entering or leaving the tree enables or dims the
 * button.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using RENTERIX.PL.Models;
using RENTERIX.PL.ViewModels;
using RENTERIX.PL.Views;
using RENTERIX.SL;
using TCADCATCOM.Utils;

namespace RENTERIX.PL.Controls;

public partial class SelectedTreeViewCtrl
{
    public static readonly DependencyProperty SelectedTreeViewProperty = DependencyProperty.Register(StringTable.Get(15096), typeof(ObservableCollection<SelectedTreeViewItemM>), typeof(SelectedTreeViewCtrl), new PropertyMetadata(new ObservableCollection<SelectedTreeViewItemM>()));
    public static readonly DependencyProperty SearchCriteriaProperty = DependencyProperty.Register(StringTable.Get(15234), typeof(string), typeof(SelectedTreeViewCtrl), new PropertyMetadata(string.Empty));
    /// <summary>
    /// ParentObj is stored as object, but both handlers below cast it to SelectedTreeView, so it
    /// has to be set before the tree gets a selection or focus.
    /// </summary>
    public static readonly DependencyProperty ParentProps = DependencyProperty.Register(StringTable.Get(19856), typeof(object), typeof(SelectedTreeViewCtrl), new PropertyMetadata(null));
    public ObservableCollection<SelectedTreeViewItemM> SelectedTreeViewItemMs
    {
        get => (ObservableCollection<SelectedTreeViewItemM>)GetValue(SelectedTreeViewProperty);
        set => SetValue(SelectedTreeViewProperty, value);
    }

    public string SearchCriteriaSelected
    {
        get => (string)GetValue(SearchCriteriaProperty);
        set => SetValue(SearchCriteriaProperty, value);
    }

    public object ParentObj
    {
        get => GetValue(ParentProps);
        set => SetValue(ParentProps, value);
    }
    public SelectedTreeViewCtrl() => InitializeComponent();

    private void SelectedTreeView_SelectedItemChanged(object c,RoutedPropertyChangedEventArgs<object> e)
    {
        // When the selection is cleared, NewValue is null, and the cast then gives null, which the
        // else branch handles.
        var selected = (SelectedTreeViewItemM)e.NewValue;
        var catalogSrv = HostApp.IHstApp.GetService<ICatalogSrv>();
        string catalogUid = HostApp.IHstApp.GetService<MainVM>().ActiveCatalogInfo.Uid;
        #pragma warning disable CS8600
        // ForShow is updated on every change, including to null, before the list is rebuilt.
        var parentView = (FrameworkElement)(SelectedTreeView)ParentObj;
        #pragma warning restore CS8600
        ((SelectedTreeViewVM)parentView.DataContext).ForShow=selected;
        var listView = (ListView)parentView.FindName(StringTable.Get(10826));

        // Only nodes with IsRvtObj set produce entries; any other node just empties the list.
        if (selected != null && selected.IsRvtObj)
        {
            // Clearing first keeps entries from the previous selection from staying behind.
            listView.Items.Clear();
            // The command type is worked out once per selection and shared by every entry added
            // below.
            RvtCmdType cmdType = GetRvtCmdType(selected);
            foreach (CatalogIdM catalogId in selected.CatalogIds)
            {
                TreeItemM? catalogItem = catalogSrv.GetCatalogItemById(catalogUid, catalogId.Id);
                // Catalog ids whose item is not a catalog element are skipped, so the list can
                // hold fewer entries than CatalogIds. Each entry takes the node's ids and names
                // plus the item's description, unit and price.
                if (catalogItem.IsCatalogElement)
                {
                    listView.Items.Add(new ListViewCatItem(StringTable.Get(19642), catalogId.Id, selected.RvtObjId, cmdType, true){
                            Type_Uid = selected.Type_Uid, 
                            Inst_UId = selected.Inst_UId, 
                            Inst_Category_Name = selected.Inst_Category_Name,
                            Type_FamilyName = selected.Type_FamilyName,
                            Type_Name = selected.Type_Name, 
                            CatObjDescription = catalogItem.Description,
                            CalcUnitName = catalogItem.UnitsCatalogM.UnitValue,
                            CalcType = catalogItem.UnitsCatalogM.UnitsRvt.Type,
                            CatObjPrice = catalogItem.Price});
                }
            }
        }else{
            listView.Items.Clear();
        }
    }

    /// <summary>
    /// IsInstance is checked first, so a node with both flags gets Instance; a node with neither
    /// gets Category.
    /// </summary>
    private RvtCmdType GetRvtCmdType(SelectedTreeViewItemM c) => c.IsInstance ? RvtCmdType.Instance : (c.IsType? RvtCmdType.Type : RvtCmdType.Category);

    private void SelectedTreeView_GotFocus(object c,RoutedEventArgs e) => TglShowId(true);

    private void SelectedTreeView_LostFocus(object c,RoutedEventArgs e) => TglShowId(false);
    /// <summary>
    /// A true argument enables the button at full opacity; a false one disables it and dims it to
    /// 0.2.
    /// </summary>
    private void TglShowId(bool arg)
    {
        #pragma warning disable CS8600
        var button= (Button)((FrameworkElement)(SelectedTreeView)ParentObj).FindName(StringTable.Get(19666));
        #pragma warning restore CS8600
        button.IsEnabled=arg;
        button.Opacity=arg?1:.2;
    }
}
