/*
 * Defines a catalog tree node that holds unit, quantity and price, child nodes and an IDataItemM,
 * plus flags for expansion, visibility, notes and search matching.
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

        /// <summary>
        /// Implementations decide how searchText is matched and how that relates to
        /// IsMatchSearchCriteria.
        /// </summary>
        bool FilterTreeViewItem(string searchText);
    }
}
