// Stand-in for Revit's API (RevitAPI.dll): geometry (points, vectors, transforms, curves, boxes), computed for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class XYZ
    {
        public static readonly XYZ Zero = new XYZ(0, 0, 0);
        public static readonly XYZ BasisX = new XYZ(1, 0, 0);
        public static readonly XYZ BasisY = new XYZ(0, 1, 0);
        public static readonly XYZ BasisZ = new XYZ(0, 0, 1);
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double this[int idx] => idx == 0 ? X : idx == 1 ? Y : Z;
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double d) => new XYZ(a.X * d, a.Y * d, a.Z * d);
        public static XYZ operator *(double d, XYZ a) => a * d;
        public static XYZ operator /(XYZ a, double d) => new XYZ(a.X / d, a.Y / d, a.Z / d);
        public XYZ Add(XYZ o) => this + o;
        public XYZ Subtract(XYZ o) => this - o;
        public XYZ Multiply(double d) => this * d;
        public XYZ Negate() => -this;
        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public XYZ Normalize() { var l = GetLength(); return l < 1e-12 ? new XYZ(0, 0, 0) : this / l; }
        public bool IsZeroLength() => GetLength() < 1e-9;
        public double DistanceTo(XYZ o) => (this - o).GetLength();
        public bool IsAlmostEqualTo(XYZ o) => IsAlmostEqualTo(o, 1e-9);
        public bool IsAlmostEqualTo(XYZ o, double tolerance) => DistanceTo(o) <= tolerance;
        public override string ToString() => $"({X:0.000000000}, {Y:0.000000000}, {Z:0.000000000})";
    }

    public partial class UV
    {
        public static readonly UV Zero = new UV(0, 0);
        public UV() { }
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
        public static UV operator +(UV a, UV b) => new UV(a.U + b.U, a.V + b.V);
        public static UV operator -(UV a, UV b) => new UV(a.U - b.U, a.V - b.V);
        public static UV operator *(UV a, double d) => new UV(a.U * d, a.V * d);
        public double GetLength() => Math.Sqrt(U * U + V * V);
        public double DistanceTo(UV o) => (this - o).GetLength();
        public double DotProduct(UV o) => U * o.U + V * o.V;
        public double CrossProduct(UV o) => U * o.V - V * o.U;
        public UV Normalize() { var l = GetLength(); return l < 1e-12 ? new UV(0, 0) : new UV(U / l, V / l); }
        public bool IsAlmostEqualTo(UV o) => DistanceTo(o) <= 1e-9;
        public override string ToString() => $"({U:0.000000000}, {V:0.000000000})";
    }

    public partial class Transform
    {
        public Transform(Transform source)
        {
            Origin = source.Origin; BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ;
        }
        private Transform() { }
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;
        public static Transform Identity => new Transform();
        public static Transform CreateTranslation(XYZ v) => new Transform { Origin = v };
        public static Transform CreateRotation(XYZ axis, double angle) => CreateRotationAtPoint(axis, angle, XYZ.Zero);
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            var k = axis.Normalize();
            XYZ Rot(XYZ v) => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
            var t = new Transform { BasisX = Rot(XYZ.BasisX), BasisY = Rot(XYZ.BasisY), BasisZ = Rot(XYZ.BasisZ) };
            t.Origin = origin - t.OfVector(origin);
            return t;
        }
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        private double Determinant => BasisX.DotProduct(BasisY.CrossProduct(BasisZ));
        public Transform Inverse
        {
            get
            {
                // rows of the inverse of the 3x3 matrix whose columns are BasisX, BasisY, BasisZ
                var det = Determinant;
                var r0 = BasisY.CrossProduct(BasisZ) / det;
                var r1 = BasisZ.CrossProduct(BasisX) / det;
                var r2 = BasisX.CrossProduct(BasisY) / det;
                var t = new Transform
                {
                    BasisX = new XYZ(r0.X, r1.X, r2.X),
                    BasisY = new XYZ(r0.Y, r1.Y, r2.Y),
                    BasisZ = new XYZ(r0.Z, r1.Z, r2.Z)
                };
                t.Origin = -t.OfVector(Origin);
                return t;
            }
        }
        public Transform Multiply(Transform right) => new Transform
        {
            Origin = OfPoint(right.Origin),
            BasisX = OfVector(right.BasisX),
            BasisY = OfVector(right.BasisY),
            BasisZ = OfVector(right.BasisZ)
        };
        public static Transform operator *(Transform a, Transform b) => a.Multiply(b);
    }

    public partial class Plane
    {
        public XYZ Origin { get; private set; }
        public XYZ Normal { get; private set; }
        internal XYZ XVec { get; private set; }
        internal XYZ YVec { get; private set; }
        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            var n = normal.Normalize();
            var x = Math.Abs(n.Z) < 0.9 ? XYZ.BasisZ.CrossProduct(n).Normalize() : XYZ.BasisX.CrossProduct(n).Normalize();
            if (n.IsAlmostEqualTo(XYZ.BasisZ)) x = XYZ.BasisX;
            return new Plane { Origin = origin, Normal = n, XVec = x, YVec = n.CrossProduct(x) };
        }
    }

    public partial class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
        public Transform Transform { get; set; } = Transform.Identity;
        public bool Enabled { get; set; } = true;
    }

    public partial class BoundingBoxUV
    {
        public BoundingBoxUV() { }
        public BoundingBoxUV(double minU, double minV, double maxU, double maxV) { Min = new UV(minU, minV); Max = new UV(maxU, maxV); }
        public UV Min { get; set; } = UV.Zero;
        public UV Max { get; set; } = UV.Zero;
    }

    public partial class Outline
    {
        public Outline(XYZ min, XYZ max) { MinimumPoint = min; MaximumPoint = max; }
        public XYZ MinimumPoint { get; set; }
        public XYZ MaximumPoint { get; set; }
        public bool IsEmpty => MinimumPoint.X > MaximumPoint.X || MinimumPoint.Y > MaximumPoint.Y || MinimumPoint.Z > MaximumPoint.Z;
        public bool Contains(XYZ p, double tolerance) =>
            p.X >= MinimumPoint.X - tolerance && p.Y >= MinimumPoint.Y - tolerance && p.Z >= MinimumPoint.Z - tolerance &&
            p.X <= MaximumPoint.X + tolerance && p.Y <= MaximumPoint.Y + tolerance && p.Z <= MaximumPoint.Z + tolerance;
    }

    public enum SetComparisonResult { Superset = 8, Subset = 16, Overlap = 32, Disjoint = 64, Equal = 128 }

    public partial class IntersectionResult
    {
        public XYZ XYZPoint { get; set; }
        public UV UVPoint { get; set; }
        public double Parameter { get; set; }
        public double Distance { get; set; }
    }

    public partial class IntersectionResultArray : IEnumerable<IntersectionResult>
    {
        private readonly List<IntersectionResult> _items = new();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public IntersectionResult get_Item(int index) => _items[index];
        public void Append(IntersectionResult r) => _items.Add(r);
        public IEnumerator<IntersectionResult> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    public abstract partial class GeometryObject
    {
    }

    /// <summary>A curve over a parameter range [start,end]; subclasses give the point at a raw parameter.</summary>
    public abstract partial class Curve : GeometryObject
    {
        protected double _p0, _p1;
        protected bool _bound = true;
        public bool IsBound => _bound;
        protected abstract XYZ PointAt(double rawParameter);
        protected abstract XYZ DerivativeAt(double rawParameter);
        protected abstract Curve Copy();
        public XYZ GetEndPoint(int index) => PointAt(index == 0 ? _p0 : _p1);
        internal double GetEndParameter(int index) => index == 0 ? _p0 : _p1;
        public XYZ Evaluate(double parameter, bool normalized) => PointAt(normalized ? _p0 + parameter * (_p1 - _p0) : parameter);
        /// <summary>
        /// Any curve without its own override (here Ellipse and NurbSpline) gets the length of its
        /// tessellated polyline. A polyline's chords are shorter than the curve, so this is
        /// slightly below the exact length Revit reports.
        /// </summary>
        public virtual double Length
        {
            get
            {
                var pts = Tessellate();
                double l = 0;
                for (int i = 1; i < pts.Count; i++) l += pts[i].DistanceTo(pts[i - 1]);
                return l;
            }
        }
        public virtual IList<XYZ> Tessellate()
        {
            var n = TessellationCount();
            var list = new List<XYZ>(n + 1);
            for (int i = 0; i <= n; i++) list.Add(PointAt(_p0 + (_p1 - _p0) * i / n));
            return list;
        }
        protected virtual int TessellationCount() => 64;
        /// <summary>
        /// Only Origin (the point) and BasisX (the first derivative) are filled in. BasisY and
        /// BasisZ keep the identity axes, whereas Revit puts the second derivative in BasisY.
        /// </summary>
        public Transform ComputeDerivatives(double parameter, bool normalized)
        {
            var raw = normalized ? _p0 + parameter * (_p1 - _p0) : parameter;
            var t = Transform.Identity;
            t.Origin = PointAt(raw);
            t.BasisX = DerivativeAt(raw);
            return t;
        }
        public Curve Clone() => Copy();
        public Curve CreateReversed()
        {
            var pts = Tessellate().Reverse().ToList();
            return ReversedCore() ?? NurbSpline.CreateFromPoints(pts);
        }
        protected virtual Curve ReversedCore() => null;
        public abstract Curve CreateTransformed(Transform transform);
        public virtual Curve CreateOffset(double offsetDist, XYZ referenceVector) => null;

        /// <summary>Closest point on the curve: returns parameter, point and distance.</summary>
        public virtual IntersectionResult Project(XYZ point)
        {
            // sample then refine by golden-section search on the bound range
            int n = 200;
            double best = _p0, bestD = double.MaxValue;
            for (int i = 0; i <= n; i++)
            {
                var p = _p0 + (_p1 - _p0) * i / n;
                var d = PointAt(p).DistanceTo(point);
                if (d < bestD) { bestD = d; best = p; }
            }
            double step = (_p1 - _p0) / n, a = Math.Max(_p0, best - step), b = Math.Min(_p1, best + step);
            for (int k = 0; k < 60; k++)
            {
                double m1 = a + (b - a) / 3, m2 = b - (b - a) / 3;
                if (PointAt(m1).DistanceTo(point) < PointAt(m2).DistanceTo(point)) b = m2; else a = m1;
            }
            var par = (a + b) / 2;
            var q = PointAt(par);
            return new IntersectionResult { Parameter = par, XYZPoint = q, Distance = q.DistanceTo(point) };
        }
        public double Distance(XYZ point) => Project(point).Distance;

        public SetComparisonResult Intersect(Curve other) => Intersect(other, out _);
        /// <summary>
        /// Curves other than line-line and coplanar line-arc pairs are intersected as polylines.
        /// The crossing points are therefore approximate, and curve-curve overlaps come back as
        /// Overlap rather than Equal, Subset or Superset.
        /// </summary>
        public virtual SetComparisonResult Intersect(Curve other, out IntersectionResultArray resultArray)
        {
            // polyline intersection of both tessellations (lines give exact results)
            resultArray = new IntersectionResultArray();
            var a = Tessellate(); var b = other.Tessellate();
            for (int i = 1; i < a.Count; i++)
                for (int j = 1; j < b.Count; j++)
                {
                    var r = Line.SegmentIntersection(a[i - 1], a[i], b[j - 1], b[j], _bound, other._bound);
                    if (r == null) continue;
                    if (resultArray.Any(x => x.XYZPoint.IsAlmostEqualTo(r, 1e-7))) continue;
                    resultArray.Append(new IntersectionResult { XYZPoint = r, Parameter = Project(r).Parameter });
                }
            if (resultArray.Size == 0)
            {
                resultArray = null;
                return SetComparisonResult.Disjoint;
            }
            return SetComparisonResult.Overlap;
        }
    }

    public partial class Line : Curve
    {
        private XYZ _origin, _dir; // unit direction; raw parameter = distance along the direction
        private Line() { }
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            var len = endpoint1.DistanceTo(endpoint2);
            // Revit refuses lines shorter than its short-curve tolerance (about 0.78 mm)
            if (len < 0.00256) throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
            return new Line { _origin = endpoint1, _dir = (endpoint2 - endpoint1) / len, _p0 = 0, _p1 = len };
        }
        /// <summary>A bound line with no length check (for pieces the stand-in derives itself).</summary>
        internal static Line Between(XYZ a, XYZ b)
        {
            var len = a.DistanceTo(b);
            return new Line { _origin = a, _dir = (b - a) / len, _p0 = 0, _p1 = len };
        }
        /// <summary>
        /// The unbound line spans raw parameters from -1e6 to 1e6, so GetEndPoint and Evaluate
        /// return points at that distance from the origin. Revit instead throws when asked for the
        /// end points of an unbound curve.
        /// </summary>
        public static Line CreateUnbound(XYZ origin, XYZ direction) =>
            new Line { _origin = origin, _dir = direction.Normalize(), _p0 = -1e6, _p1 = 1e6, _bound = false };
        public XYZ Direction => _dir;
        public XYZ Origin => _origin;
        protected override XYZ PointAt(double t) => _origin + _dir * t;
        protected override XYZ DerivativeAt(double t) => _dir;
        protected override Curve Copy() => new Line { _origin = _origin, _dir = _dir, _p0 = _p0, _p1 = _p1, _bound = _bound };
        protected override int TessellationCount() => 1;
        public override double Length => _bound ? Math.Abs(_p1 - _p0) : double.PositiveInfinity;
        protected override Curve ReversedCore() => _bound ? CreateBound(GetEndPoint(1), GetEndPoint(0)) : CreateUnbound(_origin, -_dir);
        public override Curve CreateTransformed(Transform transform)
        {
            if (!_bound) return CreateUnbound(transform.OfPoint(_origin), transform.OfVector(_dir));
            return CreateBound(transform.OfPoint(GetEndPoint(0)), transform.OfPoint(GetEndPoint(1)));
        }
        public override IntersectionResult Project(XYZ point)
        {
            var t = (point - _origin).DotProduct(_dir);
            if (_bound) t = Math.Max(_p0, Math.Min(_p1, t));
            var q = PointAt(t);
            return new IntersectionResult { Parameter = t, XYZPoint = q, Distance = q.DistanceTo(point) };
        }
        public override Curve CreateOffset(double offsetDist, XYZ referenceVector)
        {
            var off = referenceVector.CrossProduct(_dir).Normalize() * offsetDist;
            return _bound ? CreateBound(GetEndPoint(0) + off, GetEndPoint(1) + off) : CreateUnbound(_origin + off, _dir);
        }
        public override SetComparisonResult Intersect(Curve other, out IntersectionResultArray resultArray)
        {
            if (other is Line l && Collinear(this, l))
            {
                resultArray = null;
                if (!_bound || !l._bound) return SetComparisonResult.Equal;
                var a0 = (l.GetEndPoint(0) - _origin).DotProduct(_dir); var a1 = (l.GetEndPoint(1) - _origin).DotProduct(_dir);
                var lo = Math.Max(_p0, Math.Min(a0, a1)); var hi = Math.Min(_p1, Math.Max(a0, a1));
                if (hi < lo - 1e-9) return SetComparisonResult.Disjoint;
                if (Math.Abs(hi - lo) < 1e-9)
                {
                    resultArray = new IntersectionResultArray();
                    resultArray.Append(new IntersectionResult { XYZPoint = PointAt(lo), Parameter = lo });
                    return SetComparisonResult.Overlap;
                }
                if (Math.Abs(lo - _p0) < 1e-9 && Math.Abs(hi - _p1) < 1e-9 && Math.Abs(Math.Min(a0, a1) - lo) < 1e-9 && Math.Abs(Math.Max(a0, a1) - hi) < 1e-9)
                    return SetComparisonResult.Equal;
                if (Math.Abs(lo - _p0) < 1e-9 && Math.Abs(hi - _p1) < 1e-9) return SetComparisonResult.Subset;
                if (Math.Abs(Math.Min(a0, a1) - lo) < 1e-9 && Math.Abs(Math.Max(a0, a1) - hi) < 1e-9) return SetComparisonResult.Superset;
                return SetComparisonResult.Overlap;
            }
            if (other is Arc arc)
            {
                var ar = arc.Intersect(this, out resultArray);
                if (resultArray != null) foreach (var x in resultArray) x.Parameter = (x.XYZPoint - _origin).DotProduct(_dir);
                return ar;
            }
            return base.Intersect(other, out resultArray);
        }

        internal static bool Collinear(Line a, Line b) =>
            a._dir.CrossProduct(b._dir).GetLength() < 1e-9 && (b._origin - a._origin).CrossProduct(a._dir).GetLength() < 1e-9;

        /// <summary>Intersection point of segments p1-p2 and q1-q2 (3D, closest approach within tolerance) or null.</summary>
        internal static XYZ SegmentIntersection(XYZ p1, XYZ p2, XYZ q1, XYZ q2, bool boundP, bool boundQ)
        {
            var d1 = p2 - p1; var d2 = q2 - q1; var r = p1 - q1;
            double a = d1.DotProduct(d1), e = d2.DotProduct(d2), f = d2.DotProduct(r), c = d1.DotProduct(r), b = d1.DotProduct(d2);
            double denom = a * e - b * b;
            if (Math.Abs(denom) < 1e-14 * a * e) return null;
            double s = (b * f - c * e) / denom, t = (a * f - b * c) / denom;
            const double eps = 1e-9;
            if (boundP && (s < -eps || s > 1 + eps)) return null;
            if (boundQ && (t < -eps || t > 1 + eps)) return null;
            var pa = p1 + d1 * s; var pb = q1 + d2 * t;
            return pa.DistanceTo(pb) < 1e-6 ? pa : null;
        }
    }

    public partial class Arc : Curve
    {
        private XYZ _center, _x, _y; // _x,_y unit axes; raw parameter = angle
        private double _radius;
        private Arc() { }
        public XYZ Center => _center;
        public double Radius => _radius;
        public XYZ Normal => _x.CrossProduct(_y);
        public XYZ XDirection => _x;
        public XYZ YDirection => _y;
        public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
        {
            var x = xAxis.Normalize();
            var y = (yAxis - x * yAxis.DotProduct(x)).Normalize();
            return new Arc { _center = center, _radius = radius, _x = x, _y = y, _p0 = startAngle, _p1 = endAngle };
        }
        public static Arc Create(Plane plane, double radius, double startAngle, double endAngle) =>
            Create(plane.Origin, radius, startAngle, endAngle, plane.XVec, plane.YVec);
        /// <summary>Arc from end0 to end1 through pointOnArc.</summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            var a = end0; var b = pointOnArc; var c = end1;
            var ab = b - a; var ac = c - a;
            var n = ab.CrossProduct(ac);
            var n2 = n.DotProduct(n);
            if (n2 < 1e-18) throw new Autodesk.Revit.Exceptions.ArgumentException("The points are collinear.");
            var center = a + (n.CrossProduct(ab) * ac.DotProduct(ac) + ac.CrossProduct(n) * ab.DotProduct(ab)) / (2 * n2);
            var radius = center.DistanceTo(a);
            var normal = n.Normalize();
            var x = (a - center).Normalize();
            var y = normal.CrossProduct(x);
            double Ang(XYZ p) { var v = p - center; var t = Math.Atan2(v.DotProduct(y), v.DotProduct(x)); return t < 0 ? t + 2 * Math.PI : t; }
            return new Arc { _center = center, _radius = radius, _x = x, _y = y, _p0 = 0, _p1 = Ang(c) };
        }
        protected override XYZ PointAt(double t) => _center + (_x * Math.Cos(t) + _y * Math.Sin(t)) * _radius;
        protected override XYZ DerivativeAt(double t) => (_x * -Math.Sin(t) + _y * Math.Cos(t)) * _radius;
        protected override Curve Copy() => new Arc { _center = _center, _radius = _radius, _x = _x, _y = _y, _p0 = _p0, _p1 = _p1, _bound = _bound };
        protected override int TessellationCount() => Math.Max(4, (int)Math.Ceiling(Math.Abs(_p1 - _p0) / (Math.PI / 36)));
        public override double Length => _radius * Math.Abs(_p1 - _p0);
        protected override Curve ReversedCore() =>
            new Arc { _center = _center, _radius = _radius, _x = _x, _y = -_y, _p0 = 2 * Math.PI - _p1, _p1 = 2 * Math.PI - _p0, _bound = _bound };
        public override Curve CreateTransformed(Transform t)
        {
            var x = t.OfVector(_x); var y = t.OfVector(_y);
            var s = x.GetLength();
            return new Arc { _center = t.OfPoint(_center), _radius = _radius * s, _x = x.Normalize(), _y = y.Normalize(), _p0 = _p0, _p1 = _p1, _bound = _bound };
        }
        /// <summary>With a line in the arc's plane: the exact circle-line crossings that lie on both.</summary>
        public override SetComparisonResult Intersect(Curve other, out IntersectionResultArray resultArray)
        {
            if (other is not Line line || Math.Abs(line.Direction.DotProduct(Normal)) > 1e-9 || Math.Abs((line.Origin - _center).DotProduct(Normal)) > 1e-9)
                return base.Intersect(other, out resultArray);
            resultArray = new IntersectionResultArray();
            var d = line.Direction; var f = line.Origin - _center;
            double b = f.DotProduct(d), c = f.DotProduct(f) - _radius * _radius, disc = b * b - c;
            if (disc >= -1e-12)
            {
                var s = Math.Sqrt(Math.Max(0, disc));
                foreach (var t in disc < 1e-12 ? new[] { -b } : new[] { -b - s, -b + s })
                {
                    var p = line.Origin + d * t;
                    if (line.IsBound && (t < line.GetEndParameter(0) - 1e-9 || t > line.GetEndParameter(1) + 1e-9)) continue;
                    var pr = Project(p);
                    if (pr.Distance > 1e-7) continue;
                    resultArray.Append(new IntersectionResult { XYZPoint = p, Parameter = pr.Parameter });
                }
            }
            if (resultArray.Size == 0) { resultArray = null; return SetComparisonResult.Disjoint; }
            return SetComparisonResult.Overlap;
        }

        public override IntersectionResult Project(XYZ point)
        {
            var v = point - _center;
            var ang = Math.Atan2(v.DotProduct(_y), v.DotProduct(_x));
            while (ang < _p0) ang += 2 * Math.PI;
            while (ang > _p0 + 2 * Math.PI) ang -= 2 * Math.PI;
            if (_bound && ang > _p1)
            {
                var d0 = PointAt(_p0).DistanceTo(point); var d1 = PointAt(_p1).DistanceTo(point);
                ang = d0 < d1 ? _p0 : _p1;
            }
            var q = PointAt(ang);
            return new IntersectionResult { Parameter = ang, XYZPoint = q, Distance = q.DistanceTo(point) };
        }
    }

    public partial class Ellipse : Curve
    {
        private XYZ _center, _x, _y;
        private double _rx, _ry;
        private Ellipse() { }
        public XYZ Center => _center;
        public double RadiusX => _rx;
        public double RadiusY => _ry;
        public XYZ XDirection => _x;
        public XYZ YDirection => _y;
        public XYZ Normal => _x.CrossProduct(_y);
        public static Ellipse CreateCurve(XYZ center, double xRadius, double yRadius, XYZ xAxis, XYZ yAxis, double startParameter, double endParameter) =>
            new Ellipse { _center = center, _rx = xRadius, _ry = yRadius, _x = xAxis.Normalize(), _y = yAxis.Normalize(), _p0 = startParameter, _p1 = endParameter };
        protected override XYZ PointAt(double t) => _center + _x * (_rx * Math.Cos(t)) + _y * (_ry * Math.Sin(t));
        protected override XYZ DerivativeAt(double t) => _x * (-_rx * Math.Sin(t)) + _y * (_ry * Math.Cos(t));
        protected override Curve Copy() => new Ellipse { _center = _center, _rx = _rx, _ry = _ry, _x = _x, _y = _y, _p0 = _p0, _p1 = _p1, _bound = _bound };
        protected override int TessellationCount() => Math.Max(8, (int)Math.Ceiling(Math.Abs(_p1 - _p0) / (Math.PI / 36)));
        public override Curve CreateTransformed(Transform t)
        {
            var x = t.OfVector(_x); var y = t.OfVector(_y);
            return new Ellipse { _center = t.OfPoint(_center), _rx = _rx * x.GetLength(), _ry = _ry * y.GetLength(), _x = x.Normalize(), _y = y.Normalize(), _p0 = _p0, _p1 = _p1, _bound = _bound };
        }
    }

    /// <summary>B-spline of given degree with clamped uniform knots over its control points (or a polyline through points).</summary>
    public partial class NurbSpline : Curve
    {
        private List<XYZ> _ctrl;
        private double[] _knots;
        private int _degree;
        private NurbSpline() { }
        /// <summary>
        /// The weights argument is ignored and the degree is set to the control-point count minus
        /// one, capped at 3. The result is a non-rational B-spline on clamped uniform knots,
        /// whereas Revit applies the weights.
        /// </summary>
        public static NurbSpline CreateCurve(IList<XYZ> controlPoints, IList<double> weights) => Create(controlPoints, Math.Min(3, controlPoints.Count - 1));
        public static NurbSpline CreateCurve(int degree, IList<double> knots, IList<XYZ> controlPoints) =>
            new NurbSpline { _ctrl = controlPoints.ToList(), _degree = degree, _knots = knots.ToArray(), _p0 = knots[degree], _p1 = knots[knots.Count - degree - 1] };
        internal static NurbSpline CreateFromPoints(IList<XYZ> pts) => Create(pts, 1);
        private static NurbSpline Create(IList<XYZ> ctrl, int degree)
        {
            int n = ctrl.Count;
            var knots = new double[n + degree + 1];
            for (int i = 0; i < knots.Length; i++)
                knots[i] = i <= degree ? 0 : i >= n ? 1 : (double)(i - degree) / (n - degree);
            return new NurbSpline { _ctrl = ctrl.ToList(), _degree = degree, _knots = knots, _p0 = 0, _p1 = 1 };
        }
        protected override XYZ PointAt(double t)
        {
            // de Boor
            int p = _degree, n = _ctrl.Count;
            int k = p;
            while (k < n - 1 && t >= _knots[k + 1]) k++;
            var d = new XYZ[p + 1];
            for (int j = 0; j <= p; j++) d[j] = _ctrl[j + k - p];
            for (int r = 1; r <= p; r++)
                for (int j = p; j >= r; j--)
                {
                    var den = _knots[j + 1 + k - r] - _knots[j + k - p];
                    var alpha = den == 0 ? 0 : (t - _knots[j + k - p]) / den;
                    d[j] = d[j - 1] * (1 - alpha) + d[j] * alpha;
                }
            return d[p];
        }
        protected override XYZ DerivativeAt(double t)
        {
            const double h = 1e-6;
            return (PointAt(Math.Min(_p1, t + h)) - PointAt(Math.Max(_p0, t - h))) / (Math.Min(_p1, t + h) - Math.Max(_p0, t - h));
        }
        protected override Curve Copy() => new NurbSpline { _ctrl = _ctrl.ToList(), _degree = _degree, _knots = (double[])_knots.Clone(), _p0 = _p0, _p1 = _p1, _bound = _bound };
        protected override int TessellationCount() => Math.Max(8, _ctrl.Count * 8);
        public override Curve CreateTransformed(Transform t) =>
            new NurbSpline { _ctrl = _ctrl.Select(t.OfPoint).ToList(), _degree = _degree, _knots = (double[])_knots.Clone(), _p0 = _p0, _p1 = _p1, _bound = _bound };
    }

    public partial class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> _curves = new();
        public CurveLoop() { }
        /// <summary>
        /// Curves are appended as given, with no check that they form a contiguous chain, unlike
        /// Revit, which rejects curves that do not connect.
        /// </summary>
        public static CurveLoop Create(IList<Curve> curves) { var l = new CurveLoop(); foreach (var c in curves) l.Append(c); return l; }
        public static CurveLoop CreateViaCopy(CurveLoop original) => Create(original._curves.Select(c => c.Clone()).ToList());
        /// <summary>
        /// No continuity check is made here, unlike Revit's CurveLoop.Append, which throws when the
        /// new curve does not join the end of the previous one.
        /// </summary>
        public void Append(Curve curve) => _curves.Add(curve);
        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _curves.GetEnumerator();
    }

    public partial class CurveArray : IEnumerable<Curve>
    {
        private readonly List<Curve> _curves = new();
        public int Size => _curves.Count;
        public bool IsEmpty => _curves.Count == 0;
        public void Append(Curve curve) => _curves.Add(curve);
        public Curve get_Item(int index) => _curves[index];
        public void Clear() => _curves.Clear();
        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _curves.GetEnumerator();
    }
}
