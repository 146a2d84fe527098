/*
 * Holds one catalog's bindable state: right-to-left and show-id flags, catalog info, a main tree
 * collection and a separate search-result collection, each setter calling SetProperty and then
 * raising a change notification by name. Clone builds an independent copy of the main tree and the
 * catalog info. The conversion methods wrap each top-level tree item in a BaseTreeItemM, either at
 * once or queued on a dispatcher.
 */
using System.Collections.ObjectModel;
using System.Windows.Threading;

using RENTERIX.PL.ViewModels;

using TCADCATCOM.PL.Models;
using TCADCATCOM.PL.Models.Models;

namespace RENTERIX.PL.Models
{
    public class CatalogM
        : BaseM, ICloneable
    {
        #region Fields...

        /// <summary>
        /// Created empty so bindings and loops over either collection see no items rather than null
        /// before a setter assigns a list.
        /// </summary>
        private ObservableCollection<TreeItemM> _treeItemsSearchColl = new();
        private ObservableCollection<TreeItemM> _treeItemsColl = new();

        #endregion

        #region Properties...

        public bool IsRTL
        {
            get { return _IsRTL; }

            set
            {
                SetProperty(ref _IsRTL, value, nameof(IsRTL));
                OnPropertyChanged(nameof(IsRTL));
            }
        }

        public bool IsShowId
        {
            get { return _IsShowId; }

            set
            {
                SetProperty(ref _IsShowId, value, nameof(IsShowId));
                OnPropertyChanged(nameof(IsShowId));
            }
        }

        public ObservableCollection<TreeItemM> TreeItemsSearchColl
        {
            get { return this._treeItemsSearchColl; }

            set
            {
                SetProperty(ref _treeItemsSearchColl, value, nameof(TreeItemsSearchColl));
                OnPropertyChanged(nameof(TreeItemsSearchColl));
            }
        }

        public ObservableCollection<TreeItemM> TreeItemsColl
        {
            get { return this._treeItemsColl; }

            set
            {
                SetProperty(ref _treeItemsColl, value, nameof(TreeItemsColl));
                OnPropertyChanged(nameof(TreeItemsColl));
            }
        }

        public CatalogInfoM CatalogInfo
        {
            get { return _ctgInfo; }

            set
            {
                SetProperty(ref _ctgInfo, value, nameof(CatalogInfo));
                OnPropertyChanged(nameof(CatalogInfo));
            }
        }

        #endregion

        #region Public methods...

        /// <summary>
        /// MemberwiseClone gives a shallow copy, so only the members reassigned below are
        /// duplicated; TreeItemsSearchColl still points at the same collection as the original.
        /// </summary>
        public object Clone()
        {
            var ctgInfoM = (CatalogM)base.MemberwiseClone();

            var wb = new ObservableCollection<TreeItemM>();

            // Throws if TreeItemsColl is null; CatalogInfo is likewise dereferenced unguarded and
            // must be non-null before Clone is called.
            foreach (var item in TreeItemsColl)
                wb.Add((TreeItemM)item.Clone());

            ctgInfoM.CatalogInfo = (CatalogInfoM)CatalogInfo.Clone();
            ctgInfoM.TreeItemsColl = wb;

            return ctgInfoM;
        }

        /// <summary>
        /// Looks only at top-level items, so a nested expanded node with a collapsed parent yields
        /// false; an empty tree yields false.
        /// </summary>
        public bool IsTreeExpanded()
        {
            foreach (var item in TreeItemsColl)
            {
                if (item.IsExpanded) return true;
            }

            return false;
        }

        #endregion

        public List<BaseTreeItemM> Convert1()
        {
            List<BaseTreeItemM> result = new List<BaseTreeItemM>();

            // ToList takes a snapshot, and output order matches the top-level order of
            // TreeItemsColl.
            TreeItemsColl.ToList().ForEach(x => result.Add(new BaseTreeItemM(x)));

            return result;
        }

        /// <summary>
        /// criteria is lowercased for each item and must not be null.
        /// </summary>
        public List<BaseTreeItemM> Convert2(Dispatcher dispatcher, string criteria)
        {
            List<BaseTreeItemM> result = new List<BaseTreeItemM>();

            // With no dispatcher the list is filled before returning; otherwise each add is queued
            // at Background priority, so with three items the caller gets a list of count 0 that
            // grows to 3 only after the dispatcher runs the queued work.
            if (dispatcher == null)
                TreeItemsColl.ToList().ForEach(x => result.Add(new BaseTreeItemM(x, null, criteria.ToLower())));
            else
                TreeItemsColl.ToList().ForEach(x => dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate () { result.Add(new BaseTreeItemM(x, null, criteria.ToLower())); })));

            return result;
        }

        #region Fields...

        private bool _IsRTL;
        private bool _IsShowId;
        private CatalogInfoM _ctgInfo;

        #endregion
    }
}
