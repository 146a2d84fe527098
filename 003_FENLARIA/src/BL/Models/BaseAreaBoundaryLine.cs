/*
 * Holds one segment of an area boundary as an Id plus start and end points, with subclasses adding
 * shape data. BaseAreaBM.Valid treats a segment with a null Id as a gap in the boundary.
 */
#nullable disable

namespace FENLARIA.BL.Models
{
  public class BaseAreaBoundaryLine
  {
    private string id;
    private BasePoint startPoint;
    private BasePoint endPoint;

    public string Id
    {
      get => id;
      set => id = value;
    }

    public BasePoint StartPoint
    {
      get => startPoint;
      set => startPoint = value;
    }

    public BasePoint EndPoint
    {
      get => endPoint;
      set => endPoint = value;
    }

    public BaseAreaBoundaryLine(string id, BasePoint sp, BasePoint ep)
    {
      Id = id;
      StartPoint = sp;
      EndPoint = ep;
    }
  }
}
