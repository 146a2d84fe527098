/*
 * Boundary segment shaped as an arc, keeping one extra point on the arc besides the shared start
 * and end points.
 */
#nullable disable
namespace FENLARIA.BL.Models
{
  public class ArcAreaBoundaryLine : BaseAreaBoundaryLine
  {
    private BasePoint pointOnArc;

    public BasePoint PointOnArc
    {
      get => pointOnArc;
      set => pointOnArc = value;
    }

    public ArcAreaBoundaryLine(string id, BasePoint sp, BasePoint ep, BasePoint poa)
      : base(id, sp, ep)
    {
      PointOnArc = poa;
    }
  }
}
