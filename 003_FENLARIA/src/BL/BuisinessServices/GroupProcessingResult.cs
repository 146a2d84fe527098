/*
 * Holds the outcome of processing groups: the areas and tags collected, the ids of processed
 * groups, a count of removed duplicates and a cancellation flag.
 */
using Autodesk.Revit.DB;

namespace FENLARIA.BL.BuisinessServices
{
  public class GroupProcessingResult
  {
    public List<Area> Areas { get; set; } = new List<Area>();
    public List<AreaTag> AreaTags { get; set; } = new List<AreaTag>();
    public List<ElementId> GroupsProcessed { get; set; } = new List<ElementId>();
    public int DuplicatesRemoved { get; set; } = 0;
    public bool UserCancelled { get; set; } = false;
    /// <summary>
    /// Defaults to ProcessInPlace when not set.
    /// </summary>
    public GroupHandlingOption HandlingOption { get; set; } = GroupHandlingOption.ProcessInPlace;
  }
}
