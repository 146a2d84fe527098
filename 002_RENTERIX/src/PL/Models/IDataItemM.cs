/*
 * Declares the common shape of catalog data items: id, description, closed and opened icons, an
 * optional sub-icon, and a note flag. It extends ICloneable.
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
    /// Getter only, so implementers supply the collection and callers change only its contents.
    /// </summary>
    ObservableCollection<MenuItemM> ContextMenuItems { get; }
  }
}
