/*
 * Holds the state of one catalog tree for the UI: its top-level items, a separate search-result
 * collection, the catalog info, and flags for flow direction and Id display. Every setter goes
 * through SetProperty and then raises a change notification. Clone builds a copy with its own
 * cloned items and catalog info. IsTreeExpanded inspects the top-level items. Convert1 and
 * Convert2 wrap each top-level item in a BaseTreeItemM; Convert2 also passes a lowercased search
 * criteria and can build the list on a dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using RENTERIX.PL.ViewModels;
using Autodesk.Revit.ApplicationServices;
using System.Windows.Threading;
using System.Windows;
using TCADCATCOM.PL.Models;

namespace RENTERIX.PL.Models
{
    public class CatalogM : BaseM, ICloneable
    {
        private bool mIsRTL = false;
        /// <summary>
        ///Specify weather treeview is turned right to left. 
        ///False value consider Windows RealFlowDirection LeftToRight 
        /// </summary>
        public bool IsRTL { get => mIsRTL; set { base.SetProperty(ref mIsRTL, value); OnPropertyChanged(nameof(IsRTL)); } }

        private bool mIsShowId = false;
        /// <summary>
        ///Whether Show the Id section of cataloginfo attributes 
        /// </summary>
        public bool IsShowId { get => mIsShowId; set { base.SetProperty(ref mIsShowId, value); OnPropertyChanged(nameof(IsShowId)); } }

        private ObservableCollection<TreeItemM> mTreeItemsSearchColl  = new ObservableCollection<TreeItemM>();
        /// <summary>
        ///Hold Search Result
        /// </summary>
        public ObservableCollection<TreeItemM> TreeItemsSearchColl
        {
            get
            {
                return mTreeItemsSearchColl;
            }
            set
            {
                SetProperty(ref mTreeItemsSearchColl, value);
                OnPropertyChanged(nameof(TreeItemsSearchColl));
            }
        }

        /// <summary>
        ///Hold catalog items
        /// </summary>
        private ObservableCollection<TreeItemM> mTreeItemsColl = new ObservableCollection<TreeItemM>();
        public ObservableCollection<TreeItemM> TreeItemsColl { get => mTreeItemsColl; set { base.SetProperty(ref mTreeItemsColl, value); OnPropertyChanged(nameof(TreeItemsColl)); } }

        private CatalogInfoM mCatalogInfo = null;
        public CatalogInfoM CatalogInfo  { get => mCatalogInfo; set { base.SetProperty(ref mCatalogInfo, value); OnPropertyChanged(nameof(CatalogInfo)); } }

        public CatalogM()
        {

        }

        public object Clone()
        {
            // MemberwiseClone copies fields shallowly, so the copy still shares
            // TreeItemsSearchColl with this instance; only the items and the catalog info are
            // replaced below.
            var rslt = (CatalogM)this.MemberwiseClone();
            ObservableCollection<TreeItemM> treeItemsCopy = new ObservableCollection<TreeItemM>();
            // Each top-level item is cloned through its own Clone, so edits to the copy's items do
            // not reach the original collection.
            foreach (TreeItemM item in TreeItemsColl)
            {
                treeItemsCopy.Add((TreeItemM)item.Clone());
            }
            rslt.CatalogInfo = (CatalogInfoM)this.CatalogInfo.Clone();
            rslt.TreeItemsColl=treeItemsCopy;
            return rslt;
            
        }

        /// <summary>
        /// determine whether any sub item of a catalog, is expanded
        /// </summary>
        /// <returns></returns>
        public bool IsTreeExpanded()
        {
            // Only the IsExpanded flag of top-level items is read; nested items are not visited.
            foreach (TreeItemM subItem in TreeItemsColl) 
            {
                if (subItem.IsExpanded) { return true; }
            }
            return false;
        }

        public List<BaseTreeItemM> Convert1()
        {
            List<BaseTreeItemM> result = new List<BaseTreeItemM>();
            TreeItemsColl.ToList().ForEach(x => result.Add(new BaseTreeItemM(x)));
            return result;
        }

        

        public List<BaseTreeItemM> Convert2(Dispatcher dispatcher, string criteria)
        {
            List<BaseTreeItemM> result = new List<BaseTreeItemM>();
            // The criteria must not be null, since ToLower is called on it for each item.
            if (dispatcher is null) { TreeItemsColl.ToList().ForEach(x => result.Add(new BaseTreeItemM(x, null, criteria.ToLower()))); }
            else
            {
                // ToList iterates a snapshot, so changes to TreeItemsColl during the loop do not
                // break enumeration. Each add is queued with BeginInvoke and the method returns
                // without waiting, so the returned list fills as the dispatcher runs the queued
                // actions.
                foreach (var x in TreeItemsColl.ToList())
                {
                    dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        result.Add(new BaseTreeItemM(x, null, criteria.ToLower()));
                    }));
                }
            }
            return result;
        }

    }

}
