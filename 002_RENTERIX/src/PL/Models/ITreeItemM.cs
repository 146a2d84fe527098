/*
 * Declares a catalog tree node with a unit, quantity and price, nested Children, and an attached
 * IDataItemM payload. FilterTreeViewItem takes search text and returns a bool.
 */
using System.Collections.ObjectModel;

namespace RENTERIX.PL.Models
{
  public interface ITreeItemM
  {
    ObservableCollection<TreeItemM> Children { get; set; }

    string ItemId { get; set; }

    string Description { get; set; }

    string Unit { get; set; }

    int Quantity { get; set; }

    double Price { get; set; }

    bool IsExpanded { get; set; }

    bool IsVisible { get; set; }

    bool IsMatchSearchCriteria { get; set; }

    bool IsNote { get; set; }

    IDataItemM Data { get; set; }

    bool FilterTreeViewItem(string searchText);
  }
}
