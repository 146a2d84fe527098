/*
 * Declares a recursive node for the selected-items tree; Childs holds the concrete node type.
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
