/*
 * Finds line endpoints that touch no other line in a set. Each one is wrapped as an EndRef holding
 * the owning line, which end it is, and the point itself. GetFreeEnds compares every endpoint with
 * the endpoints and bodies of all other lines and lazily yields only the unmatched ones.
 * EndRef.DirectionOut gives an outward direction at that end for straight lines and arcs.
 */
using System;
using System.Collections.Generic;
using FENLARIA.SL;
using System.Linq;
using DD = FENLARIA.BL.AutoBoundary.Geo;

namespace FENLARIA.BL.AutoBoundary
{
    /// <summary>
    /// 仅负责端点枚举（不改变现有 LineExtensions 的 API/命名约定）
    /// </summary>
    public static partial class LineEnds
    {
        public enum EndKind { Start, End }
        public class EndRef
        {
            public BaseLine Line { get; }
            public EndKind Kind { get; }
            public Point2D Point { get; }
            public EndRef(BaseLine line, EndKind kind, Point2D point)
            {
                Line = line ?? throw new ArgumentNullException(D("ZDq2dmeK5HyaIm6OJ3+UDJUnfqSYM/OwLgRUsS9SINI="));
                Kind = kind;
                Point = point ?? throw new ArgumentNullException(D("qsxIIiIY38+jc+NBN6hCERqKoms6QnQbJFHa4DxKq6k="));
            }
            public Point2D DirectionOut()
            {
                // For a straight line the vector runs start to end. At the Start end it is
                // negated, so both ends point away from the line's body. Any type other than
                // DirectLine or ArcLine yields (0, 0).
                if (Line is DirectLine d)
                {
                    var v = DD.Sub(d.EndPoint, d.StartPoint);
                    return Kind == EndKind.Start ? DD.Norm(DD.Mul(v, -1)) : DD.Norm(v);
                }
                if (Line is ArcLine a)
                {
                    var c = a.GetCircleCenter();
                    // The travel tangent is the counter-clockwise rotation of the radius, reversed
                    // when the arc runs clockwise; at the start it is reversed again to point
                    // outward, as for straight lines.
                    var radial = DD.Sub(Kind == EndKind.Start ? a.StartPoint : a.EndPoint, c);
                    // 逆时针弧线的切线 = 逆时针旋转90° 的径向方向
                    var tangent = new Point2D(-radial.Y, radial.X);
                    // The sign of DD.Cross over the chords start→on-arc point and on-arc point→end
                    // decides the arc's turning sense. A negative value flips the tangent.
                    if (DD.Cross(DD.Sub(a.OnArcPoint, a.StartPoint), DD.Sub(a.EndPoint, a.OnArcPoint)) < 0)
                        tangent = DD.Mul(tangent, -1);
                    return Kind == EndKind.Start ? DD.Norm(DD.Mul(tangent, -1)) : DD.Norm(tangent);
                }
                return new Point2D(0, 0);
            }
        }

        /// <summary>
        /// Each endpoint is compared with every other line, so cost grows with the square of the
        /// line count. Endpoints match through IsEqualTo, straight bodies use tol, and arc bodies
        /// use a fixed 1e-4 that ignores tol. Lines are skipped only by reference, so a separate
        /// object with the same coordinates still counts as a neighbour. Nothing runs until the
        /// result is enumerated.
        /// </summary>
        public static IEnumerable<EndRef> GetFreeEnds(IEnumerable<BaseLine> lines, double tol = 1e-3)
        {
            var list = lines.ToList();
            foreach (var L in list)
            {
                (Point2D p, EndKind k)[] eps = {
                    (L.StartPoint, EndKind.Start),
                    (L.EndPoint,   EndKind.End)
                };
                foreach (var (p, k) in eps)
                {
                    bool used = false;
                    foreach (var M in list)
                    {
                        if (ReferenceEquals(M, L)) continue;
                        if (p.IsEqualTo(M.StartPoint) || p.IsEqualTo(M.EndPoint)) { used = true; break; }
                        if (M is DirectLine dm && DD.IsPointOnSegment(p, dm.StartPoint, dm.EndPoint, tol)) { used = true; break; }
                        if (M is ArcLine am && DD.IsPointOnArc(p, am, 1e-4)) { used = true; break; }
                    }
                    if (!used) yield return new EndRef(L, k, p);
                }
            }
        }
    }
}
