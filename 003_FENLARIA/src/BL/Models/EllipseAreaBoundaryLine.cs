/*
 * Boundary segment that is an ellipse arc. Besides the shared start and end points, it keeps a
 * center, an X and a Y radius, and an X and a Y direction point, all set by the constructor.
 * BaseAreaBM.Valid reports any segment of this type when ellipse validation is on.
 */
#nullable disable
namespace FENLARIA.BL.Models
{
  public class EllipseAreaBoundaryLine : BaseAreaBoundaryLine
  {
    private BasePoint center;
    private double radiusX;
    private double radiusY;
    private BasePoint directionX;
    private BasePoint directionY;

    public BasePoint Center
    {
      get => center;
      set => center = value;
    }

    public double RadiusX
    {
      get => radiusX;
      set => radiusX = value;
    }

    public double RadiusY
    {
      get => radiusY;
      set => radiusY = value;
    }

    public BasePoint DirectionX
    {
      get => directionX;
      set => directionX = value;
    }

    public BasePoint DirectionY
    {
      get => directionY;
      set => directionY = value;
    }

    public EllipseAreaBoundaryLine(
      string id,
      BasePoint sp,
      BasePoint ep,
      BasePoint cp,
      double radX,
      double radY,
      BasePoint dirX,
      BasePoint dirY)
      : base(id, sp, ep)
    {
      Center = cp;
      RadiusX = radX;
      RadiusY = radY;
      DirectionX = dirX;
      DirectionY = dirY;
    }
  }
}
