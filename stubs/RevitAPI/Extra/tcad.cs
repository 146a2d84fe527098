// Stand-in for Revit's API (RevitAPI.dll): Room.IsPointInRoom, used by the catalog library (added by tcad).
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Architecture
{
    public partial class Room
    {
        /// <summary>True when the point lies inside the room's outer boundary and outside its islands (plan view).</summary>
        public bool IsPointInRoom(XYZ point)
        {
            var loops = GetBoundarySegments(new SpatialElementBoundaryOptions());
            if (loops.Count == 0) return false;
            if (!Inside(loops[0], point)) return false;
            return !loops.Skip(1).Any(l => Inside(l, point));
        }

        private static bool Inside(IList<BoundarySegment> loop, XYZ p)
        {
            var pts = loop.SelectMany(s => s.GetCurve().Tessellate().Take(s.GetCurve().Tessellate().Count - 1)).ToList();
            bool inside = false;
            for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
            {
                if ((pts[i].Y > p.Y) != (pts[j].Y > p.Y)
                    && p.X < (pts[j].X - pts[i].X) * (p.Y - pts[i].Y) / (pts[j].Y - pts[i].Y) + pts[i].X)
                    inside = !inside;
            }
            return inside;
        }
    }
}
