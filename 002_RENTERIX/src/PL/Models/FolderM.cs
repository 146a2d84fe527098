using System;
using System.Collections.ObjectModel;
using TCADCATCOM.DL.Models;
using TCADCATCOM.PL.Models;
using RENTERIX.PL.ViewModels;

namespace RENTERIX.PL.Models
{
    /// <summary>
    /// Folder node in the catalog tree, with its id, description, open and closed icons, sub icon
    /// and context menu.
    /// </summary>
    public class FolderM : BaseM, IDataItemM, ICloneable
    {
        /// <summary>
        ///Return or set Id of the current object
        /// </summary>
        private string mItemId = string.Empty;
        public string ItemId { get => mItemId; set { base.SetProperty(ref mItemId, value); OnPropertyChanged(nameof(ItemId)); } }

        /// <summary>
        ///Return or set Description of the current object
        /// </summary>
        private string mDescription = string.Empty;
        public string Description { get => mDescription; set { base.SetProperty(ref mDescription, value); OnPropertyChanged(nameof(Description)); } }

        private AppIcon mIconClosed = null;
        /// <summary>
        ///Icon shown when the item is closed
        /// </summary>
        public AppIcon IconClosed { get => mIconClosed; set { base.SetProperty(ref mIconClosed, value); OnPropertyChanged(nameof(IconClosed)); } }

        private AppIcon mIconOpened = null;
        /// <summary>
        ///Icon shown when the item is opened
        /// </summary>
        public AppIcon IconOpened { get => mIconOpened; set { base.SetProperty(ref mIconOpened, value); OnPropertyChanged(nameof(IconOpened)); } }



        private string mSubIconKind = string.Empty;
        /// <summary>
        ///Kind of the sub icon
        /// </summary>
        public string SubIconKind { get => mSubIconKind; set { base.SetProperty(ref mSubIconKind, value); OnPropertyChanged(nameof(SubIconKind)); } }

        private bool mIsSubIconVisible = false;
        /// <summary>
        ///Whether the sub icon is visible
        /// </summary>
        public bool IsSubIconVisible { get => mIsSubIconVisible; set { base.SetProperty(ref mIsSubIconVisible, value); OnPropertyChanged(nameof(IsSubIconVisible)); } }

        private ObservableCollection<MenuItemM> mContextMenuItems = new ObservableCollection<MenuItemM>();
        /// <summary>
        /// No setter, so this list can only be changed through its items. A clone shares the same
        /// collection instance.
        /// </summary>
        public ObservableCollection<MenuItemM> ContextMenuItems { get { return mContextMenuItems; } }

        /// <summary>
        /// Whether object is a note
        /// </summary>
        private bool mIsNote = false;
        public bool IsNote { get => mIsNote; set { base.SetProperty(ref mIsNote, value); OnPropertyChanged(nameof(IsNote)); } }
        public FolderM()
        {

        }
        /// <summary>
        /// Shallow copy: the icons and ContextMenuItems are the same instances as in the source, so
        /// changes made through them show in both objects. Strings and bools are copied as values.
        /// </summary>
        public object Clone()
        {
            var rslt = (FolderM)this.MemberwiseClone();
            return rslt;
        }
    }

}
