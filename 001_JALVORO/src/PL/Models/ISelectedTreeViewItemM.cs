/*
 * Defines a selection tree node whose children are concrete SelectedTreeViewItemM objects, with
 * flags for visibility, expansion, IsRvtObj and IsInstance.
 */
using System.Collections.ObjectModel;

namespace RENTERIX.PL.Models
{
    public interface ISelectedTreeViewItemM
    {
        ObservableCollection<SelectedTreeViewItemM> Childs { get; set; }
        string Title { get; set; }
        bool IsRvtObj { get; set; }
        bool IsVisible { get; set; }
        bool IsExpanded { get; set; }
        bool IsInstance { get; set; }
    }
}
