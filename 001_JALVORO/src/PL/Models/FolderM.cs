/*
 * Holds the bindable state of a folder-like data item: an id, a description, separate icons for
 * the closed and opened states, an optional sub-icon with its own visibility flag, a note flag and
 * a list of context-menu entries. Every settable property calls SetProperty and then raises a
 * change notification under its own name. Clone returns a shallow member-by-member copy.
 */
using System.Collections.ObjectModel;
using System.Windows;

using TCADCATCOM.DL;
using TCADCATCOM.DL.Models;
using TCADCATCOM.PL.Models;
using TCADCATCOM.PL.Models.Models;

namespace RENTERIX.PL.Models
{
    public class FolderM
        : BaseM, IDataItemM, ICloneable
    {
        #region Fields...

        private string _ItemId = string.Empty;
        private string _Desc = string.Empty;
        private AppIcon _IconClosed;
        private AppIcon _IconOpened;
        private string _subIconKind = string.Empty;
        private bool _isSubIconVisible;
        /// <summary>
        /// Created once with the object and readonly, so callers fill or clear this same collection
        /// rather than swapping it, and bindings to it stay attached.
        /// </summary>
        private readonly ObservableCollection<MenuItemM> _contextMenuItems = new ObservableCollection<MenuItemM>();
        private bool _isNote;

        #endregion

        #region Properties...

        public string ItemId
        {
            get { return _ItemId; }

            set
            {
                SetProperty(ref _ItemId, value, nameof(ItemId));
                OnPropertyChanged(nameof(ItemId));
            }
        }

        public string Description
        {
            get { return _Desc; }

            set
            {
                SetProperty(ref _Desc, value, nameof(Description));
                OnPropertyChanged(nameof(Description));
            }
        }

        public AppIcon IconClosed
        {
            get { return _IconClosed; }

            set
            {
                SetProperty(ref _IconClosed, value, nameof(IconClosed));
                OnPropertyChanged(nameof(IconClosed));
            }
        }

        public AppIcon IconOpened
        {
            get { return _IconOpened; }

            set
            {
                SetProperty(ref _IconOpened, value, nameof(IconOpened));
                OnPropertyChanged(nameof(IconOpened));
            }
        }

        public string SubIconKind
        {
            get { return _subIconKind; }

            set
            {
                SetProperty(ref _subIconKind, value, nameof(SubIconKind));
                OnPropertyChanged(nameof(SubIconKind));
            }
        }

        public bool IsSubIconVisible
        {
            get { return _isSubIconVisible; }

            set
            {
                SetProperty(ref _isSubIconVisible, value, nameof(IsSubIconVisible));
                OnPropertyChanged(nameof(IsSubIconVisible));
            }
        }

        /// <summary>
        /// There is no setter; menu entries are changed only through the returned collection's own
        /// methods.
        /// </summary>
        public ObservableCollection<MenuItemM> ContextMenuItems
        {
            get { return this._contextMenuItems; }
        }

        public bool IsNote
        {
            get { return _isNote; }

            set
            {
                SetProperty(ref _isNote, value, nameof(IsNote));
                OnPropertyChanged(nameof(IsNote));
            }
        }

        #endregion

        #region Public methods...

        /// <summary>
        /// The copy shares the context-menu collection with the source, so adding or removing a
        /// menu entry on either one shows in both, and reference-typed field values are shared in
        /// the same way. Strings are immutable, so reassigning ItemId or Description on the copy
        /// leaves the source unchanged.
        /// </summary>
        public object Clone()
        {
            return (FolderM)base.MemberwiseClone();
        }

        #endregion
    }
}
