using System;
using System.Collections.Generic;
using FENLARIA.SL;

namespace FENLARIA.BL.AutoBoundary
{
    /// <summary>
    /// Hình học 2D cho AutoBoundary.
    /// Tất cả point và direction dùng hệ XY mặt sàn (UCS).
    /// </summary>
    public static class Geo
    {
        public const double EPS = 0.01;
        public const double ANGLE_EPS = 0.001;

        public static double Dot(Point2D a, Point2D b) => a.X * b.X + a.Y * b.Y;
        public static double Cross(Point2D a, Point2D b) => a.X * b.Y - a.Y * b.X;
        public static Point2D Sub(Point2D a, Point2D b) => new Point2D(a.X - b.X, a.Y - b.Y);
        public static Point2D Add(Point2D a, Point2D b) => new Point2D(a.X + b.X, a.Y + b.Y);
        public static Point2D Mul(Point2D a, double k) => new Point2D(a.X * k, a.Y * k);
        public static double Len(Point2D v) => Math.Sqrt(v.X * v.X + v.Y * v.Y);

        public static Point2D Norm(Point2D v)
        {
            var l = Len(v);
            // Vectors shorter than EPS give (0, 0) instead of NaN components.
            return l < EPS ? new Point2D(0, 0) : new Point2D(v.X / l, v.Y / l);
        }

        public static bool AlmostZero(double x, double tol = EPS) => Math.Abs(x) <= tol;
        public static bool AlmostEqual(double a, double b, double tol = EPS) => Math.Abs(a - b) <= tol;

        /// <summary>Hai hướng có song song (cross ≈ 0).</summary>
        public static bool IsParallel(Point2D d1, Point2D d2) =>
            Math.Abs(Cross(d1, d2)) <= ANGLE_EPS;

        /// <summary>P nằm trên segment AB (cross product ≈ 0 và dot trong đoạn).</summary>
        public static bool IsPointOnSegment(Point2D p, Point2D a, Point2D b, double tol = EPS)
        {
            var ab = Sub(b, a);
            var ap = Sub(p, a);
            // Both tolerance checks scale tol by |AB|, so tol acts as a distance: perpendicular
            // offset and overshoot past either endpoint are each limited to tol.
            var abLen = Len(ab);
            if (Math.Abs(Cross(ap, ab)) > tol * abLen) return false;
            var dt = Dot(ap, ab);
            if (dt < -tol * abLen) return false;
            if (dt - Dot(ab, ab) > tol * abLen) return false;
            return true;
        }

        /// <summary>Điểm gần nhất trên line từ P (chiếu vuông góc lên đường thẳng).</summary>
        public static Point2D ClosestPointOnLine(Point2D p, Point2D a, Point2D b)
        {
            var ab = Sub(b, a);
            // Math.Max keeps the division finite, so when A equals B the result is A.
            var t = Dot(Sub(p, a), ab) / Math.Max(EPS, Dot(ab, ab));
            return Add(a, Mul(ab, t));
        }

        public static double DistancePointToSegment(Point2D p, Point2D a, Point2D b)
        {
            var ab = Sub(b, a);
            var t = Dot(Sub(p, a), ab) / Math.Max(EPS, Dot(ab, ab));
            t = Math.Max(0, Math.Min(1, t));
            var proj = Add(a, Mul(ab, t));
            return p.GetDistanceTo(proj);
        }

        /// <summary>
        /// Giao hai đường thẳng vô hạn A1A2 và B1B2.
        /// Trả về (hasIntersection, point, isParallel). Khi song song trả point (0, 0).
        /// </summary>
        public static (bool hasIntersection, Point2D point, bool isParallel) LineLineIntersection(
            Point2D a1, Point2D a2, Point2D b1, Point2D b2)
        {
            var d1 = Sub(a2, a1);
            var d2 = Sub(b2, b1);
            var cross = Cross(d1, d2);
            // The parallel limit is EPS on the unnormalised cross product, which is looser than
            // IsParallel's ANGLE_EPS.
            if (AlmostZero(cross, EPS))
                return (false, new Point2D(0, 0), true);

            // t is the parameter along A1A2. The point may lie outside both segments.
            var t = Cross(Sub(b1, a1), d2) / cross;
            var p = Add(a1, Mul(d1, t));
            return (true, p, false);
        }

        /// <summary>
        /// Giao tia với arc. Tia origin + t*dir, t>=0.
        /// Trả (hasIntersection, intersectionPt). Kiểm tra điểm có nằm trên arc không.
        /// </summary>
        public static (bool hasIntersection, Point2D point) RayArcIntersection(Point2D o, Point2D dir, ArcLine arc)
        {
            var center = arc.GetCircleCenter();
            var r = arc.GetRadius();

            // Phương trình: |o + t*dir - c|² = r²
            // t² + 2*(o-c)·dir*t + (o-c)² - r² = 0
            var co = Sub(o, center);
            // Including a lets dir be unnormalised, since t is then measured in multiples of dir.
            var a = Dot(dir, dir); // = 1 nếu dir đã norm
            var b = 2.0 * Dot(co, dir);
            var c = Dot(co, co) - r * r;
            var disc = b * b - 4.0 * a * c;
            if (disc < 0)
                return (false, new Point2D(0, 0));

            var sqrtDisc = Math.Sqrt(Math.Max(0, disc));
            var t1 = (-b - sqrtDisc) / (2.0 * a);
            var t2 = (-b + sqrtDisc) / (2.0 * a);

            // Lấy t nhỏ nhất dương có điểm nằm trên arc
            var candidates = new List<double>();
            // Slightly negative t is kept so a ray starting on the circle still hits at its own
            // origin.
            if (t1 >= -EPS) candidates.Add(t1);
            if (t2 >= -EPS) candidates.Add(t2);
            if (candidates.Count == 0)
                return (false, new Point2D(0, 0));

            // The nearest candidate is tried first, so the first point on the arc along the ray
            // wins.
            candidates.Sort();
            foreach (var t in candidates)
            {
                var pt = Add(o, Mul(dir, t));
                // This tolerance is in radians, while the radius check uses ANGLE_EPS as a
                // distance.
                if (IsPointOnArc(pt, arc, 0.0001))
                    return (true, pt);
            }
            return (false, new Point2D(0, 0));
        }

        /// <summary>Kiểm tra p nằm trên cung (theo chiều start -> onArc -> end).</summary>
        public static bool IsPointOnArc(Point2D p, ArcLine arc, double tol = 0.0001)
        {
            var center = arc.GetCircleCenter();
            var r = arc.GetRadius();
            if (!AlmostEqual(p.GetDistanceTo(center), r, ANGLE_EPS))
                return false;

            static double TwoPi(double a)
            {
                // This maps angles into [0, 2π), so -π/2 becomes 3π/2 before comparison.
                a %= 2 * Math.PI;
                if (a < 0) a += 2 * Math.PI;
                return a;
            }

            double AngleOf(Point2D pt) => Math.Atan2(pt.Y - center.Y, pt.X - center.X);

            // target trong [start, end] theo chiều dương, có xử lý vòng qua 0
            bool InBetween(double start, double end, double target)
            {
                start = TwoPi(start);
                end = TwoPi(end);
                target = TwoPi(target);
                if (start <= end) return target + tol >= start && target - tol <= end;
                // This is the wrap-around span through angle 0. For start 3π/2 and end π/2, a
                // target of 0 passes.
                return target + tol >= start || target - tol <= end;
            }

            var angleStart = AngleOf(arc.StartPoint);
            var angleOn = AngleOf(arc.OnArcPoint);
            var angleEnd = AngleOf(arc.EndPoint);
            var angleP = AngleOf(p);

            // Mỗi arc có chiều hướng nhất định (start -> onArc -> end), kiểm tra góc nằm trong cung
            if (InBetween(angleStart, angleEnd, angleOn))
                return InBetween(angleStart, angleEnd, angleP);

            // When OnArcPoint is not in the counterclockwise span from start to end, the arc runs
            // the other way, so the span from end to start is tested instead.
            return InBetween(angleEnd, angleStart, angleP);
        }

        /// <summary>Kiểm tra p nằm trong góc của ray tại origin (deviate cosA >= cos angle between).</summary>
        public static bool InCone(Point2D origin, Point2D dir, Point2D p, double cosA)
        {
            var vp = Sub(p, origin);
            // A point at the origin always counts as inside the cone.
            if (Len(vp) < EPS) return true;
            var vd = Norm(dir);
            // With cosA = 0.5, points within 60° either side of dir pass.
            return Dot(Norm(vp), vd) >= cosA;
        }

        /// <summary>Point near P trên edge AB (bao gồm đoạn vuông góc hoặc trùng endpoint).</summary>
        public static bool IsOnSegmentOrVertex(Point2D p, Point2D a, Point2D b, double tol = EPS)
        {
            if (p.IsEqualTo(a) || p.IsEqualTo(b)) return true;
            if (p.GetDistanceTo(a) <= tol || p.GetDistanceTo(b) <= tol) return true;
            return IsPointOnSegment(p, a, b, tol);
        }
    }
}
