/*
 * Catalog leaf node for the tree view, whose two commands gather what the parameter-mapping step
 * needs for one Revit element. AddCatalogData resolves the main view model, the data provider and
 * the catalog service from the host container. It looks the catalog item up by the active
 * catalog's uid and this node's ItemId, then reads the element's possible parameters and any entry
 * already stored for the item. It passes them all as one object array to
 * MainVM.RvtParameterMapingCmd. Clone gives a shallow copy of the node.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using TCADCATCOM.PL.Models;
using TCADCATCOM.Utils;
using RENTERIX.DL;
using RENTERIX.PL.Controls;
using RENTERIX.PL.ViewModels;
using RENTERIX.SL;

namespace RENTERIX.PL.Models
{
    /// <summary>
    /// Catalog item (leaf) node in the catalog tree. Its two commands open the parameter mapping
    /// of this item for the Revit element of a ListViewCatItem, on the instance or on its type.
    /// </summary>
    public class FileM : BaseM, IDataItemM, ICloneable
    {
        private string mItemId = string.Empty;
        public string ItemId { get => mItemId; set { base.SetProperty(ref mItemId, value); OnPropertyChanged(nameof(ItemId)); } }

        private string mDescription = string.Empty;
        public string Description { get => mDescription; set { base.SetProperty(ref mDescription, value); OnPropertyChanged(nameof(Description)); } }

        private AppIcon mIconClosed = null;
        public AppIcon IconClosed { get => mIconClosed; set { base.SetProperty(ref mIconClosed, value); OnPropertyChanged(nameof(IconClosed)); } }

        private AppIcon mIconOpened = null;
        public AppIcon IconOpened { get => mIconOpened; set { base.SetProperty(ref mIconOpened, value); OnPropertyChanged(nameof(IconOpened)); } }

        private string mSubIconKind = string.Empty;
        public string SubIconKind { get => mSubIconKind; set { base.SetProperty(ref mSubIconKind, value); OnPropertyChanged(nameof(SubIconKind)); } }

        private bool mIsSubIconVisible = false;
        public bool IsSubIconVisible { get => mIsSubIconVisible; set { base.SetProperty(ref mIsSubIconVisible, value); OnPropertyChanged(nameof(IsSubIconVisible)); } }

        /// <summary>
        /// Has no setter, so callers fill or clear this one collection; a clone made by Clone
        /// shares it.
        /// </summary>
        private ObservableCollection<MenuItemM> mContextMenuItems = new ObservableCollection<MenuItemM>();
        public ObservableCollection<MenuItemM> ContextMenuItems { get { return mContextMenuItems; } }

        private bool mIsNote = false;
        public bool IsNote { get => mIsNote; set { base.SetProperty(ref mIsNote, value); OnPropertyChanged(nameof(IsNote)); } }

        public RelayCommand<object> AddCatalogInstanceDataCmd { get; }
        public RelayCommand<object> AddCatalogTypeDataCmd { get; }

        public FileM()
        {
            // Both commands run AddCatalogData and differ only in whether the mapping targets the
            // instance or its type; the lambdas capture this node, so ItemId is read when the
            // command runs, not when it is built.
            AddCatalogInstanceDataCmd = new RelayCommand<object>(a => AddCatalogData(a, RvtCmdType.Instance));
            AddCatalogTypeDataCmd = new RelayCommand<object>(a => AddCatalogData(a, RvtCmdType.Type));
        }

        /// <summary>
        /// Hands MainVM.RvtParameterMapingCmd the element's possible parameters, this catalog
        /// item, the element and the rule already stored on it for this item (if any).
        /// </summary>
        private void AddCatalogData(object a, RvtCmdType rvtCmdType)
        {
            // The command parameter must be a ListViewCatItem; any other object throws
            // InvalidCastException here.
            var c = (ListViewCatItem)a;
            var mainVM = HostApp.IHstApp.GetService<MainVM>();
            var dataProvider = HostApp.IHstApp.GetService<IDataProvider>();
            // The item is found by ItemId inside the catalog that is active when the command runs;
            // its UnitsCatalogM is used below to read the element's possible parameters.
            TreeItemM catItem = HostApp.IHstApp.GetService<ICatalogSrv>().GetCatalogItemById(mainVM.ActiveCatalogInfo.Uid, ItemId);
            // Only the first element of the list item is mapped; the command type is set on the
            // result so the mapping step knows whether it edits the instance or the type.
            RvtSelectedElmntM rvtSelectedElmnt = Mapper.MapToRvtSelectedElement(c.ToRvtElmntColl()[0]);
            rvtSelectedElmnt.RvtCmdType = rvtCmdType;
            var parameters = dataProvider.GetPossibleParams(c.Inst_UId, c.Type_Uid, catItem.UnitsCatalogM);
            // Reads the entry already stored for this item on the instance or type; with none, the
            // rule list starts empty rather than null.
            var catElmnt = dataProvider.GetCatElmntFromRvtElmnt(rvtCmdType, c.Inst_UId, ItemId);
            var rules = catElmnt == null
                ? new List<RuleCalcListItem>()
                : TCADCATCOM.PL.Models.Mapper.MapToRuleCalcItems(catElmnt.GetCalculationElementColl(), parameters, false);
            // The array order (parameters, item, element, rules) is the order
            // RvtParameterMapingCmd receives, and the rules are wrapped in a new
            // ObservableCollection.
            mainVM.RvtParameterMapingCmd.Execute(new object[] { parameters, catItem, rvtSelectedElmnt, new ObservableCollection<RuleCalcListItem>(rules) });
        }

        public object Clone()
        {
            // MemberwiseClone copies field references, so the clone shares ContextMenuItems, both
            // icons and both commands, and those commands still call AddCatalogData on the
            // original node.
            return this.MemberwiseClone();
        }
    }
}
