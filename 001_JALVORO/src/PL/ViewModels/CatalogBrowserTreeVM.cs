/*
 * Backs a catalog tree browser: it filters the tree in CatalogM by a search string, opens a dialog
 * to edit the catalog's unit definitions and unit catalogs, toggles right-to-left layout, and asks
 * for a data load or a reset through services resolved from HostApp. A search makes three passes
 * over CatalogM.TreeItemsColl. FindChildren marks matching items and their ancestors through
 * IsFound. StartSearch and MappTreeItem then copy the marked branches into a new list, using the
 * static mappTreeM buffer. Finally CreateTree puts those copies back in place of the original
 * items. Progress for the first and last passes goes to the main status bar.
 */
using RENTERIX.PL.Models;
using RENTERIX.PL.Views;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RENTERIX.DL;
using Autodesk.Revit.DB;
using TCADCATCOM.DL.Models;
using TCADCATCOM.PL.Models;
using TCADCATCOM.Utils;
using TCADCATCOM.Extensions;
using System.Windows;
using System.Windows.Threading;
using NLog;
using CatalogEditorView = RENTERIX.PL.Views.CatalogEditorView;
using Mapper = RENTERIX.PL.Models.Mapper;

namespace RENTERIX.PL.ViewModels
{
    public class CatalogBrowserTreeVM : BaseVM
    {
        CatalogM catalogM;
        public CatalogM CatalogM
        {
            get { return catalogM; }
            set
            {
                SetProperty(ref catalogM, value);
                OnPropertyChanged(nameof(CatalogM));
            }
        }

        bool isShowId;
        public bool IsShowId
        {
            get { return isShowId; }
            set
            {
                SetProperty(ref isShowId, value);
                OnPropertyChanged(nameof(IsShowId));
            }
        }

        /// <summary>
        /// Turned off at the start of SearchCatalogExec and back on at its end.
        /// </summary>
        bool isEnabledSearchTxt = true;
        public bool IsEnabledSearchTxt
        {
            get { return isEnabledSearchTxt; }
            set
            {
                SetProperty(ref isEnabledSearchTxt, value);
                OnPropertyChanged(nameof(IsEnabledSearchTxt));
            }
        }


        /// <summary>
        /// Set true when a search runs, and stays true while the filtered tree is shown, until
        /// ClearBtnExec sets it back to false.
        /// </summary>
        bool isReadOnly;
        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                SetProperty(ref isReadOnly, value);
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }
        List<CatalogUnitDefinition> catalogUnitDefinitions = new List<CatalogUnitDefinition>();
        public List<CatalogUnitDefinition> CatalogUnitDefinitions
        {
            get { return catalogUnitDefinitions; }
            set
            {
                SetProperty(ref catalogUnitDefinitions, value);
                OnPropertyChanged(nameof(CatalogUnitDefinitions));
            }
        }



        /// <summary>
        /// CompareTreeItemM matches this text against each item's ItemId and Description. A null or
        /// empty value makes SearchCatalogExec return at once.
        /// </summary>
        string searchCriteria;
        public string SearchCriteria
        {
            get { return searchCriteria; }
            set
            {
                SetProperty(ref searchCriteria, value);
                OnPropertyChanged(nameof(SearchCriteria));
            }
        }

        /// <summary>
        /// Every CanExec method below returns true, so none of these commands is ever disabled by
        /// its own check.
        /// </summary>
        public CatalogBrowserTreeVM()
        {
            #region Commands
            LoadCatalogDataCmd = new RelayCommand(
              () => { LoadCatalogDataExec(); },
              () => { return LoadCatalogDataCanExec(); }
            );
            BtnRTLCmd = new RelayCommand(
            () => { BtnRTLExec(); },
            () => { return BtnRTLCanExec(); }
            );
            ShowCatalogEditorCmd = new RelayCommand(
              () => { ShowCatalogEditorExec(); },
              () => { return ShowCatalogEditorCanExec(); }
        );
            ClearBtnCmd = new RelayCommand(
              () => { ClearBtnExec(); },
              () => { return ClearBtnCanExec(); }
        );
            SearchCatalogCmd = new RelayCommand(
            () => { SearchCatalogExec(); },
            () => { return SearchCatalogCanExec(); }
            );
            #endregion
        }

        public RelayCommand LoadCatalogDataCmd { get; private set; }
        public RelayCommand BtnRTLCmd { get; private set; }

        public RelayCommand ShowCatalogEditorCmd { get; private set; }
        public RelayCommand ClearBtnCmd { get; private set; }
        public RelayCommand SearchCatalogCmd { get; private set; }

        /// <summary>
        /// Builds the editor model from the values returned by CatalogHelper.Clone and by
        /// Units.Clone, so the dialog works on those results rather than on catalogInfo's own
        /// properties.
        /// </summary>
        private void ShowCatalogEditorExec()
        {
            CatalogEditorView catalogEditorView = new CatalogEditorView();

            CatalogEditorM catalogEditorM = new CatalogEditorM();

            CatalogInfoM catalogInfo = CatalogM.CatalogInfo;

            MainVM mainVm = HostApp.IHstApp.GetService<MainVM>();

            catalogEditorM.CatalogUnitDefinitions = CatalogHelper.Clone(catalogInfo.CatalogConfiguration.CatalogUnitDefinitions);


            UnitsM unitsM = (UnitsM)catalogInfo.Units.Clone();
            catalogEditorM.UnitsCatalogs = unitsM.UnitsCatalogs;

            CatalogEditorVM catalogEditorVm = new CatalogEditorVM(catalogEditorM);
            // Only when ShowDialog returns true are the edited definitions and unit catalogs
            // assigned back to catalogInfo, saved through the data provider and reported on the
            // status bar.
            if (catalogEditorVm.ShowDialog(catalogEditorView, $"Catalog Editor " + catalogM.CatalogInfo.Name + "  " + catalogM.CatalogInfo.Version, 700, 450, true, 700, 450, true))
            {
                catalogInfo.CatalogConfiguration.CatalogUnitDefinitions = catalogEditorM.CatalogUnitDefinitions;
                catalogInfo.Units.UnitsCatalogs = catalogEditorM.UnitsCatalogs;
                HostApp.IHstApp.GetService<IDataProvider>().UpdateCatalogUnitDefinitions(catalogInfo);
                mainVm.StatusBar.Message = $"Catalog {catalogInfo.Name} updated";
            }
        }



        private bool ClearBtnCanExec()
        {
            return true;
        }
        private bool ShowCatalogEditorCanExec()
        {
            return true;
        }

        private bool BtnRTLCanExec()
        {
            return true;
        }
        /// <summary>
        /// Flips CatalogM.IsRTL, then copies the new value into the main window's AppSettings and
        /// writes those settings through the data provider.
        /// </summary>
        private void BtnRTLExec()
        {
            if (CatalogM.IsRTL)
                CatalogM.IsRTL = false;
            else
                CatalogM.IsRTL = true;

            MainView mainView = HostApp.IHstApp.GetService<MainView>() as MainView;
            MainVM mainVM = mainView.DataContext as MainVM;
            mainVM.AppSettings.IsRTL = CatalogM.IsRTL;
            HostApp.IHstApp.GetService<IDataProvider>().AppSettingsWrite(mainVM.AppSettings);
        }
        private void LoadCatalogDataExec()
        { 
            HostApp.IHstApp.GetService<IDataProvider>().LoadCatalogDataCmd();
        }
        private bool LoadCatalogDataCanExec()
        {
            return true;
        }
        /// <summary>
        /// Empties the search text, lifts read-only mode and runs ShowCatBrowserCmd with the reset
        /// marker, for which IsRefreshTree returns true.
        /// </summary>
        private void ClearBtnExec()
        {
            SearchCriteria = string.Empty;
            IsReadOnly = false;
            HostApp.IHstApp.GetService<MainVM>().ShowCatBrowserCmd.Execute(Constants.ComVarables.SHOW_CAT_BROWSER_RESET);

        }

        /// <summary>
        /// Besides reporting progress, this runs the marking pass of a search. Each top-level item
        /// goes to FindChildren on the host dispatcher at Background priority, with the item as its
        /// own parent. Invoke waits for that call to finish before the loop moves on.
        /// </summary>
        private void UpdateProgressBar()
        {
            StatusBarVM statusBarVm = HostApp.IHstApp.GetService<MainVM>().StatusBar;
            int i = 0;
            int length = CatalogM.TreeItemsColl.Count;
            statusBarVm.CancelSearch = false;
            foreach (var treeItem in CatalogM.TreeItemsColl)
            {
                var dispatcher = HostApp.IHstApp.GetService<HostVM>().HostDispatcher;
                statusBarVm.UpdateProgressBar("Searching for " + SearchCriteria, true, false, false, length, i);
                dispatcher.Invoke(() =>
                {
                    FindChildren(treeItem, SearchCriteria, treeItem);
                }, DispatcherPriority.Background);
                // i++ passes the value from before the increment, so each item reports the same
                // count twice; with 3 items the pairs are 0,0 then 1,1 then 2,2.
                statusBarVm.UpdateProgressBar("Searching for " + SearchCriteria, true, false, false, length, i++);
            }
            statusBarVm.UpdateProgressBar("", false, false, true, 0.0, 0.0);
        }
        /// <summary>
        /// The order of steps matters. UpdateProgressBar must set the IsFound marks before
        /// StartSearch reads them. StartSearch must also finish walking TreeItemsColl before that
        /// collection is cleared, because the results are built from its items.
        /// </summary>
        private void SearchCatalogExec()
        {
            if (string.IsNullOrEmpty(SearchCriteria))
                return;

            IsEnabledSearchTxt = false;
            IsReadOnly = true;

            List<TreeItemM> finalResult = new List<TreeItemM>();

            UpdateProgressBar();

            StartSearch(CatalogM, finalResult);

            CatalogM.TreeItemsColl.Clear();

            CreateTree(finalResult, CatalogM.TreeItemsColl);

            IsEnabledSearchTxt = true;
        }
        /// <summary>
        /// Static, so it is shared by every instance of this view model. MappTreeItem appends to
        /// it, and StartSearch clears it before each top-level item and hands its contents to that
        /// item's result.
        /// </summary>
        private static List<TreeItemM> mappTreeM = new List<TreeItemM>();
        private bool SearchCatalogCanExec()
        {
            return true;
        }
        /// <summary>
        /// Leaves are marked when they match. An inner node searches each child recursively and is
        /// marked if any descendant matched. The node's own match is tested once per child and
        /// marks parentTreeItem instead, and at top level parentTreeItem is the item itself.
        /// </summary>
        private bool FindChildren(TreeItemM treeItem, string strCriteria, TreeItemM parentTreeItem)
        {
            if (treeItem.IsLeaf)
            {
                if (CompareTreeItemM(treeItem))
                {
                    { treeItem.IsFound = true; return true; }
                }

                return false;
            }
            else
            {
                bool finalResult = false;

                foreach (TreeItemM child in treeItem.Children)
                {
                    if (CompareTreeItemM(treeItem))
                    {
                        parentTreeItem.IsFound = true;
                        finalResult = true;
                    }
                    if (FindChildren(child, strCriteria, treeItem))
                    {
                        treeItem.IsFound = true;
                        finalResult = true;
                    }
                }

                if (finalResult == true) { treeItem.IsFound = true; }
                return finalResult;
            }
        }



        /// <summary>
        /// Tests only the given item, without recursion, and marks parentTreeItem on a match.
        /// </summary>
        private bool FindChildrenOnlyCategories(TreeItemM treeItem, TreeItemM parentTreeItem)
        {
            if (CompareTreeItemM(treeItem))
            {
                parentTreeItem.IsFound = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only top-level items marked by the marking pass are kept. Each one becomes a mapped copy
        /// whose children are the branches MappTreeItem gathered into mappTreeM. A marked top-level
        /// item with no marked child makes MappTreeItem return false, so it is dropped.
        /// </summary>
        private void StartSearch(CatalogM catObject, List<TreeItemM> result)
        {
            bool isFound = false;
            foreach (TreeItemM treeItem in catObject.TreeItemsColl)
            {
                // Starts each item with a fresh result.
                TreeItemM parentTreeItem = new TreeItemM();
                if (treeItem.IsFound)
                {
                    mappTreeM.Clear();
                    isFound = MappTreeItem(treeItem, treeItem, ref parentTreeItem);
                    if (isFound)
                    {
                        TreeItemM items = Mapper.MapToTreeM(treeItem);
                        items.Children = new ObservableCollection<TreeItemM>(mappTreeM);
                        result.Add(items);
                    }
                }
            }
        }
        /// <summary>
        /// Adds the search results to the bound collection one at a time through the host
        /// dispatcher, reporting progress the same way as UpdateProgressBar.
        /// </summary>
        private void CreateTree(List<TreeItemM> arr, ObservableCollection<TreeItemM> result)
        {
            StatusBarVM statusBarVm = HostApp.IHstApp.GetService<MainVM>().StatusBar;
            int i = 0;
            int length = arr.Count;
            statusBarVm.CancelSearch = false;
            foreach (var treeItem in arr)
            {
                var dispatcher = HostApp.IHstApp.GetService<HostVM>().HostDispatcher;
                statusBarVm.UpdateProgressBar("Generating treeView", true, false, false, length, i);
                dispatcher.Invoke(() =>
                {
                    result.Add(treeItem);
                }, DispatcherPriority.Background);
                statusBarVm.UpdateProgressBar("Generating treeView", true, false, false, length, i++);
            }
            statusBarVm.UpdateProgressBar("", false, false, true, 0.0, 0.0);

        }



        /// <summary>
        /// Recursion runs before the node adds itself, so deeper branches enter mappTreeM ahead of
        /// shallower ones. Only nodes with marked children and no added branch below them are
        /// added, each with copies of those children.
        /// </summary>
        private bool MappTreeItem(TreeItemM treeItem, TreeItemM treeItemParent, ref TreeItemM result)
        {
            bool anyChildFound = false;
            bool branchBelow = false;
            List<TreeItemM> children = new List<TreeItemM>();
            foreach (TreeItemM child in treeItem.Children)
            {
                if (child.IsFound)
                {
                    anyChildFound = true;
                    children.Add(Mapper.MapToTreeM(child));
                    if (MappTreeItem(child, treeItem, ref result)) branchBelow = true;
                }
            }
            // Example: take root R, its found child A and A's found leaf L. At A, L is found but
            // has no found children, so A is added with [L]. At R, the call for A returned true,
            // so R is skipped. StartSearch then gives R's copy the children [A].
            if (anyChildFound && !branchBelow)
            {
                result = Mapper.MapToTreeM(treeItem);
                result.Children = new ObservableCollection<TreeItemM>(children);
                mappTreeM.Add(result);
            }
            return anyChildFound;
        }

        /// <summary>
        /// An item matches when the CompareStr extension reports a match of SearchCriteria against
        /// either its ItemId or its Description.
        /// </summary>
        private bool CompareTreeItemM(TreeItemM treeItem)
        {
            if
            (
                  SearchCriteria.CompareStr(treeItem.ItemId)
                  ||
                  SearchCriteria.CompareStr(treeItem.Description)
          )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true for the reset marker sent by ClearBtnExec, or when no catalog is loaded.
        /// Any other parameter returns false while a catalog is present.
        /// </summary>
        public bool IsRefreshTree(object param)
        {
            if (param is string && ((string)param).Equals(RENTERIX.PL.Constants.ComVarables.SHOW_CAT_BROWSER_RESET))
                return true;

            if (CatalogM == null)
                return true;
            return false;
        }
    }

}
