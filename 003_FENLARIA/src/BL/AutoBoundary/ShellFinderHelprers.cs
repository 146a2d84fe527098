using FENLARIA.BL;
using FENLARIA.DAL.Connect;
using FENLARIA.SL;

namespace FENLARIA.BL.AutoBoundary
{
    /// <summary>
    ///     DoublyConnectedEdgeList (DCEL)
    /// </summary>
    public class HalfEdge(int fromId, int toId, BaseLine owner)
    {
        public int FromId = fromId;
        public int ToId = toId;
        public BaseLine Owner = owner;
        /// <summary>
        /// Set by FindOuterShell for every half-edge it traces and never cleared there, so a
        /// half-edge list can go through that method only once.
        /// </summary>
        public bool Used = false;
    }

    internal class PolygonWithPoint(List<Point2D> vertices, Point2D point)
    {
        public List<Point2D> Vertices = vertices;
        public Point2D Point = point;
    }

    public class Vertex(Point2D p)
    {
        public Point2D P = p;
    }

    public class Contour
    {
        public List<Point2D> Vertices = [];
        public List<BaseLine> Edges = [];
        /// <summary>
        /// Signed. GetContoursParameters keeps only negative contours whose magnitude reaches
        /// minArea.
        /// </summary>
        public double Area = 0;
    }

    public class InnerContoursResult
    {
        public List<BaseLine> Lines = [];
        public List<Point2D> Points = [];
        public List<Contour> Contours = [];
    }
}
