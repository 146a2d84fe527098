/*
 * Splits a mixed list of straight segments and circular arcs wherever they cross, touch or
 * overlap, and returns the pieces with duplicates removed. SplitLines gives each input curve a
 * sorted set of breakpoints, each keyed by a 0..1 position along that curve. It fills these sets
 * from pairwise line-line, line-arc and arc-arc tests, then rebuilds pieces between consecutive
 * breakpoints and drops very short ones. Deduplicate then merges pieces that match within Tol in
 * either direction. Intersection results are snapped to exact endpoints, so one location reached
 * from different pairings stores identical coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using FENLARIA.SL;

namespace FENLARIA.BL.AutoBoundary
{
    /// <summary>
    /// All members are static and the class keeps no mutable state; each SplitLines call builds and
    /// discards its own breakpoint dictionaries.
    /// </summary>
    public static class LineSplitter
    {
        /// <summary>
        /// One shared tolerance used in several roles: a distance for endpoint snapping and circle
        /// tests, a parameter margin in segment intersection and overlap, a radian margin in arc
        /// range checks, and the cross-product threshold in ArcTolComparer.Orientation.
        /// </summary>
        private static double Tol => 0.01;
        /// <summary>
        /// Pieces whose two breakpoints are this close or closer are not emitted when curves are
        /// rebuilt.
        /// </summary>
        private static double MinLength => 0.002604166667;

        /// <summary>
        /// A breakpoint on a straight line: T is the projection parameter (0 at StartPoint, 1 at
        /// EndPoint) and Pt is the exact coordinate that becomes a piece endpoint.
        /// </summary>
        private readonly struct ParamPoint : IComparable<ParamPoint>
        {
            public double T { get; }
            public Point2D Pt { get; }

            public ParamPoint(double t, Point2D pt)
            {
                T = t;
                Pt = pt;
            }

            public int CompareTo(ParamPoint other)
            {
                // 相对参数容差：按线长折算
                double segLen = Pt.GetDistanceTo(other.Pt);
                if (segLen < 1e-9) segLen = 1e-9;

                // The tolerance depends on the distance between the two compared points, not on
                // the line. For points 5 apart, 0.01/5 = 0.002, which is clamped to 0.001. For
                // points 20 apart the tolerance is 0.0005. For coincident points it is clamped to
                // 0.001.
                double paramTol = Tol / segLen;              // 希望对应约 Tol 的空间距离
                paramTol = Math.Min(Math.Max(paramTol, 1e-9), 1e-3); // 夹紧一下

                double d = T - other.T;
                // Returning 0 makes SortedSet.Add treat the new point as already present, so it is
                // ignored and the point stored first at that position is kept.
                if (Math.Abs(d) <= paramTol) return 0;
                return d < 0 ? -1 : 1;
            }
        }

        /// <summary>
        /// A breakpoint on an arc; Cos holds the 0..1 phase from PhaseOnArc (or 0/1 for the arc's
        /// own ends), not a cosine, and Pt is the exact coordinate.
        /// </summary>
        private readonly struct ParamAngle : IComparable<ParamAngle>
        {
            public double Cos { get; }
            public Point2D Pt { get; }

            public ParamAngle(double t, Point2D pt)
            {
                Cos = t;
                Pt = pt;
            }

            public int CompareTo(ParamAngle other)
            {
                // 相对参数容差：按线长折算
                double segLen = Pt.GetDistanceTo(other.Pt);
                if (segLen < 1e-9) segLen = 1e-9;

                double paramTol = Tol / segLen;              // 希望对应约 Tol 的空间距离
                paramTol = Math.Min(Math.Max(paramTol, 1e-9), 1e-3); // 夹紧一下

                // Same tolerance rule as ParamPoint.CompareTo, applied to the arc phase, so
                // near-equal phases collapse into the breakpoint recorded first.
                double d = Cos - other.Cos;
                if (Math.Abs(d) <= paramTol) return 0;
                return d < 0 ? -1 : 1;
            }
        }

        /// <summary>
        /// Keys the breakpoint dictionaries by object identity, so two input curves with identical
        /// geometry still get separate breakpoint sets and are only merged later by Deduplicate.
        /// </summary>
        private class RefComparer<T> : IEqualityComparer<T> where T : class
        {
            public bool Equals(T? x, T? y) => ReferenceEquals(x, y);
            public int GetHashCode(T obj) => obj.GetHashCode();
        }

        /// <summary>
        /// Treats two segments as equal when their endpoints match under Point2D.IsEqualTo in the
        /// same or reversed order; the hash is built so reversed segments land in the same bucket.
        /// </summary>
        private class SegmentTolComparer : IEqualityComparer<DirectLine>
        {
            public bool Equals(DirectLine? a, DirectLine? b)
            {
                if (a == null || b == null) return false;

                return (a.StartPoint.IsEqualTo(b.StartPoint) && a.EndPoint.IsEqualTo(b.EndPoint))
                    || (a.StartPoint.IsEqualTo(b.EndPoint) && a.EndPoint.IsEqualTo(b.StartPoint));
            }

            public int GetHashCode(DirectLine a)
            {
                // 端点排序后再量化，保证正反向同一条线得到相同哈希
                (double X1, double Y1, double X2, double Y2) key;
                // Endpoints are put in a canonical order before hashing: by Y when the X values
                // are within Tol (near-vertical lines), otherwise by X, so A→B and B→A produce the
                // same key.
                if (Math.Abs(a.StartPoint.X - a.EndPoint.X) <= Tol
                    ? a.StartPoint.Y <= a.EndPoint.Y
                    : a.StartPoint.X < a.EndPoint.X)
                    key = (a.StartPoint.X, a.StartPoint.Y, a.EndPoint.X, a.EndPoint.Y);
                else
                    key = (a.EndPoint.X, a.EndPoint.Y, a.StartPoint.X, a.StartPoint.Y);

                return HashCode.Combine(Quantize(key.X1), Quantize(key.Y1), Quantize(key.X2), Quantize(key.Y2));
            }

            /// <summary>
            /// Snaps a coordinate to a grid of Tol cells; for example 1.004/0.01 = 100.4 rounds to
            /// 100, and 1.006 rounds to 101.
            /// </summary>
            internal static long Quantize(double v) => (long)Math.Round(v / Tol);
        }

        /// <summary>
        /// Equality for arcs: same supporting circle, the same endpoints in either order, and
        /// bulges on the same side of the chord, with each arc's OnArcPoint lying on the other arc.
        /// </summary>
        private class ArcTolComparer : IEqualityComparer<ArcLine>
        {
            /// <summary>点 c 相对有向线 a→b 的方位：1 左侧，-1 右侧，0 共线（容差内）。</summary>
            private static int Orientation(Point2D a, Point2D b, Point2D c, double tol)
            {
                double abX = b.X - a.X;
                double abY = b.Y - a.Y;
                double acX = c.X - a.X;
                double acY = c.Y - a.Y;
                // The cross product is compared with tol directly, without dividing by the
                // lengths, so the collinear band widens or narrows with chord and offset length.
                double cross = abX * acY - abY * acX;
                if (Math.Abs(cross) <= tol) return 0;
                return cross > 0 ? 1 : -1;
            }

            public bool Equals(ArcLine? a, ArcLine? b)
            {
                if (a == null || b == null) return false;

                if (!SameCircle(a, b)) return false;

                bool sameEnds = (a.StartPoint.IsEqualTo(b.StartPoint) && a.EndPoint.IsEqualTo(b.EndPoint))
                    || (a.StartPoint.IsEqualTo(b.EndPoint) && a.EndPoint.IsEqualTo(b.StartPoint));
                if (!sameEnds) return false;

                int sideA = Orientation(a.StartPoint, a.EndPoint, a.OnArcPoint, Tol);
                // Both sides are measured against a's chord, so a reversed b still gets a
                // comparable side value.
                int sideB = Orientation(a.StartPoint, a.EndPoint, b.OnArcPoint, Tol);
                if (sideA != sideB) return false;

                // The mutual on-arc checks separate arcs with shared ends on the same side but
                // different sweeps, which the side test alone would allow.
                if (!IsPointOnArc(a, b.OnArcPoint)) return false;
                if (!IsPointOnArc(b, a.OnArcPoint)) return false;
                return true;
            }

            public int GetHashCode(ArcLine a)
            {
                Point2D center = a.GetCircleCenter();
                double r = a.GetRadius();
                Point2D s = a.StartPoint;
                Point2D e = a.EndPoint;

                (Point2D P1, Point2D P2) ends = (Math.Abs(s.X - e.X) <= Tol ? s.Y <= e.Y : s.X < e.X)
                    ? (s, e)
                    : (e, s);
                // The side is taken relative to the canonically ordered chord, so an arc and its
                // reversed copy hash alike.
                int side = Orientation(ends.P1, ends.P2, a.OnArcPoint, Tol);

                // Every field is quantized to the Tol grid, so arcs that compare equal usually
                // share a hash. Values that straddle a rounding boundary can still hash
                // differently.
                return HashCode.Combine(
                    Quantize(ends.P1.X), Quantize(ends.P1.Y),
                    Quantize(ends.P2.X), Quantize(ends.P2.Y),
                    Quantize(center.X), Quantize(center.Y),
                    Quantize(r), side);
            }

            internal static long Quantize(double v) => (long)Math.Round(v / Tol);
        }

        /// <summary>
        /// Returns an empty list for null or empty input. Only DirectLine and ArcLine items are
        /// processed. When keepElementId is false, every output piece gets an empty ElementId.
        /// </summary>
        public static List<BaseLine> SplitLines(List<BaseLine> lines, bool keepElementId = true)
        {
            LogSrv.Instance.Debug($"SplitLines start: input count = {lines?.Count ?? 0}, keepElementId = {keepElementId}");

            if (lines == null || lines.Count == 0)
            {
                LogSrv.Instance.Warn("SplitLines: no input lines.");
                return new List<BaseLine>();
            }

            // BaseLine items of any other type are not collected here, so they are absent from the
            // result.
            List<DirectLine> directLines = lines.OfType<DirectLine>().ToList();
            List<ArcLine> arcLines = lines.OfType<ArcLine>().ToList();
            LogSrv.Instance.Debug($"SplitLines: direct lines = {directLines.Count}, arcs = {arcLines.Count}.");

            int lineLineHits = 0;
            int overlapHits = 0;
            int lineArcHits = 0;
            int arcArcHits = 0;
            int lineSegments = 0;
            int arcSegments = 0;

            var linePoints = new Dictionary<DirectLine, SortedSet<ParamPoint>>(new RefComparer<DirectLine>());
            var arcPoints = new Dictionary<ArcLine, SortedSet<ParamAngle>>(new RefComparer<ArcLine>());

            // 每条线先放入自身的两个端点
            foreach (DirectLine line in directLines)
            {
                // Each line's own endpoints go in first at exactly 0 and 1, so any later
                // intersection within tolerance of an end is ignored and the original endpoint
                // coordinates are kept.
                linePoints[line] = new SortedSet<ParamPoint>();
                Add(linePoints, line, 0.0, line.StartPoint);
                Add(linePoints, line, 1.0, line.EndPoint);
            }

            foreach (ArcLine arc in arcLines)
            {
                arcPoints[arc] = new SortedSet<ParamAngle>();
                Add(arcPoints, arc, 0.0, arc.StartPoint);
                Add(arcPoints, arc, 1.0, arc.EndPoint);
            }

            // 直线 - 直线
            for (int i = 0; i < directLines.Count; i++)
            {
                for (int j = i + 1; j < directLines.Count; j++)
                {
                    DirectLine a = directLines[i];
                    DirectLine b = directLines[j];

                    // TrySegmentIntersection yields at most one point per pair. Collinear overlaps
                    // with several shared points are covered by the SplitOverlap branch below.
                    if (TrySegmentIntersection(a, b, out var cross))
                    {
                        Add(linePoints, a, ParamOnLine(a, cross!), cross!);
                        Add(linePoints, b, ParamOnLine(b, cross!), cross!);
                        lineLineHits++;
                    }

                    // Both tests run for every pair, so a collinear pair can also record the
                    // touching point found by TrySegmentIntersection.
                    if (SameSupportingLine(a, b))
                    {
                        SplitOverlap(a, b, linePoints);
                        overlapHits++;
                    }
                }
            }

            // 直线 - 圆弧
            foreach (DirectLine line in directLines)
            {
                foreach (ArcLine arc in arcLines)
                {
                    // Proper crossings come first; the endpoint checks below then catch
                    // T-junctions where one curve ends on the other.
                    List<Point2D> hits = SegmentArcIntersections(line, arc).ToList();
                    lineArcHits += hits.Count;

                    foreach (Point2D pt in hits)
                    {
                        Add(linePoints, line, ParamOnLine(line, pt), pt);
                        Add(arcPoints, arc, PhaseOnArc(arc, pt), pt);
                    }

                    // 直线端点落在圆弧上
                    if (TryPointOnArc(line.StartPoint, arc, out double tStart, out Point2D? pStart))
                        Add(arcPoints, arc, tStart, pStart ?? line.StartPoint);
                    if (TryPointOnArc(line.EndPoint, arc, out double tEnd, out Point2D? pEnd))
                        Add(arcPoints, arc, tEnd, pEnd ?? line.EndPoint);

                    // 圆弧端点落在直线上
                    if (TryPointOnSegment(arc.StartPoint, line.StartPoint, line.EndPoint, Tol, out double sT, out Point2D? sPt))
                        Add(linePoints, line, sPt != null ? ParamOnLine(line, sPt) : sT, sPt ?? arc.StartPoint);
                    // If the arc endpoint snapped to a line endpoint, ParamOnLine gives exactly 0
                    // or 1. Otherwise the clamped projection parameter is used, but the stored
                    // point is the arc endpoint itself, so both curves share one coordinate.
                    if (TryPointOnSegment(arc.EndPoint, line.StartPoint, line.EndPoint, Tol, out double eT, out Point2D? ePt))
                        Add(linePoints, line, ePt != null ? ParamOnLine(line, ePt) : eT, ePt ?? arc.EndPoint);
                }
            }

            // 圆弧 - 圆弧
            for (int i = 0; i < arcLines.Count; i++)
            {
                for (int j = i + 1; j < arcLines.Count; j++)
                {
                    ArcLine a = arcLines[i];
                    ArcLine b = arcLines[j];

                    // Tangent circles can return the same point twice; the second copy compares
                    // equal in the sorted set and is dropped.
                    List<Point2D> hits = ArcArcIntersections(a, b).ToList();
                    arcArcHits += hits.Count;

                    foreach (Point2D pt in hits)
                    {
                        Add(arcPoints, a, PhaseOnArc(a, pt), pt);
                        Add(arcPoints, b, PhaseOnArc(b, pt), pt);
                    }

                    // Arcs on one circle yield no points from ArcArcIntersections, so their
                    // overlaps are split by MergeOverlap instead.
                    if (SameCircle(a, b))
                        MergeOverlap(a, b, arcPoints);
                }
            }

            var result = new List<BaseLine>();

            // 按断点重建直线段
            foreach (KeyValuePair<DirectLine, SortedSet<ParamPoint>> kv in linePoints)
            {
                DirectLine source = kv.Key;
                // Consecutive sorted breakpoints bound each piece; a line with only its two
                // endpoints yields one piece spanning the whole line.
                List<ParamPoint> points = kv.Value.OrderBy(p => p.T).ToList();

                for (int k = 0; k + 1 < points.Count; k++)
                {
                    Point2D p0 = points[k].Pt;
                    Point2D p1 = points[k + 1].Pt;

                    if (Distance(p0, p1) <= MinLength)
                        continue;

                    // Pieces inherit WallThickness, Offset and BoundaryType from their source
                    // line; only the ElementId depends on keepElementId.
                    var piece = new DirectLine(keepElementId ? source.ElementId : string.Empty, p0, p1, source.WallThickness, source.Offset);
                    piece.BoundaryType = source.BoundaryType;
                    result.Add(piece);
                    lineSegments++;
                }
            }

            // 按断点重建圆弧段
            foreach (KeyValuePair<ArcLine, SortedSet<ParamAngle>> kv in arcPoints)
            {
                ArcLine arc = kv.Key;
                // Arc pieces are ordered by phase, which runs from StartPoint to EndPoint along
                // the sweep direction NormalizeArc gives.
                List<ParamAngle> points = kv.Value.OrderBy(p => p.Cos).ToList();

                for (int k = 0; k + 1 < points.Count; k++)
                {
                    double t0 = points[k].Cos;
                    Point2D p0 = points[k].Pt;
                    double t1 = points[k + 1].Cos;
                    Point2D p1 = points[k + 1].Pt;

                    if (Distance(p0, p1) <= MinLength)
                        continue;

                    // 整段圆弧未被拆分
                    if (Math.Abs(t0) <= 1e-12 && Math.Abs(t1 - 1.0) <= 1e-12)
                    {
                        // Only phases 0 and 1 are adjacent here, so the arc was not split. With
                        // keepElementId the original arc object is returned as-is; otherwise an
                        // equivalent copy with an empty ElementId is used.
                        var whole = new ArcLine(keepElementId ? arc.ElementId : string.Empty, arc.StartPoint, arc.EndPoint, arc.OnArcPoint, arc.Offset);
                        whole.BoundaryType = arc.BoundaryType;
                        result.Add(keepElementId ? arc : whole);
                        arcSegments++;
                        break;
                    }

                    // The piece's third point is placed at the phase midpoint, so it follows the
                    // original bulge. For phases 0 and 0.5, tMid is 0.25: a quarter of the way
                    // along the sweep.
                    double tMid = (t0 + t1) * 0.5;
                    Point2D mid = PointAtArcParam(arc, tMid);
                    var piece = new ArcLine(keepElementId ? arc.ElementId : string.Empty, p0, p1, mid, arc.Offset);
                    piece.BoundaryType = arc.BoundaryType;
                    result.Add(piece);
                    arcSegments++;
                }
            }

            LogSrv.Instance.Debug(
                $"SplitLines: line-line = {lineLineHits}, overlap = {overlapHits}, line-arc = {lineArcHits}, arc-arc = {arcArcHits}, " +
                $"line pieces = {lineSegments}, arc pieces = {arcSegments}, total = {result.Count}.");

            int before = result.Count;
            // Duplicates arise when overlapping inputs produce the same piece from each source
            // curve.
            result = Deduplicate(result);
            if (before != result.Count)
                LogSrv.Instance.Debug($"SplitLines: removed {before - result.Count} duplicates, result count = {result.Count}.");
            else
                LogSrv.Instance.Debug($"SplitLines: no duplicates, result count = {result.Count}.");

            return result;
        }

        /// <summary>
        /// Plain Euclidean distance, used only for the MinLength filter.
        /// </summary>
        private static double Distance(Point2D a, Point2D b)
            => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        /// <summary>
        /// Creates the set on first use; duplicates within the ParamPoint tolerance are ignored by
        /// the set.
        /// </summary>
        private static void Add(Dictionary<DirectLine, SortedSet<ParamPoint>> dic, DirectLine line, double t, Point2D pt)
        {
            if (!dic.TryGetValue(line, out var set))
            {
                set = new SortedSet<ParamPoint>();
                dic[line] = set;
            }
            set.Add(new ParamPoint(t, pt));
        }

        /// <summary>
        /// Used for overlap splice points, where the parameter must come from projection onto the
        /// receiving line.
        /// </summary>
        private static void AddByPoint(Dictionary<DirectLine, SortedSet<ParamPoint>> dic, DirectLine line, Point2D pt)
        {
            // 按点在直线上的投影参数记录断点
            double t = ParamOnLine(line, pt);
            Add(dic, line, t, pt);
        }

        /// <summary>
        /// Arc counterpart of Add; same first-recorded-wins behaviour through ParamAngle.CompareTo.
        /// </summary>
        private static void Add(Dictionary<ArcLine, SortedSet<ParamAngle>> dic, ArcLine arc, double t, Point2D pt)
        {
            if (!dic.TryGetValue(arc, out var set))
            {
                set = new SortedSet<ParamAngle>();
                dic[arc] = set;
            }
            set.Add(new ParamAngle(t, pt));
        }

        private static bool SameSupportingLine(DirectLine a, DirectLine b)
        {
            // 方向叉积接近 0：平行或共线
            Point2D dA = new Point2D(a.EndPoint.X - a.StartPoint.X, a.EndPoint.Y - a.StartPoint.Y);
            Point2D dB = new Point2D(b.EndPoint.X - b.StartPoint.X, b.EndPoint.Y - b.StartPoint.Y);

            double cross = dA.X * dB.Y - dA.Y * dB.X;
            // The threshold applies to the raw cross product of the unnormalized direction
            // vectors, so it shrinks in relative terms as the lines get longer.
            if (Math.Abs(cross) > 1e-9)
                return false;

            // 平行的话，再看 b.StartPoint 是否在 a 所在直线上（或者整段重合）
            return b.StartPoint.IsOnLine(a);
        }

        /// <summary>
        /// Records both ends of the shared interval on each of two lines with the same supporting
        /// line. Example: a (0,0)-(10,0) and b (4,0)-(15,0). On a the interval is 0.4..1.0, giving
        /// breaks at (4,0) and (10,0). On b, a projects to about -0.364..0.545, clamped to
        /// 0..0.545, giving the same two points.
        /// </summary>
        private static void SplitOverlap(
            DirectLine a,
            DirectLine b,
            Dictionary<DirectLine, SortedSet<ParamPoint>> dic)
        {
            // 两条线：a: P1->P2, b: Q1->Q2，方向大致相同，只有部分重叠

            Point2D aP1 = a.StartPoint;
            Point2D aP2 = a.EndPoint;
            Point2D bQ1 = b.StartPoint;
            Point2D bQ2 = b.EndPoint;

            // 先把 b 的端点投影到 a 上，求出 t 区间
            double tB1 = ParamOnLine(a, bQ1);
            double tB2 = ParamOnLine(a, bQ2);

            // 裁剪到 [0,1]
            double tStart = Math.Max(0.0, Math.Min(tB1, tB2));
            // The early exit below compares a parameter span with Tol, so the minimum overlap is
            // Tol times a's length and is judged on a only.
            double tEnd = Math.Min(1.0, Math.Max(tB1, tB2));

            // 如果重叠区间长度太短，就不按重叠处理
            if (tEnd - tStart <= Tol)
                return;

            // 计算重叠区间的端点坐标
            Point2D oStart = PointAt(aP1, aP2, tStart);
            Point2D oEnd = PointAt(aP1, aP2, tEnd);

            // 在线 a 上记录重叠区域的两个端点
            Add(dic, a, Clamp01(tStart), oStart);
            Add(dic, a, Clamp01(tEnd), oEnd);

            // 对线 b 也做相同的区间端点记录
            double tA1 = ParamOnLine(b, aP1);
            // The interval on b is recomputed from a's endpoints, so each line stores coordinates
            // interpolated along itself.
            double tA2 = ParamOnLine(b, aP2);
            double tStartB = Math.Max(0.0, Math.Min(tA1, tA2));
            double tEndB = Math.Min(1.0, Math.Max(tA1, tA2));

            Point2D oStartB = PointAt(bQ1, bQ2, tStartB);
            Point2D oEndB = PointAt(bQ1, bQ2, tEndB);

            Add(dic, b, Clamp01(tStartB), oStartB);
            Add(dic, b, Clamp01(tEndB), oEndB);

            // 再把 a 与 b 的端点落在对方线上的拼接点也加上
            if (LineExtensions.IsOnLineInsert(a.StartPoint, b))
                AddByPoint(dic, b, a.StartPoint);
            if (LineExtensions.IsOnLineInsert(a.EndPoint, b))
                AddByPoint(dic, b, a.EndPoint);
            if (LineExtensions.IsOnLineInsert(b.StartPoint, a))
                AddByPoint(dic, a, b.StartPoint);
            if (LineExtensions.IsOnLineInsert(b.EndPoint, a))
                AddByPoint(dic, a, b.EndPoint);
        }

        /// <summary>计算点 pt 在直线 line 上的投影参数 t（不裁剪）。</summary>
        private static double ParamOnLine(DirectLine line, Point2D pt)
        {
            var p1 = line.StartPoint;
            var p2 = line.EndPoint;

            var d = new Point2D(p2.X - p1.X, p2.Y - p1.Y);
            var w = new Point2D(pt.X - p1.X, pt.Y - p1.Y);

            var lenSq = d.X * d.X + d.Y * d.Y;
            // A zero-length line maps every point to 0 instead of dividing by zero.
            if (lenSq <= 1e-18) return 0.0;

            // The dot product of (pt - start) with the direction, divided by squared length. The
            // result can fall outside 0..1 for points beyond the ends.
            return (w.X * d.X + w.Y * d.Y) / lenSq;
        }

        /// <summary>参数夹紧到 [0,1]。</summary>
        private static double Clamp01(double t) => (t < 0.0) ? 0.0 : (t > 1.0 ? 1.0 : t);

        /// <summary>按直线参数 t 线性插值点。</summary>
        private static Point2D PointAt(Point2D a, Point2D b, double t)
            => new Point2D(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);


        /// <summary>
        /// Finds at most one shared point of two segments. Endpoint-on-segment cases are tried
        /// first, in the order a start, a end, b start, b end, and the first hit wins. Otherwise
        /// the parametric crossing is computed. Returns false for near-parallel pairs.
        /// </summary>
        private static bool TrySegmentIntersection(
            DirectLine a,
            DirectLine b,
            out Point2D? crossPoint)
        {
            crossPoint = null;

            Point2D aP1 = a.StartPoint;
            Point2D aP2 = a.EndPoint;
            Point2D bP1 = b.StartPoint;
            Point2D bP2 = b.EndPoint;

            // ① 先看端点共线/端点相交（T 型和端点重叠）
            // a 的端点是否在 b 上
            if (TryPointOnSegment(aP1, bP1, bP2, Tol, out var t, out var pOnB))
            {
                // When the endpoint lies inside b, the stored point is its projection onto b
                // rather than a's own endpoint.
                crossPoint = pOnB ?? PointAt(bP1, bP2, t);
                // Snapping to b's endpoints and then to a's makes results near either segment's
                // ends reuse the exact endpoint coordinates.
                crossPoint = Snap(a, Snap(b, crossPoint));
                return true;
            }

            if (TryPointOnSegment(aP2, bP1, bP2, Tol, out t, out pOnB))
            {
                crossPoint = pOnB ?? PointAt(bP1, bP2, t);
                crossPoint = Snap(a, Snap(b, crossPoint));
                return true;
            }

            // b 的端点是否在 a 上
            if (TryPointOnSegment(bP1, aP1, aP2, Tol, out t, out pOnB))
            {
                crossPoint = pOnB ?? PointAt(aP1, aP2, t);
                crossPoint = Snap(a, Snap(b, crossPoint));
                return true;
            }

            if (TryPointOnSegment(bP2, aP1, aP2, Tol, out t, out pOnB))
            {
                crossPoint = pOnB ?? PointAt(aP1, aP2, t);
                crossPoint = Snap(a, Snap(b, crossPoint));
                return true;
            }

            // ② 普通线段求交
            Point2D d1 = new Point2D(aP2.X - aP1.X, aP2.Y - aP1.Y);
            Point2D d2 = new Point2D(bP2.X - bP1.X, bP2.Y - bP1.Y);

            double cross = d1.X * d2.Y - d1.Y * d2.X;

            Point2D diff = new Point2D(bP1.X - aP1.X, bP1.Y - aP1.Y);
            double len1 = Math.Sqrt(d1.X * d1.X + d1.Y * d1.Y);
            double len2 = Math.Sqrt(d2.X * d2.X + d2.Y * d2.Y);
            double scale = Math.Max(len1, len2);
            // The parallel threshold grows with the longer segment's length, which scales the
            // cross-product magnitude.
            double crossTol = Math.Max(Tol * scale, 1e-12);   // 最小保护，避免除数特别小
            if (Math.Abs(cross) <= crossTol)
                return false; // 基本平行：直接返回（共线重叠在SameSupportingLine中处理）

            // 参数 t（a 上）、u（b 上）
            double t1 = (diff.X * d2.Y - diff.Y * d2.X) / cross;
            // Example: a (0,0)-(10,0) and b (5,-5)-(5,5) give cross = 100 and diff = (5,-5), so t1
            // = 50/100 = 0.5 and u = 50/100 = 0.5, crossing at (5,0).
            double u = (diff.X * d1.Y - diff.Y * d1.X) / cross;

            // 容差：用 Tol 往外放一点，避免边界误差导致漏判
            double tMin = -(Tol);
            // Here Tol is a parameter margin, so the allowed overshoot past an end is Tol times
            // that segment's length.
            double tMax = 1.0 + (Tol);

            if (t1 < tMin || t1 > tMax || u < tMin || u > tMax)
                return false;

            t1 = Clamp01(t1);
            crossPoint = PointAt(aP1, aP2, t1);

            crossPoint = Snap(a, Snap(b, crossPoint));
            return true;
        }




        // 判断点是否在线段上；如果在，就给出对应的 t 和点坐标
        internal static bool TryPointOnSegment(
            Point2D p,
            Point2D p1,
            Point2D p2,
            double tol,
            out double t,
            out Point2D? pt)
        {
            // 先判断距离是否在容差内
            double dist = Geo.DistancePointToSegment(p, p1, p2);
            // Points farther than tol from the segment are rejected, with t = 0 and pt = null.
            if (dist > tol)
            {
                t = 0;
                pt = null;
                return false;
            }

            // 线段参数
            double tClamped = Clamp01(ParamOnLine(new DirectLine("", p1, p2), p));

            // 如果点实际上更靠近端点，就附到端点上（t = 0 或 1）
            if (p.GetDistanceTo(p1) <= tol)
            {
                // StartPoint is checked before EndPoint, so on a segment shorter than 2·tol a
                // point near both snaps to the start.
                t = 0;
                pt = p1;
            }
            else if (p.GetDistanceTo(p2) <= tol)
            {
                t = 1;
                pt = p2;
            }
            else
            {
                t = tClamped;
                pt = null; // null 表示点在线内部，不直接命中端点
            }
            return true;
        }

        /// <summary>给出二次方程：A x² + B x + C = 0 的最多两个实根（数值稳定写法）</summary>
        private static IEnumerable<double> SolveQuadraticRoots(double B, double A, double C, double disc)
        {
            // Called with exactly zero only after the caller rounds tiny discriminants to zero; a
            // single double root is returned.
            if (disc == 0.0)
            {
                yield return -B / (2.0 * A);
                yield break;
            }

            double sqrtD = Math.Sqrt(disc);
            // The sign of B is copied onto sqrtD to avoid subtracting nearly equal numbers.
            // Example: A=1, B=-3, C=2, disc=1 gives q = 2, so the roots are 2/1 = 2 and 2/2 = 1.
            double q = -0.5 * (B + CopySign(sqrtD, B));
            double x1 = q / A;
            double x2 = C / q;

            yield return x1;
            yield return x2;
        }



        /// <summary>
        /// 计算两条圆弧在数值上的全部交点。
        /// 1. 过滤越界候选；
        /// 2. 端点优先 / 参数夹紧；
        /// 3. 两次端点吸附，避免漂移。
        /// </summary>
        private static IEnumerable<Point2D> ArcArcIntersections(ArcLine arc1, ArcLine arc2)
        {
            // ── 圆心与半径 ──
            Point2D c1 = arc1.GetCircleCenter();
            // Only the supporting circles are intersected here; the arc ranges are checked
            // afterwards for each candidate.
            double r1 = arc1.GetRadius();

            Point2D c2 = arc2.GetCircleCenter();
            double r2 = arc2.GetRadius();

            // ── 圆心距离 ──
            double dxC = c2.X - c1.X;
            double dyC = c2.Y - c1.Y;
            double d2 = dxC * dxC + dyC * dyC;
            double d = Math.Sqrt(d2);

            // 完全不相交 / 其中一个包含另一个（含内切）
            if (d > r1 + r2 + Tol) yield break;
            // Circles too far apart or one inside the other, each within Tol, produce no points.
            if (d < Math.Abs(r1 - r2) - Tol) yield break;
            // Concentric circles, with equal or different radii, produce no points; same-circle
            // overlap is handled by MergeOverlap.
            if (d <= 1e-12 && Math.Abs(r1 - r2) <= Tol) yield break;   // 同心同半径
            if (d <= 1e-12 && Math.Abs(r1 - r2) > Tol) yield break;         // 同心不同半径   

            // ── 求交点几何 ──
            double a = (r1 * r1 - r2 * r2 + d2) / (2.0 * d);
            // a is the distance from c1 along the center line to the common chord, and h2 is the
            // squared half-chord. Small negative values from rounding are treated as tangency.
            double h2 = r1 * r1 - a * a;
            if (h2 < -1e-12) yield break;
            if (h2 < 0.0) h2 = 0.0;

            double h = Math.Sqrt(h2);
            // Example: c1 (0,0) r1 5 and c2 (8,0) r2 5 give a = 4 and h = 3, so the base is (4,0)
            // and the candidates are (4,3) and (4,-3).
            double baseX = c1.X + a * dxC / d;
            double baseY = c1.Y + a * dyC / d;
            double offX = -dyC * (h / d);
            double offY = dxC * (h / d);

            Point2D p1 = new Point2D(baseX + offX, baseY + offY);
            Point2D p2 = new Point2D(baseX - offX, baseY - offY);

            Point2D[] cand = { p1, p2 };

            foreach (var pt in cand)
            {
                // A candidate is kept only if it lies within both arcs' angular ranges.
                if (!IsPointOnArc(arc1, pt) || !IsPointOnArc(arc2, pt)) continue;

                // 端点优先
                var finalPt = PointOnArc(arc1, PointOnArc(arc2, pt));
                // The point is snapped to arc2's endpoints first, then arc1's, so an exact arc
                // endpoint is returned whenever one is within Tol.
                yield return finalPt;        // 端点吸附后的合法交点
            }
        }

        /// <summary>
        /// 判断点 pt 是否落在 arc 上（端点优先吸附），
        /// 并计算 0..1 参数 t。
        /// 返回:
        ///   - true  : pt 在弧上，t 为其参数，snapped 为命中的端点（未命中端点时为 null）
        ///   - false : pt 不在这段弧上（t = 0）
        /// </summary>
        private static bool TryPointOnArc(Point2D pt, ArcLine arc, out double t, out Point2D? snapped)
        {
            // Outputs are reset first so every false return leaves t = 0 and snapped = null.
            snapped = null;
            t = 0.0;

            Point2D center = arc.GetCircleCenter();
            double rad = arc.GetRadius();
            // The radial distance check comes before the endpoint checks, so a point near an
            // endpoint but off the circle is rejected.
            if (Math.Abs(pt.GetDistanceTo(center) - rad) > Tol)
                return false; // 不在圆上

            if (pt.GetDistanceTo(arc.StartPoint) <= Tol)
            {
                t = 0.0;
                snapped = arc.StartPoint;
                return true;
            }

            if (pt.GetDistanceTo(arc.EndPoint) <= Tol)
            {
                t = 1.0;
                snapped = arc.EndPoint;
                return true;
            }

            // Interior points get their phase from PhaseOnArc, and snapped stays null.
            if (!IsPointOnArc(arc, pt))
                return false;

            t = PhaseOnArc(arc, pt);
            return true;
        }

        /// <summary>判断点 pt 是否在圆弧所在圆上，且落在弧的角度范围内（含容差）。</summary>
        private static bool IsPointOnArc(ArcLine arc, Point2D pt)
        {
            // The point must lie within Tol of the circle and within the signed angular range from
            // NormalizeArc.
            Point2D center = arc.GetCircleCenter();
            double rad = arc.GetRadius();
            if (Math.Abs(pt.GetDistanceTo(center) - rad) > Tol)
                return false;

            (double start, double end) = NormalizeArc(arc);
            double ang = Math.Atan2(pt.Y - center.Y, pt.X - center.X);
            // Tol is used here as an angle in radians, so the allowed distance past an arc end
            // grows with the radius.
            return PhaseOnRange(start, end, ang, Tol);
        }

        /// <summary>按圆弧参数 t（0..1）求弧上的点。</summary>
        private static Point2D PointAtArcParam(ArcLine arc, double t)
        {
            Point2D center = arc.GetCircleCenter();
            double rad = arc.GetRadius();
            (double start, double end) = NormalizeArc(arc);

            // The angle is interpolated along the signed sweep, so t = 0.5 on a clockwise arc
            // lands halfway in the clockwise direction.
            double ang = start + (end - start) * Clamp01(t);
            return new Point2D(center.X + rad * Math.Cos(ang), center.Y + rad * Math.Sin(ang));
        }

        /// <summary>
        /// 共心共半径的两段圆弧：把落在对方弧上的端点记为断点
        /// </summary>
        private static void MergeOverlap(
            ArcLine a,
            ArcLine b,
            Dictionary<ArcLine, SortedSet<ParamAngle>> dic)
        {
            // Repeats the caller's SameCircle check, so this method can be called on any pair.
            if (!SameCircle(a, b))
                return;

            // 方向规范化（不改变几何）
            NormalizeArc(a);
            NormalizeArc(b);

            // Every endpoint of either arc is tested against both arcs, so each arc is split where
            // the other begins or ends inside it. Its own endpoints land at phase 0 or 1, matching
            // breakpoints already recorded.
            foreach (var v in new (ArcLine Arc, double T, Point2D P)[]
            {
                (a, 0.0, a.StartPoint),
                (a, 1.0, a.EndPoint),
                (b, 0.0, b.StartPoint),
                (b, 1.0, b.EndPoint)
            })
            {
                // 是否在弧上；若在，也计算它在参数区间内的位置
                if (IsPointOnArc(a, v.P))
                    Add(dic, a, PhaseOnArc(a, v.P), v.P);

                if (IsPointOnArc(b, v.P))
                    Add(dic, b, PhaseOnArc(b, v.P), v.P);
            }
        }
        /// <summary>返回圆弧的起止角 (start, end)，end 按经过 OnArcPoint 的方向展开。</summary>
        private static (double Start, double End) NormalizeArc(ArcLine arc)
        {
            // Start, end and mid angles are measured from the circle center in (-π, π].
            Point2D center = arc.GetCircleCenter();

            double start = Math.Atan2(
                arc.StartPoint.Y - center.Y,
                arc.StartPoint.X - center.X);

            double end = Math.Atan2(
                arc.EndPoint.Y - center.Y,
                arc.EndPoint.X - center.X);

            double mid = Math.Atan2(
                arc.OnArcPoint.Y - center.Y,
                arc.OnArcPoint.X - center.X);


            // delta is the short signed turn from start to end. The branches below choose the sign
            // so the sweep passes through OnArcPoint's angle.
            double delta = Normalize(end - start);
            if (!IsAngleWithinArc(start, end, mid))
            {
                // Example: start 0 and end π/2 with OnArcPoint at angle π. The mid angle lies
                // outside the counterclockwise span, so delta = π/2 - 2π = -3π/2, and the arc is
                // returned as (0, -3π/2), running clockwise through π.
                if (delta > 0)
                {
                    // 弧从 end → start 所在区域（顺时针大弧）
                    delta -= 2 * Math.PI;
                }
                else if (delta == 0)
                {
                    // 起止角重合时，视为整圆弧（完整圆）
                    delta = -2 * Math.PI;
                }
            }
            else if (delta < 0)
            {
                // The mid angle lies within the counterclockwise span, so a negative short turn is
                // replaced by the equivalent positive one.
                delta += 2 * Math.PI;
            }

            // A positive span means a counterclockwise arc and a negative span a clockwise arc;
            // start is always the StartPoint angle.
            return (start, start + delta);
        }

        /// <summary>计算 arc 上点 pt 的标准化角度参数（0..1）。</summary>
        private static double PhaseOnArc(ArcLine arc, Point2D pt)
        {
            // Returns the fraction of the arc's sweep covered from StartPoint to pt, measured in
            // the arc's own direction.
            Point2D center = arc.GetCircleCenter();
            (double start, double end) = NormalizeArc(arc);

            double ang = Math.Atan2(pt.Y - center.Y, pt.X - center.X);

            double sweep = end - start;
            double delta = Normalize(ang - start);

            // ✅ 关键兜底：弧为反方向时，改用反方向的角度差，
            // 让区间长度与角度差都按同一方向计量。
            if (sweep < 0)
            {
                // Example: arc (0, -3π/2) and pt at angle π. The sweep becomes 3π/2 and delta =
                // Normalize(-π) = π, so the phase is π/(3π/2) = 2/3.
                sweep = -sweep;                 // 让区间长度总是为正
                delta = Normalize(start - ang);  // 用反方向量纲
            }

            // ✅ 数值微调：允许落在容差内（例如 -1e-12 或略大于 sweep）也被吸附到 0 或 sweep
            if (delta < -Tol) delta = delta + 2 * Math.PI <= sweep + Tol ? delta + 2 * Math.PI : 0.0;
            // Points beyond the far end are pinned to the end, so the phase is 1.
            if (delta > sweep + Tol) delta = sweep;

            // A zero sweep gives phase 0 instead of dividing by zero.
            return sweep < 1e-16 ? 0.0 : Clamp01(delta / sweep);
        }

        /// <summary>把点吸附到端点，避免后续出现微小漂移。</summary>
        private static Point2D PointOnArc(ArcLine arc, Point2D pt)
        {
            // Snaps to StartPoint before EndPoint, then returns the point unchanged if neither is
            // within Tol.
            if (pt.GetDistanceTo(arc.StartPoint) <= Tol) return arc.StartPoint;
            if (pt.GetDistanceTo(arc.EndPoint) <= Tol) return arc.EndPoint;
            return pt;
        }

        /// <summary>把点吸附到直线段端点。</summary>
        private static Point2D Snap(DirectLine line, Point2D pt)
        {
            // Same snapping as PointOnArc, for a straight segment's endpoints.
            if (pt.GetDistanceTo(line.StartPoint) <= Tol) return line.StartPoint;
            if (pt.GetDistanceTo(line.EndPoint) <= Tol) return line.EndPoint;
            return pt;
        }

        /// <summary>角度归一到 (-π, π]（避免累计误差与多圈缠绕）。</summary>
        private static double Normalize(double a)
        {
            while (a <= -Math.PI) a += 2.0 * Math.PI;
            while (a > Math.PI) a -= 2.0 * Math.PI;
            // Example: 4π/3 becomes -2π/3, and -π becomes π.
            return a;
        }

        // 检查角度 mid 是否在从 start 逆时针到 end 的弧内
        private static bool IsAngleWithinArc(double start, double end, double mid)
        {
            // The counterclockwise sweep from start to end and the counterclockwise offset of mid
            // are both mapped to [0, 2π) before comparing.
            double sweep = Normalize(end - start);
            if (sweep < 0) sweep += 2 * Math.PI;

            double delta = Normalize(mid - start);
            if (delta < 0) delta += 2 * Math.PI;

            // Example: start 0, end π/2 and mid π give a sweep of π/2 and an offset of π, so the
            // result is false.
            return delta <= sweep + 1e-12 && delta >= -1e-12; // 容差
        }

        /// <summary>判断角 a 是否在参数区间 [s,e] 内（含容差 tol，考虑方向）。</summary>
        private static bool PhaseOnRange(double s, double e, double a, double tol)
        {
            // Mirrors PhaseOnArc's handling of direction so both methods agree on which angles
            // count as inside.
            double sweep = e - s;
            double delta = Normalize(a - s);

            if (sweep < 0.0)
            {
                sweep = -sweep;                 // 让 sweep 为正（长度）
                delta = Normalize(s - a);        // 用反方向角度差量纲
            }

            // Arcs with a sweep below tol accept every angle; the caller's radius check is then
            // the only filter.
            if (sweep < tol) return true;
            // Offsets that are negative beyond tol wrap forward by 2π. Small negatives within tol
            // stay accepted just before the start.
            if (delta < -tol) delta += 2.0 * Math.PI;
            if (delta > sweep + tol) return false;
            return true;
        }

        /// <summary>
        /// Substituting p0 + s·(p1 - p0) into |P - c|² = r² gives A·s² + B·s + C = 0. Each root
        /// within [0,1] widened by Tol is a candidate, which is snapped to segment ends, then to
        /// arc ends, and kept only if it lies on the arc.
        /// </summary>
        private static IEnumerable<Point2D> SegmentArcIntersections(DirectLine seg, ArcLine arc)
        {
            Point2D c = arc.GetCircleCenter();
            double r = arc.GetRadius();

            Point2D p0 = seg.StartPoint;
            Point2D p1 = seg.EndPoint;

            double dx = p1.X - p0.X;
            double dy = p1.Y - p0.Y;

            // 退化：线段长度≈0（起止几乎同一点）→ 只有端点落在圆弧上才是交点
            double A = dx * dx + dy * dy;
            // A segment of near-zero length is treated as a point: it counts only if it lies on
            // the arc.
            if (A <= 1e-18)
            {
                double dist = Math.Sqrt((p0.X - c.X) * (p0.X - c.X) + (p0.Y - c.Y) * (p0.Y - c.Y));
                if (Math.Abs(dist - r) <= Tol && IsPointOnArc(arc, p0))
                {
                    yield return PointOnArc(arc, p0);
                }
                yield break;
            }

            double ex = p0.X - c.X;
            double ey = p0.Y - c.Y;

            double B = 2.0 * (ex * dx + ey * dy);
            double C = ex * ex + ey * ey - r * r;

            // Example: a segment from (-10,0) to (10,0) against a circle at (0,0) with radius 5
            // gives A = 400, B = -400, C = 75 and disc = 40000, so the roots are 0.75 and 0.25,
            // the points (5,0) and (-5,0).
            double disc = B * B - 4.0 * A * C;

            // 数值微负 → 认为无交点
            if (disc < -1e-12)
                yield break;

            // 极小正值当成 0（提升稳定性）
            if (Math.Abs(disc) <= 1e-12)
                disc = 0.0;

            // 求两个（至多）参数根
            foreach (double s in SolveQuadraticRoots(B, A, C, disc))
            {
                // 参数只允许在 [0,1] 外放 Tol
                if (s < -Tol || s > 1.0 + Tol)
                    continue;

                // 线上候选点
                Point2D pt = new Point2D(p0.X + dx * s, p0.Y + dy * s);

                // 先吸附到线端点
                pt = Snap(seg, pt);

                // 再吸附到弧端点
                pt = PointOnArc(arc, pt);

                // 数值防护
                if (double.IsNaN(pt.X) || double.IsNaN(pt.Y) ||
                    double.IsInfinity(pt.X) || double.IsInfinity(pt.Y))
                    continue;

                // 最终以“弧上”有效性筛一遍
                if (!IsPointOnArc(arc, pt))
                    continue;

                yield return pt;
            }
        }


        /// <summary>返回大小为 den、符号取自 num 的值。</summary>
        private static double CopySign(double den, double num)
            => Math.CopySign(den, num);

        /// <summary>
        /// Centers within Tol of each other and radii differing by at most Tol count as the same
        /// circle.
        /// </summary>
        private static bool SameCircle(ArcLine arc1, ArcLine arc2)
        {
            Point2D c1 = arc1.GetCircleCenter();
            double r1 = arc1.GetRadius();

            Point2D c2 = arc2.GetCircleCenter();
            double r2 = arc2.GetRadius();

            bool sameCenter = c1.GetDistanceTo(c2) <= Tol;
            bool sameRadius = Math.Abs(r1 - r2) <= Tol;

            return sameCenter && sameRadius;
        }

        /// <summary>按容差去除重复的直线段与圆弧（方向相反也视为重复）。</summary>
        private static List<BaseLine> Deduplicate(List<BaseLine> lines)
        {
            // HashSet.Add keeps the first piece added, so among duplicates the earlier piece in
            // the list is kept, along with its ElementId and BoundaryType.
            var segments = new HashSet<DirectLine>(new SegmentTolComparer());
            var arcs = new HashSet<ArcLine>(new ArcTolComparer());

            foreach (BaseLine line in lines)
            {
                if (line is DirectLine direct)
                    segments.Add(direct);
                else if (line is ArcLine arc)
                    arcs.Add(arc);
            }

            var result = new List<BaseLine>();
            // Segments are returned before arcs, whatever order they had in the input.
            result.AddRange(segments);
            result.AddRange(arcs);
            return result;
        }
    }
}
