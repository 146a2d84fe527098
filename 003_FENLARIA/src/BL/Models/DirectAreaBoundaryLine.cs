/*
 * Straight boundary segment that adds nothing to the base start and end points.
 */
#nullable disable

namespace FENLARIA.BL.Models
{
  public class DirectAreaBoundaryLine : BaseAreaBoundaryLine
  {
    public DirectAreaBoundaryLine(string id, BasePoint sp, BasePoint ep)
      : base(id, sp, ep)
    {
    }
  }
}
