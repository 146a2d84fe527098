/*
 * Finds the outline of a 2D point set. GetBoundary drops duplicate coordinates and builds a convex
 * hull by monotone chain. It then works a queue of hull edges, replacing an edge with two edges
 * through an inner point whenever the checks pass. Cross, SqDist and SqSegDist supply the
 * orientation and squared-distance tests for both stages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVROLIN.Concaveman.Algorithms
{
    /// <summary>
    /// Point does not override Equals, so Except, IndexOf, Remove and == below compare by
    /// reference.
    /// </summary>
    public class Point
    {
        public double X { get; }
        public double Y { get; }
        public Point(double x, double y) { X = x; Y = y; }
    }

    /// <summary>
    /// Concave hull of a point set: starts from the convex hull and digs each edge in towards the
    /// nearest inner point while that point is closer to the edge than edge length / Concavity,
    /// lies nearer this edge than its neighbours and adds no crossing edge.
    /// </summary>
    public class PointsWrapSrv : IPointsWrapSrv
    {
        /// <summary>
        /// One shared instance, so setting Concavity on it changes the result for every caller.
        /// </summary>
        public static PointsWrapSrv Instance { get; } = new();
        /// <summary>
        /// With 2, an edge of length 10 gives maxSqLen 100 / 4 = 25, so a point must lie within 5
        /// of the edge.
        /// </summary>
        public double Concavity { get; set; } = 2;

        public List<Point> GetBoundary(List<Point> points)
        {
            // Keeping the first instance per coordinate pair means the hull and inner lists share
            // the same objects, which the reference comparisons need.
            var pts = points.GroupBy(p => (p.X, p.Y)).Select(g => g.First()).ToList();
            var hull = ConvexHull(pts);
            // Fewer than three points, or all collinear points, give a hull of at most two points,
            // which is returned unchanged.
            if (hull.Count < 3) return hull;
            var inner = pts.Except(hull).ToList();
            double sqConcavity = Concavity * Concavity;
            // Each edge is looked up again by its start point at dequeue, so its end is whatever
            // follows that point after later insertions.
            var queue = new Queue<Point>(hull); // each edge is (start, next of start in hull)
            while (queue.Count > 0)
            {
                var a = queue.Dequeue();
                int i = hull.IndexOf(a);
                var b = hull[(i + 1) % hull.Count];
                var prev = hull[(i - 1 + hull.Count) % hull.Count];
                var next = hull[(i + 2) % hull.Count];
                double maxSqLen = SqDist(a, b) / sqConcavity;
                Point found = null;
                // Candidates are tried nearest first, and the first one passing every check is
                // used.
                foreach (var p in inner.Where(p => SqSegDist(p, a, b) <= maxSqLen).OrderBy(p => SqSegDist(p, a, b)))
                {
                    double d = SqSegDist(p, a, b);
                    if (d < SqSegDist(p, prev, a) && d < SqSegDist(p, b, next) &&
                        NoIntersections(hull, a, p) && NoIntersections(hull, p, b)) { found = p; break; }
                }
                // Also rejects a point farther than sqrt(maxSqLen) from both ends, e.g. more than
                // 5 from each end of a length-10 edge.
                if (found == null || Math.Min(SqDist(found, a), SqDist(found, b)) > maxSqLen) continue;
                hull.Insert(i + 1, found);
                inner.Remove(found);
                // Both new edges, a→found and found→b, are queued to be dug further.
                queue.Enqueue(a);
                queue.Enqueue(found);
            }
            return hull;
        }

        private static List<Point> ConvexHull(List<Point> pts)
        {
            var sorted = pts.OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            if (sorted.Count < 3) return sorted;
            var lower = new List<Point>();
            var upper = new List<Point>();
            foreach (var p in sorted)
            {
                while (lower.Count >= 2 && Cross(lower[^2], lower[^1], p) <= 0) lower.RemoveAt(lower.Count - 1);
                lower.Add(p);
            }
            for (int k = sorted.Count - 1; k >= 0; k--)
            {
                var p = sorted[k];
                while (upper.Count >= 2 && Cross(upper[^2], upper[^1], p) <= 0) upper.RemoveAt(upper.Count - 1);
                upper.Add(p);
            }
            // The last point of each chain is the first point of the other, so it is removed to
            // avoid listing it twice.
            lower.RemoveAt(lower.Count - 1);
            upper.RemoveAt(upper.Count - 1);
            return lower.Concat(upper).ToList();
        }

        private static bool NoIntersections(List<Point> hull, Point a, Point b)
        {
            for (int k = 0; k < hull.Count; k++)
            {
                var c = hull[k];
                var d = hull[(k + 1) % hull.Count];
                // Hull edges that share an endpoint with a–b are skipped, because touching at a
                // shared vertex is not a crossing.
                if (c == a || c == b || d == a || d == b) continue;
                // Both strict products must be negative, so only proper crossings count and
                // collinear or end touches pass.
                if (Cross(a, b, c) * Cross(a, b, d) < 0 && Cross(c, d, a) * Cross(c, d, b) < 0) return false;
            }
            return true;
        }

        /// <summary>
        /// Positive when o→a→b turns counter-clockwise.
        /// </summary>
        private static double Cross(Point o, Point a, Point b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);

        private static double SqDist(Point a, Point b) => (a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y);

        private static double SqSegDist(Point p, Point a, Point b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, len = dx * dx + dy * dy;
            // t is the projection clamped to the segment; e.g. a(0,0), b(10,0), p(5,3) gives t
            // 0.5, nearest (5,0) and result 9.
            double t = len == 0 ? 0 : Math.Clamp(((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len, 0, 1);
            return SqDist(p, new Point(a.X + t * dx, a.Y + t * dy));
        }
    }
}
