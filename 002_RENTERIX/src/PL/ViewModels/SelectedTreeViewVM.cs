/*
 * Backs a dialog that shows a tree of selected items. It keeps the root items, passes expand-all
 * and search-text changes down to each root, and sends the highlighted node to Revit through the
 * IDataProvider service. Setting ForShow updates the show button's tooltip. The show command sends
 * one id for an instance or type node, or every type id gathered beneath a group node. A
 * parameter-mapping command resolves a catalog item through ICatalogSrv and runs the matching
 * instance or type command on its FileM data. Every command's can-execute returns true.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using CommunityToolkit.Mvvm.Input;
using System.Collections.Generic;
using System.Xml.Serialization;
using TCADCATCOM.PL.Models;
using TCADCATCOM.Utils;
using RENTERIX.DL;
using RENTERIX.PL.Models;
using System.Collections.ObjectModel;
using System;
using TCADCATCOM;
using System.Windows;
using RENTERIX.SL;
using RENTERIX.PL.Controls;

namespace RENTERIX.PL.ViewModels
{
    public class SelectedTreeViewVM : BaseDialogVM
    {
        private string _catalogUid;
        private string _searchCriteriaSelected;
        public SelectedTreeViewVM(UIApplication uiapp)
        {
            OnInitializeCmds();
        }
        private ObservableCollection<SelectedTreeViewItemM> _selectedTreeViewItemMs = new ObservableCollection<SelectedTreeViewItemM>();
        public ObservableCollection<SelectedTreeViewItemM> SelectedTreeViewItemMs
        {
            get
            {
                return _selectedTreeViewItemMs;
            }
            set
            {
                SetProperty(ref _selectedTreeViewItemMs, value, nameof(SelectedTreeViewItemMs));
                OnPropertyChanged(nameof(SelectedTreeViewItemMs));
            }
        }
        
        private List<object[]> _listElementsForDelete = new List<object[]>();
        public List<object[]> ListElementsForDelete
        {
            get => _listElementsForDelete; set
            {
                _listElementsForDelete = value;
            }
        }
        private bool _expandTree = false;
        public bool ExpandTree
        {
            get => _expandTree;
            set
            {
                // The setter calls ExpandSelectedTreeViewItems unconditionally, so assigning the
                // current value again still re-applies expand or collapse to every root.
                SetProperty(ref _expandTree, value, nameof(ExpandTree));
                OnPropertyChanged(nameof(ExpandTree));
                ExpandSelectedTreeViewItems();
            }
        }
        private void ExpandSelectedTreeViewItems()
        {
            foreach (var item in _selectedTreeViewItemMs)
            {
                // Only the root items are visited here, and each receives the current flag.
                item.DoExpandAll(ExpandTree);
            }
        }
        public string CatalogUid
        {
            get => _catalogUid; set
            {
                _catalogUid = value;
            }
        }
        public string SearchCriteriaSelected
        {
            get => _searchCriteriaSelected; set
            {
                // Every change, including to null or empty text, reruns FilterTreeViewItem on each
                // root with the new text.
                SetProperty(ref _searchCriteriaSelected, value, nameof(SearchCriteriaSelected));
                FilterTreeView(_searchCriteriaSelected);
            }
        }
        private void FilterTreeView(string str)
        {
            foreach (var item in _selectedTreeViewItemMs)
            {
                item.FilterTreeViewItem(str);
            }
        }
        public double BrowserFontSize
        {
            get
            {
                // Read from the MainVM settings on each get. This class raises no change notice
                // for it, so a binding sees a new size only when it reads the property again.
                var mainwin = HostApp.IHstApp.GetService<MainVM>();
                return mainwin.AppSettings.BrowserFontSize;
            }
        }
        private SelectedTreeViewItemM _selectedTreeViewItemM = new SelectedTreeViewItemM();

        public SelectedTreeViewItemM SelectedTreeViewItemM
        {
            get { return _selectedTreeViewItemM; }
            set
            {
                SetProperty(ref _selectedTreeViewItemM, value, nameof(SelectedTreeViewItemM));
                OnPropertyChanged(nameof(SelectedTreeViewItemM));
            }
        }

        public RelayCommand CalculateItemsCmd { get; private set; }
        public RelayCommand<object> OpenParameterMapingCmd { get; private set; }
        public RelayCommand ExpandTreeCmd { get; private set; }
        public RelayCommand ShowSelectedRvtItemsCmd { get; private set; }
        public RelayCommand CloseCurrentViewCmd { get; private set; }
        private void OnInitializeCmds()
        {
            CalculateItemsCmd = new RelayCommand(() => OnCalculateItemsCmd(), () => OnAllow());
            OpenParameterMapingCmd = new RelayCommand<object>(a => OnOpenParameterMaping(a), a => OnAllowToOpenParameterMaping(a));
            ExpandTreeCmd = new RelayCommand(() => OnExpandTreeCmd(), () => OnExpandTreeAllow());
            ShowSelectedRvtItemsCmd = new RelayCommand(() => OnShowSelectedRvtItems(), () => OnShowSelectedRvtItemsAllow());
            CloseCurrentViewCmd = new RelayCommand(() => OnCloseCurrentVwCmd(), () => OnCloseCurrentVwAllow());
        }
        private void OnCloseCurrentVwCmd()
        {
            this.DlgResult = true;
            CloseWithoutResultCmd.Execute(null);
        }
        private bool OnCloseCurrentVwAllow()
        {
            return true;
        }
        private void OnCalculateItemsCmd()
        {
            var mainwin = HostApp.IHstApp.GetService<MainVM>();
        }
        private bool OnAllow()
        {
            return true;
        }
        private void OnOpenParameterMaping(object a)
        {
            // The argument is cast directly, so anything other than a ListViewCatItem throws
            // InvalidCastException.
            var c = (ListViewCatItem)a;
            var mainwin = HostApp.IHstApp.GetService<MainVM>();
            var datasrv = HostApp.IHstApp.GetService<ICatalogSrv>();
            // The item is looked up by the active catalog's Uid, with the list item's Value as the
            // catalog id.
            var tridata = datasrv.GetCatalogItemById(mainwin.ActiveCatalogInfo.Uid, c.Value);
            // Passes when Data's runtime type is FileM itself or a base type of FileM.
            if(tridata.Data.GetType().IsAssignableFrom(typeof(FileM)))
            {
                FileM fmdata = tridata.Data as FileM;
                // RvtCmdType picks the instance or type mapping command, and each is given the
                // list item; any other value runs neither.
                if(c.RvtCmdType == RvtCmdType.Instance)
                {
                    fmdata.AddCatalogInstanceDataCmd.Execute(c);
                }
                else if(c.RvtCmdType == RvtCmdType.Type)
                {
                    fmdata.AddCatalogTypeDataCmd.Execute(c);
                }
            }
        }
        private bool OnAllowToOpenParameterMaping(object a)
        {
            return true;
        }
        private void OnExpandTreeCmd()
        {
            // Goes through the ExpandTree setter rather than the field, so the toggle also
            // re-applies the expand state to the tree.
            if (_expandTree)
            {
                ExpandTree = false;
            }
            else
            {
                ExpandTree = true;
            }
        }
        private bool OnExpandTreeAllow()
        {
            return true;
        }
        private string _toolTipShowSelectedBtn;
        public string ToolTipShowSelectedBtn
        {
            get => _toolTipShowSelectedBtn;
            set
            {
                SetProperty(ref _toolTipShowSelectedBtn, value, nameof(ToolTipShowSelectedBtn));
                OnPropertyChanged(nameof(ToolTipShowSelectedBtn));
            }
        }
        private SelectedTreeViewItemM _forShow;
        public SelectedTreeViewItemM ForShow
        {
            get => _forShow;
            set
            {
                SetProperty(ref _forShow, value, nameof(ForShow));
                OnPropertyChanged(nameof(ForShow));
                OnSelectedTreeItemChanged();
            }
        }
        private void OnShowSelectedRvtItems()
        {
            RENTERIX.DL.IDataProvider dataprovider = HostApp.IHstApp.GetService<RENTERIX.DL.IDataProvider>();
            // Nothing is shown while no node is highlighted. IsInstance is checked before IsType,
            // so a node flagged as both is shown as an instance.
            if (ForShow == null) return;
            if (ForShow.IsInstance)
            {
                List<long> lls = new List<long>();
                lls.Add(ForShow.RvtObjId);
                dataprovider.OnShowSelectedOnRevit(lls);
            }
            else if (ForShow.IsType)
            {
                List<long> lls = new List<long>();
                lls.Add(ForShow.RvtObjId);
                dataprovider.OnShowSelectectedTypeOnRevit(lls);
            }
            else
            {
                // A group node shows the types below it. For a group holding type 11 and a
                // subgroup with type 22 and instance 33, the list becomes [11, 22]. If no type
                // lies below, an empty list is still sent.
                List<long> lls = new List<long>();
                GetSelectedTypeElementIds(ForShow, ref lls);
                dataprovider.OnShowSelectectedTypeOnRevit(lls);
            }
        }
        /// <summary>
        /// Recursion goes down only through nodes that are neither type nor instance. A type node
        /// adds its RvtObjId and stops, and an instance node adds nothing, so nodes below either
        /// one are never visited.
        /// </summary>
        private void GetSelectedTypeElementIds(SelectedTreeViewItemM tim, ref List<long> ids)
        {
            if (tim.IsType == false && tim.IsInstance == false)
            {
                foreach (var item in tim.Childs)
                {
                    GetSelectedTypeElementIds(item, ref ids);
                }
            }
            else
            {
                if (tim.IsType)
                {
                    ids.Add(tim.RvtObjId);
                }
            }
        }
        private void OnSelectedTreeItemChanged()
        {
            if (ForShow != null)
            {
                // The tooltip is a fixed text prefix, the node's Title and a fixed suffix. When
                // ForShow becomes null, the previous tooltip stays.
                ToolTipShowSelectedBtn = "В Revit отобразить " + ForShow.Title + " в проекте";
            }
        }
        private bool OnShowSelectedRvtItemsAllow()
        {
            return true;
        }
    }
}
