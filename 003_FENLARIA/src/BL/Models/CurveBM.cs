/*
 * Plain holder for a curve's start and end points, both set by the constructor and open to change
 * afterwards.
 */
#nullable disable

namespace FENLARIA.BL.Models
{
  public class CurveBM
  {
    private BasePoint startPoint;
    private BasePoint endPoint;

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

    public CurveBM(BasePoint startPoint, BasePoint endPoint)
    {
      StartPoint = startPoint;
      EndPoint = endPoint;
    }
  }
}
