/*
 * Holds a selection sorted into groups, areas and area tags.
 */
using Autodesk.Revit.DB;

namespace FENLARIA.BL.BuisinessServices
{
  internal sealed class SelectionCategories
  {
    public List<Group> Groups { get; } = new List<Group>();
    public List<Area> Areas { get; } = new List<Area>();
    public List<AreaTag> AreaTags { get; } = new List<AreaTag>();
    /// <summary>
    /// Because this is a set, adding a group id that is already present has no effect.
    /// </summary>
    public HashSet<ElementId> ProcessedGroupIds { get; } = new HashSet<ElementId>();
  }
}
