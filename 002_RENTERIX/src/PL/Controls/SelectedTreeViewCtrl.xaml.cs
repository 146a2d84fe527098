/*
 * Handles the selection tree that lists picked model objects and fills a details list in the
 * hosting SelectedTreeView window. When the tree selection changes, the handler publishes the item
 * to the window's view model as ForShow and looks up each of its catalog ids in the active
 * catalog. It then adds one ListViewCatItem row per catalog element to the window's
 * lvSelectedTreeItemDetails list. Focus changes on the tree turn the window's delete button on and
 * off. Every handler reaches the window through ParentObj, so that property must be set before any
 * of these events fire.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;
using RENTERIX.PL.ViewModels;
using RENTERIX.PL.Models;
using RENTERIX.PL.Views;
using RENTERIX.SL;
using TCADCATCOM.Utils;

namespace RENTERIX.PL.Controls
{
    /// <summary>
    /// Interaction logic for SelectedTreeViewCtrl.xaml
    /// </summary>
    public partial class SelectedTreeViewCtrl : UserControl
    {
        /// <summary>
        /// The tree's items collection, registered under the name SelectedTreeViewStrColl, which
        /// XAML bindings and GetValue use rather than the wrapper's name below.
        /// </summary>
        public static readonly DependencyProperty SelectedTreeViewProperty = DependencyProperty.Register(
            "SelectedTreeViewStrColl",
            typeof(ObservableCollection<SelectedTreeViewItemM>), typeof(SelectedTreeViewCtrl),
            new PropertyMetadata(new ObservableCollection<SelectedTreeViewItemM>()));

        public ObservableCollection<SelectedTreeViewItemM> SelectedTreeViewItemMs
        {
            get { return (ObservableCollection<SelectedTreeViewItemM>)GetValue(SelectedTreeViewProperty); }
            set { SetValue(SelectedTreeViewProperty, value); }
        }

        public static readonly DependencyProperty SearchCriteriaProperty = DependencyProperty.Register(
            "SearchCriteriaSelected",
            typeof(string), typeof(SelectedTreeViewCtrl),
            new PropertyMetadata(string.Empty));

        public string SearchCriteriaSelected
        {
            get { return (string)GetValue(SearchCriteriaProperty); }
            set { SetValue(SearchCriteriaProperty, value); }
        }

        /// <summary>
        /// Holds the hosting window, and every handler casts it to SelectedTreeView. Any other type
        /// throws InvalidCastException, and null fails as soon as the window is used.
        /// </summary>
        public static readonly DependencyProperty ParentProps = DependencyProperty.Register(
            "ParentObj", typeof(object), typeof(SelectedTreeViewCtrl),
            new PropertyMetadata(null));

        public object ParentObj
        {
            get { return GetValue(ParentProps); }
            set { SetValue(ParentProps, value); }
        }

        public SelectedTreeViewCtrl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs on each tree selection change, including a change to no selection. ForShow is
        /// assigned before any checks, so the view model sees null too. The details list is then
        /// cleared in both branches and filled only for model objects.
        /// </summary>
        private void SelectedTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SelectedTreeViewItemM new_item = (SelectedTreeViewItemM)e.NewValue;
            ICatalogSrv catalogSrv = HostApp.IHstApp.GetService<ICatalogSrv>();
            var activeCtlgInfo = HostApp.IHstApp.GetService<MainVM>().ActiveCatalogInfo.Uid;
            SelectedTreeView stvWnd = (SelectedTreeView)this.ParentObj;
            SelectedTreeViewVM stvwMdl = (SelectedTreeViewVM)(stvWnd.DataContext);
            stvwMdl.ForShow = new_item;

            ListView lvSelectedTreeItemDetails = (ListView)stvWnd.FindName("lvSelectedTreeItemDetails");
            // Items that are not model objects, or a cleared selection, just leave the details
            // list empty.
            if (new_item != null && new_item.IsRvtObj)
            {
                lvSelectedTreeItemDetails.Items.Clear();
                // The command type is worked out once per selection and shared by every row added
                // in the loop.
                RvtCmdType rvtCmdType = ToRvtCmdType(new_item);
                List<ListViewCatItem> listViewCatItems = new List<ListViewCatItem>();
                foreach (CatalogIdM catId in new_item.CatalogIds)
                {
                    // Each id is looked up in the catalog that is currently active. The same id
                    // can therefore give different rows after the active catalog changes.
                    TreeItemM catItm = catalogSrv.GetCatalogItemById(activeCtlgInfo, catId.Id);
                    // Ids that resolve to non-element catalog entries are skipped, so an item with
                    // three ids, one of them a non-element, yields two rows.
                    if (!catItm.IsCatalogElement)
                        continue;

                    // Each row uses the literal "catalogId" as its ID and the catalog id as its
                    // Value. It copies the Type/Inst naming fields from the tree item and takes
                    // description, unit and price from the catalog entry.
                    lvSelectedTreeItemDetails.Items.Add(
                        new ListViewCatItem("catalogId", catId.Id, new_item.RvtObjId, rvtCmdType, isCatalogObj: true)
                        {
                            Type_Uid = new_item.Type_Uid,
                            Inst_UId = new_item.Inst_UId,
                            Inst_Category_Name = new_item.Inst_Category_Name,
                            Type_FamilyName = new_item.Type_FamilyName,
                            Type_Name = new_item.Type_Name,
                            CatObjDescription = catItm.Description,
                            CalcUnitName = catItm.UnitsCatalogM.UnitValue,
                            CalcType = catItm.UnitsCatalogM.UnitsRvt.Type,
                            CatObjPrice = catItm.Price
                        });
                }
            }
            else
            {
                lvSelectedTreeItemDetails.Items.Clear();
            }
        }

        /// <summary>
        /// Instance is tested before Type, so an item flagged as both maps to Instance. An item
        /// with neither flag falls through to RvtFamily.
        /// </summary>
        private RvtCmdType ToRvtCmdType(SelectedTreeViewItemM treeViewItemM)
        {
            if (treeViewItemM.IsInstance)
            {
                return RvtCmdType.Instance;
            }
            else if (treeViewItemM.IsType)
            {
                return RvtCmdType.Type;
            }
            else return RvtCmdType.RvtFamily;
        }

        /// <summary>
        /// Enables the window's delete button at full opacity while the tree has focus.
        /// </summary>
        private void Selected_treeViewCtrl_GotFocus(object sender, RoutedEventArgs e)
        {
            SelectedTreeView stvWnd = (SelectedTreeView)this.ParentObj;
            Button btnDelSelTreeVw = (Button)stvWnd.FindName("btnDelSelectedTreeView");
            btnDelSelTreeVw.IsEnabled = true;
            btnDelSelTreeVw.Opacity = 1.0;
        }

        /// <summary>
        /// Disables the delete button and dims it to 0.2 opacity when focus leaves the tree.
        /// </summary>
        private void Selected_treeViewCtrl_LostFocus(object sender, RoutedEventArgs e)
        {
            SelectedTreeView stvWnd = (SelectedTreeView)this.ParentObj;
            Button btnDelSelTreeVw = (Button)stvWnd.FindName("btnDelSelectedTreeView");
            btnDelSelTreeVw.IsEnabled = false;
            btnDelSelTreeVw.Opacity = 0.2;
        }
    }

    /// <summary>
    /// One row of the details list, pairing a catalog entry with the model object it was selected
    /// from.
    /// </summary>
    public class ListViewCatItem
    {
        public bool IsCatalogObj { get; set; }
        public string ID { get; set; }
        public string Value { get; set; }
        public long RvtObjId { get; set; }
        public RvtCmdType RvtCmdType { get; set; }
        public string CatObjDescription { get; set; } = string.Empty;
        public string CalcUnitName { get; set; } = string.Empty;
        public double CatObjPrice { get; set; }
        public string CalcType { get; set; } = string.Empty;
        public string Type_Uid { get; set; } = string.Empty;
        public string Inst_UId { get; set; } = string.Empty;
        public string Inst_Category_Name { get; set; } = string.Empty;
        public string Type_FamilyName { get; set; } = string.Empty;
        public string Type_Name { get; set; } = string.Empty;
        /// <summary>
        /// Neither the constructor nor the selection handler sets this, so rows built there stay in
        /// the "Common" group.
        /// </summary>
        public string Group_Item { get; set; } = "Common";

        /// <summary>
        /// Packs the five Type/Inst naming fields into an ExpandoObject and returns it as the only
        /// element of a new list.
        /// </summary>
        public List<object> ToRvtElmntColl()
        {
            List<object> ColectObjs = new List<object>();
            dynamic parentObj = new System.Dynamic.ExpandoObject();

            parentObj.Type_Uid = this.Type_Uid;
            parentObj.Inst_UId = this.Inst_UId;
            parentObj.Inst_Category_Name = this.Inst_Category_Name;
            parentObj.Type_FamilyName = this.Type_FamilyName;
            parentObj.Type_Name = this.Type_Name;

            ColectObjs.Add((object)parentObj);
            return ColectObjs;
        }

        /// <summary>
        /// Sets only the identity fields. Descriptive fields keep their empty-string defaults
        /// unless an object initializer sets them, as the selection handler does.
        /// </summary>
        public ListViewCatItem(string iD, string value, long rvtObjId, RvtCmdType rvtCmdType, bool isCatalogObj = false)
        {
            ID = iD;
            Value = value;
            RvtObjId = rvtObjId;
            IsCatalogObj = isCatalogObj;
            RvtCmdType = rvtCmdType;
        }
    }
}
