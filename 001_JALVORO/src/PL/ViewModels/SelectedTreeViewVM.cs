/*
 * View model for a dialog that shows a tree of selected items, with search filtering, expand or
 * collapse all, and a command that highlights the matching Revit elements. Changes to ExpandTree
 * and SearchCriteriaSelected are pushed down to each root SelectedTreeViewItemM. ForShow is the
 * item the show button acts on: setting it rebuilds the button tooltip, and ShowSelectedRvtItems
 * sends its Revit ids to IDataProvider by either the instance route or the type route. MainVM,
 * ICatalogSrv and IDataProvider are resolved through HostApp.IHstApp.GetService each time they are
 * needed rather than held in fields.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Threading;
using NLog;
using RENTERIX.PL;
using RENTERIX.PL.ViewModels;
using RENTERIX.PL.Models;
using RENTERIX.PL.Controls;
using RENTERIX.PL.Views;
using RENTERIX.PL.Utils;
using RENTERIX.SL;
using RENTERIX.DL;
using TCADCATCOM.Utils;

using Autodesk.Revit.DB;


namespace RENTERIX.PL.ViewModels
{
    /// <summary>
    /// BaseDialogVM supplies DlgResult and CloseWithoutResultCmd, which CloseCurrentView uses.
    /// </summary>
    public class SelectedTreeViewVM : BaseDialogVM
    {
        #region konstruktor
        public SelectedTreeViewVM(Autodesk.Revit.UI.UIApplication uiapp) : base()
        {
            // Commands are created here so they exist before the view binds to them.
            InitCommands();
        }
        #endregion


        #region public properties
        private ObservableCollection<SelectedTreeViewItemM> _selectedTreeViewItemMs = new ObservableCollection<SelectedTreeViewItemM>();
        public ObservableCollection<SelectedTreeViewItemM> SelectedTreeViewItemMs
        {
            get { return _selectedTreeViewItemMs; }
            set { SetProperty(ref _selectedTreeViewItemMs, value, nameof(SelectedTreeViewItemMs)); OnPropertyChanged(nameof(SelectedTreeViewItemMs)); }
        }

        /// <summary>
        /// A plain list with no change notification, so replacing it does not update bindings.
        /// </summary>
        private List<object[]> _listElementsForDelete = new List<object[]>();
        public List<object[]> ListElementsForDelete
        {
            get { return _listElementsForDelete; }
            set { _listElementsForDelete = value; }
        }

        private bool _expandTree;
        public bool ExpandTree
        {
            get { return _expandTree; }
            set
            {
                SetProperty(ref _expandTree, value, nameof(ExpandTree));
                OnPropertyChanged(nameof(ExpandTree));

                // Runs after the field is stored, so ExpandAllItems reads the new value. It runs
                // on every assignment, even when the value is unchanged.
                ExpandAllItems();
            }
        }

        private void ExpandAllItems()
        {
            // Only root items are visited here. Each one receives the current ExpandTree value.
            foreach (SelectedTreeViewItemM item in _selectedTreeViewItemMs)
                item.DoExpandAll(ExpandTree);
        }
        private string _toolTipShowSelectedBtn;
        public string ToolTipShowSelectedBtn
        {
            get { return _toolTipShowSelectedBtn; }
            set { SetProperty(ref _toolTipShowSelectedBtn, value, nameof(ToolTipShowSelectedBtn)); OnPropertyChanged(nameof(ToolTipShowSelectedBtn)); }
        }


        private SelectedTreeViewItemM _forShow;
        public SelectedTreeViewItemM ForShow
        {
            get { return _forShow; }
            set
            {
                SetProperty(ref _forShow, value, nameof(ForShow));
                OnPropertyChanged(nameof(ForShow));
                // Setting ForShow to null leaves the previous tooltip in place, because
                // UpdateToolTipShowSelectedBtn returns early.
                UpdateToolTipShowSelectedBtn();
            }
        }

        public string CatalogUid { get; set; }

        private string _searchCriteriaSelected;
        public string SearchCriteriaSelected
        {
            get { return _searchCriteriaSelected; }
            set
            {
                SetProperty(ref _searchCriteriaSelected, value, nameof(SearchCriteriaSelected));
                // The filter reruns on every assignment, including null or empty text. What that
                // shows is decided by FilterTreeViewItem.
                FilterSelectedTreeView(_searchCriteriaSelected);
            }
        }

        private void FilterSelectedTreeView(string c)
        {
            foreach(SelectedTreeViewItemM item in _selectedTreeViewItemMs)
            {
                item.FilterTreeViewItem(c);
            }
        }

        /// <summary>
        /// Read through to MainVM settings on every get. This view model raises no change
        /// notification for it.
        /// </summary>
        public double BrowserFontSize
        {
            get { return HostApp.IHstApp.GetService<MainVM>().AppSettings.BrowserFontSize; }
        }
        #endregion


        #region public fields



        /// <summary>
        /// Starts as an empty instance rather than null.
        /// </summary>
        private SelectedTreeViewItemM _selectedTreeViewItemM = new SelectedTreeViewItemM();
        public SelectedTreeViewItemM SelectedTreeViewItemM
        {
            get { return _selectedTreeViewItemM; }
            set { SetProperty(ref _selectedTreeViewItemM, value, nameof(SelectedTreeViewItemM)); OnPropertyChanged(nameof(SelectedTreeViewItemM)); }
        }
        #endregion

        #region public methods
        #endregion

        #region commands
        public RelayCommand CalculateItemsCmd { get; private set; }
        public RelayCommand<object> OpenParameterMapingCmd { get; private set; }
        public RelayCommand ExpandTreeCmd { get; private set; }
        public RelayCommand ShowSelectedRvtItemsCmd { get; private set; }
        public RelayCommand CloseCurrentViewCmd { get; private set; }

        private void InitCommands()
        {
            CalculateItemsCmd = new RelayCommand(DoCalculateItems, CanDoCalculateItems);
            OpenParameterMapingCmd = new RelayCommand<object>(OpenParameterMaping, CanOpenParameterMapingCmd);
            ExpandTreeCmd = new RelayCommand(ExpandOrCollapsTree, CanExpandOrCollapsTree);
            ShowSelectedRvtItemsCmd = new RelayCommand(ShowSelectedRvtItems, CanShowSelectedRvtItems);
            CloseCurrentViewCmd = new RelayCommand(CloseCurrentView, CanCloseCurrentView);
        }

        private void CloseCurrentView()
        {
            // DlgResult is set before the close command runs, so the dialog reports true even
            // though it closes through the no-result command.
            DlgResult = true;
            CloseWithoutResultCmd.Execute(null);
        }
        private bool CanCloseCurrentView()
        {
            return true;
        }
        private void DoCalculateItems()
        {
            MainVM vM = HostApp.IHstApp.GetService<MainVM>();
        }  
        private bool CanDoCalculateItems()
        {
            return true;
        }
        private void OpenParameterMaping(object parameter)
        {
            // The command parameter must be a ListViewCatItem. Any other type makes the cast throw
            // InvalidCastException.
            ListViewCatItem selectedCatItem = (ListViewCatItem)parameter;

            MainVM vM = HostApp.IHstApp.GetService<MainVM>();// get main vm

            // find treeitem mc in catalog
            ICatalogSrv catalogSrv = HostApp.IHstApp.GetService<ICatalogSrv>();
            // Looks the item up in the active catalog of MainVM by the list item's Value.
            TreeItemM foundTreeItemM = catalogSrv.GetCatalogItemById(vM.ActiveCatalogInfo.Uid, selectedCatItem.Value);

            if (foundTreeItemM.Data.GetType().IsAssignableFrom(typeof(FileM)))
            {
                FileM selectedFileM = foundTreeItemM.Data as FileM;
                // The list item's RvtCmdType picks between instance data and type data. Any other
                // RvtCmdType does nothing.
                if (selectedCatItem.RvtCmdType == RvtCmdType.AddCatalogInstance)
                {
                    selectedFileM.AddCatalogInstanceDataCmd.Execute(selectedCatItem);
                } else if (selectedCatItem.RvtCmdType == RvtCmdType.AddCatalogType)
                {
                    selectedFileM.AddCatalogTypeDataCmd.Execute(selectedCatItem);
                } 
            }
        }
        private bool CanOpenParameterMapingCmd(object parameter)
        {
            return true;
        }
        private void ExpandOrCollapsTree()
        {
            // The toggle goes through the ExpandTree setter, so every root item is expanded or
            // collapsed as a side effect.
            if (ExpandTree)
            {
                ExpandTree = false;
            } else
            {
                ExpandTree = true;
            }
        }
        private bool CanExpandOrCollapsTree()
        {
            return true;
        }
        private void ShowSelectedRvtItems()
        {
            IDataProvider dataProvider = HostApp.IHstApp.GetService<IDataProvider>();

            // Nothing happens when no item is chosen, although the data provider has already been
            // resolved.
            if (ForShow == null) return;

            // if item is instance or type then activate where visible instance in views
            if (ForShow.IsInstance)
            {
                List<long> listRvtElemId = new List<long>() { ForShow.RvtObjId };
                dataProvider.OnShowSelectedOnRevit(listRvtElemId);
                return;
            }

            if (ForShow.IsType)
            {
                List<long> listOfTypeRvtElem = new List<long>() { ForShow.RvtObjId };
                dataProvider.OnShowSelectectedTypeOnRevit(listOfTypeRvtElem);
                return;
            }

            // A grouping node that is neither type nor instance: the type ids under it are
            // gathered and shown together.
            List<long> multipleTypeRvtElems = new List<long>();
            CollectMultipleTypeRvtElemsId(ForShow, ref multipleTypeRvtElems);
            dataProvider.OnShowSelectectedTypeOnRevit(multipleTypeRvtElems);

        }
        /// <summary>
        /// Descends only through nodes that are neither type nor instance, and stops at the first
        /// type or instance node on each branch. Instances add nothing, and children of a type node
        /// are not visited. For example, group → [type 10, group → [type 20], instance 30] yields
        /// [10, 20].
        /// </summary>
        private void CollectMultipleTypeRvtElemsId(SelectedTreeViewItemM item, ref List<long> listOfRvElemId)
        {
            if (item.IsType == false && item.IsInstance == false)
            {
                foreach(SelectedTreeViewItemM chItem in item.Childs)
                {
                    CollectMultipleTypeRvtElemsId(chItem, ref listOfRvElemId);
                }
                return;
            }

            if (item.IsType)
                listOfRvElemId.Add(item.RvtObjId);
        }
        private bool CanShowSelectedRvtItems()
        {
            return true;
        }

        #endregion

        private void UpdateToolTipShowSelectedBtn()
        {
            if (ForShow == null) return;
            // The Ukrainian tooltip text embeds the item's Title.
            ToolTipShowSelectedBtn = "Перегляд елементів  " + ForShow.Title + " на сторінці Revit.";
        }

    }
}
