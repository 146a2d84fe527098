/*
 * Pairs a polygon's vertex list with one point, stored as public fields.
 */
using FENLARIA.BL;
using FENLARIA.SL;

namespace FENLARIA.BL.AutoBoundary
{
    public class PolygonWithPoint(List<Point2D> vertices, Point2D point)
    {
        public List<Point2D> Polygon = vertices;
        public Point2D Point = point;
    }
}
