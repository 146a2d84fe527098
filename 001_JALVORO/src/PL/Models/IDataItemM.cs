/*
 * Defines a cloneable catalog data item with its id, description, opened and closed icons, an
 * optional sub-icon, a note flag and context menu entries.
 */
using System;
using System.Collections.ObjectModel;
using TCADCATCOM.DL.Models;
using TCADCATCOM.PL.Models;

namespace RENTERIX.PL.Models
{
    public interface IDataItemM : ICloneable
    {
        string ItemId { get; set; }
        string Description { get; set; }
        AppIcon IconClosed { get; set; }
        AppIcon IconOpened { get; set; }
        string SubIconKind { get; set; }
        bool IsSubIconVisible { get; set; }
        bool IsNote { get; set; }
        /// <summary>
        /// Getter-only, so callers change menu entries inside the existing collection rather than
        /// replacing it.
        /// </summary>
        ObservableCollection<MenuItemM> ContextMenuItems { get; }
    }
}
