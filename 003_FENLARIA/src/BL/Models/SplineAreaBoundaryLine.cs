/*
 * Spline boundary segment with no extra data. BaseAreaBM.Valid reports it when spline validation
 * is on.
 */
#nullable disable

namespace FENLARIA.BL.Models
{
  public class SplineAreaBoundaryLine : BaseAreaBoundaryLine
  {
    public SplineAreaBoundaryLine(string id, BasePoint sp, BasePoint ep)
      : base(id, sp, ep)
    {
    }
  }
}
