/*
 * Draws Revit boundary loops and auto-boundary preview geometry onto a WPF Canvas, scaling model
 * coordinates to fit it. Each drawing pass first builds a mapping function from the bounding box
 * of all the points to be shown. That mapper uses one uniform scale, the padding and a Y flip, and
 * every draw method takes it as an argument and adds Line or Path children. For Revit loops a
 * caller gathers points with GatherLoopPoints, builds the mapper, then calls DrawPolylines.
 * DrawAutoBoundaryPreview runs the whole sequence for an AutoAreaBoundaryResult, and the canvas's
 * children are the only state the methods change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using ADB = Autodesk.Revit.DB;
using FENLARIA.BL.AutoBoundary;

namespace FENLARIA.SL
{
    /// <summary>
    /// Drawing operations over a Canvas, in two families: one for Revit XYZ and BoundarySegment
    /// data, one for the auto-boundary Point2D and BaseLine types.
    /// </summary>
    public interface ICanvasSrv
    {
        void Clear(Canvas canvas);
        (Func<ADB.XYZ, Point> map, double scale) BuildMapper(Canvas canvas, IEnumerable<ADB.XYZ> allPoints, double padding = 20);
        (double minX, double minY, double maxX, double maxY) GetBounds(IEnumerable<ADB.XYZ> pts);
        List<ADB.XYZ> GatherLoopPoints(IList<IList<ADB.BoundarySegment>> loops);
        void DrawPolylines(Canvas canvas, IList<IList<ADB.BoundarySegment>> loops,
                           Func<ADB.XYZ, Point> map, Brush stroke,
                           double thickness = 1, bool closed = true, bool filled = false);
        Line BuildDashedLine(Point s, Point e, double thickness = 2);

        // === AUTO-BOUNDARY PREVIEW (Point2D) ===
        (Func<Point2D, Point> map, double scale) BuildMapper2D(Canvas canvas, IEnumerable<Point2D> allPoints, double padding = 20);
        void DrawWallLines(Canvas canvas, IEnumerable<BaseLine> lines, Func<Point2D, Point> map, Brush stroke, double thickness = 1.5, DoubleCollection dashArray = null);
        void DrawCrosses(Canvas canvas, IEnumerable<Point2D> points, Func<Point2D, Point> map, double size = 6, double thickness = 1.0, Brush stroke = null);
        void DrawAutoBoundaryPreview(Canvas canvas, AutoAreaBoundaryResult result, double padding = 20);

        /// <summary>
        /// Stateless implementation, declared inside the interface; each method that takes a canvas
        /// returns early, or returns an identity mapper, when the canvas is null.
        /// </summary>
        public sealed class CanvasSrv : ICanvasSrv
        {
            public void Clear(Canvas canvas)
            {
                if (canvas == null) return;
                canvas.Children.Clear();
            }
            public (Func<ADB.XYZ, Point> map, double scale) BuildMapper(Canvas canvas, IEnumerable<ADB.XYZ> allPoints, double padding = 20)
            {
            var pts = allPoints?.ToList() ?? [];
            // With no canvas or no points, model coordinates are used directly as pixels, with
            // scale 1 and no Y flip.
            if (canvas == null || pts.Count == 0) return ((v) => new Point(v.X, v.Y), 1.0);

            var (minX, minY, maxX, maxY) = GetBounds(pts);

            // Padding is removed from both sides, and the floor of 1 keeps the scale positive when
            // the canvas has not been laid out yet and ActualWidth is 0.
            double canvasW = System.Math.Max(1, canvas.ActualWidth - 2 * padding);
            double canvasH = System.Math.Max(1, canvas.ActualHeight - 2 * padding);

            // The 1e-6 floor avoids division by zero when all points share an X or Y; that axis
            // then gets a huge scale and Min picks the other. Example: a 440x340 canvas with
            // padding 20 leaves 400x300, and extents of 20x10 give scaleX 20 and scaleY 30, so s
            // is 20 and the drawing uses 400x200 px.
            double scaleX = canvasW / System.Math.Max(1e-6, (maxX - minX));
            double scaleY = canvasH / System.Math.Max(1e-6, (maxY - minY));
            double s = System.Math.Min(scaleX, scaleY);

            // Content is anchored at the top-left padding corner and is not centred on the unused
            // axis.
            Point map(ADB.XYZ v)
            {
                double x = padding + (v.X - minX) * s;
                // Screen Y grows downward, so maxY maps to y = padding and minY maps to padding +
                // (maxY - minY) * s.
                double y = padding + (maxY - v.Y) * s; // Y flip
                return new Point(x, y);
            }

            return (map, s);
            }
            /// <summary>
            /// Only X and Y are read; Z is ignored.
            /// </summary>
            public (double minX, double minY, double maxX, double maxY) GetBounds(IEnumerable<ADB.XYZ> pts)
            {
            double minX = double.PositiveInfinity, minY = double.PositiveInfinity, maxX = double.NegativeInfinity, maxY = double.NegativeInfinity;
            foreach (var p in pts)
            {
                if (p.X < minX) minX = p.X;
                if (p.Y < minY) minY = p.Y;
                if (p.X > maxX) maxX = p.X;
                if (p.Y > maxY) maxY = p.Y;
            }
            // With no points the bounds become the unit square 0..1 instead of infinities.
            if (double.IsInfinity(minX)) { minX = minY = 0; maxX = maxY = 1; }
            return (minX, minY, maxX, maxY);
            }
            /// <summary>
            /// Collects points only for bounds, so points that adjacent segments share appear twice
            /// without harm; a curve that tessellates to nothing contributes its two endpoints.
            /// </summary>
            public List<ADB.XYZ> GatherLoopPoints(IList<IList<ADB.BoundarySegment>> loops)
            {
                var pts = new List<ADB.XYZ>(256);
                if (loops == null) return pts;

                foreach (var loop in loops)
                {
                    foreach (var seg in loop)
                    {
                        var curve = seg.GetCurve();
                        if (curve == null) continue;
                        var tess = curve.Tessellate();
                        if (tess != null && tess.Count > 0)
                            pts.AddRange(tess);
                        else
                        {
                            pts.Add(curve.GetEndPoint(0));
                            pts.Add(curve.GetEndPoint(1));
                        }
                    }
                }
                return pts;
            }
            /// <summary>
            /// Each loop becomes one Path, and with closed set the figure returns to its first
            /// start point.
            /// </summary>
            public void DrawPolylines(Canvas canvas, IList<IList<ADB.BoundarySegment>> loops,
                                             Func<ADB.XYZ, Point> map, Brush stroke,
                                             double thickness = 1, bool closed = true, bool filled = false)
            {
                if (canvas == null || loops == null || map == null) return;

                foreach (var loop in loops)
                {
                    // No Fill brush is set on the Path, so a filled figure still shows only its
                    // stroke.
                    var fig = new PathFigure { IsClosed = closed, IsFilled = filled };
                    var segs = new PathSegmentCollection();

                    Point? start = null;
                    foreach (var bs in loop)
                    {
                        var curve = bs.GetCurve();
                        if (curve == null) continue;

                        // The figure starts at the first non-null curve's start point; later
                        // segments add only their end points, so the segments are expected to
                        // chain end to start.
                        if (start is null)
                        {
                            start = map(curve.GetEndPoint(0));
                            fig.StartPoint = start.Value;
                        }

                        // Curves that are neither Line nor Arc add no segment, so the next drawn
                        // segment runs straight from the previous end.
                        if (curve is ADB.Line ln)
                        {
                            var p1 = map(ln.GetEndPoint(1));
                            segs.Add(new LineSegment(p1, true));
                        }
                        else if (curve is ADB.Arc arc)
                        {
                            // The first tessellated point is skipped because it coincides with the
                            // previous segment's end.
                            var pts = arc.Tessellate().Select(map).ToList();
                            foreach (var p in pts.Skip(1))
                                segs.Add(new LineSegment(p, true));
                        }
                    }

                    fig.Segments = segs;
                    var geo = new PathGeometry(new[] { fig });
                    var path = new Path { Stroke = stroke, StrokeThickness = thickness, Data = geo };
                    canvas.Children.Add(path);
                }
            }
            /// <summary>
            /// The line is returned, not added to the canvas; the 4,4 dash pattern is measured in
            /// multiples of the stroke thickness.
            /// </summary>
            public Line BuildDashedLine(Point s, Point e, double thickness = 2)
            {
                var l = new Line { X1 = s.X, Y1 = s.Y, X2 = e.X, Y2 = e.Y, StrokeThickness = thickness, Stroke = Brushes.OrangeRed };
                l.StrokeDashArray = new DoubleCollection { 4, 4 };
                return l;
            }

            // --- Auto-Boundary helpers ---
            public (Func<Point2D, Point> map, double scale) BuildMapper2D(Canvas canvas, IEnumerable<Point2D> allPoints, double padding = 20)
            {
                // Same fitting as BuildMapper, but bounds come from LINQ Min/Max, which is safe
                // here because the list is non-empty past the early return.
                var pts = allPoints?.ToList() ?? [];
                if (canvas == null || pts.Count == 0) return ((p) => new Point(p.X, p.Y), 1.0);

                double minX = pts.Min(p => p.X), maxX = pts.Max(p => p.X);
                double minY = pts.Min(p => p.Y), maxY = pts.Max(p => p.Y);

                double canvasW = System.Math.Max(1, canvas.ActualWidth - 2 * padding);
                double canvasH = System.Math.Max(1, canvas.ActualHeight - 2 * padding);

                double scaleX = canvasW / System.Math.Max(1e-6, (maxX - minX));
                double scaleY = canvasH / System.Math.Max(1e-6, (maxY - minY));
                double s = System.Math.Min(scaleX, scaleY);

                Point map(Point2D v)
                {
                    double x = padding + (v.X - minX) * s;
                    double y = padding + (maxY - v.Y) * s; // Y flip
                    return new Point(x, y);
                }

                return (map, s);
            }

            /// <summary>
            /// Only DirectLine and ArcLine are drawn; other BaseLine kinds are skipped, and one
            /// dashArray instance is shared by all shapes from a call.
            /// </summary>
            public void DrawWallLines(Canvas canvas, IEnumerable<BaseLine> lines, Func<Point2D, Point> map, Brush stroke, double thickness = 1.5, DoubleCollection dashArray = null)
            {
                if (canvas == null || lines == null || map == null) return;

                foreach (var line in lines)
                {
                    if (line is DirectLine dl)
                    {
                        var len = System.Math.Sqrt(System.Math.Pow(dl.EndPoint.X - dl.StartPoint.X, 2) + System.Math.Pow(dl.EndPoint.Y - dl.StartPoint.Y, 2));
                        // The length check is in model units, before mapping, so a zero-length
                        // wall is skipped whatever the scale.
                        if (len < 1e-6) continue;

                        var p1 = map(dl.StartPoint);
                        var p2 = map(dl.EndPoint);
                        var ln = new Line { X1 = p1.X, Y1 = p1.Y, X2 = p2.X, Y2 = p2.Y, Stroke = stroke, StrokeThickness = thickness };
                        if (dashArray != null) ln.StrokeDashArray = dashArray;
                        canvas.Children.Add(ln);
                    }
                    else if (line is ArcLine al)
                    {
                        var geo = BuildArcGeometry(al, map);
                        var path = new Path { Stroke = stroke, StrokeThickness = thickness, Data = geo };
                        if (dashArray != null) path.StrokeDashArray = dashArray;
                        canvas.Children.Add(path);
                    }
                }
            }

            /// <summary>
            /// Size is the half-length of each arm in pixels, so markers keep their size at any
            /// scale; each point adds two Line children.
            /// </summary>
            public void DrawCrosses(Canvas canvas, IEnumerable<Point2D> points, Func<Point2D, Point> map, double size = 6, double thickness = 1.0, Brush stroke = null)
            {
                if (canvas == null || points == null || map == null) return;
                var brush = stroke ?? Brushes.DarkSlateGray;

                foreach (var p in points)
                {
                    var sp = map(p);
                    canvas.Children.Add(new Line { X1 = sp.X - size, Y1 = sp.Y, X2 = sp.X + size, Y2 = sp.Y, Stroke = brush, StrokeThickness = thickness });
                    canvas.Children.Add(new Line { X1 = sp.X, Y1 = sp.Y - size, X2 = sp.X, Y2 = sp.Y + size, Stroke = brush, StrokeThickness = thickness });
                }
            }

            /// <summary>
            /// Clearing first lets repeated calls replace the previous preview. Later children draw
            /// above earlier ones, so crosses sit on top of the walls.
            /// </summary>
            public void DrawAutoBoundaryPreview(Canvas canvas, AutoAreaBoundaryResult result, double padding = 20)
            {
                if (canvas == null || result == null) return;
                Clear(canvas);

                // Gather bounds from all drawable points/lines
                var allPoints = EnumerateAllPoints(result).ToList();
                // The mapper reads the canvas size at this moment, so the preview must be redrawn
                // after a resize to fit again.
                var mapper = BuildMapper2D(canvas, allPoints, padding);
                var map = mapper.map;

                // Wall lines
                if (result.ExternalWallLines?.Count > 0)
                    DrawWallLines(canvas, result.ExternalWallLines, map, Brushes.SteelBlue, 2.0, null);

                // Internal and balcony walls differ from external walls by colour and the 4,4
                // dash.
                if (result.InternalWallLines?.Count > 0)
                    DrawWallLines(canvas, result.InternalWallLines, map, Brushes.OrangeRed, 2.0, new DoubleCollection { 4, 4 });

                if (result.BalconyWallLines?.Count > 0)
                    DrawWallLines(canvas, result.BalconyWallLines, map, Brushes.Yellow, 2.0, new DoubleCollection { 4, 4 });

                // Points (crosses)
                if (result.AreaPoints?.Count > 0)
                    DrawCrosses(canvas, result.AreaPoints, map, size: 6, thickness: 1.2, Brushes.ForestGreen);

                if (result.BalconyPoints?.Count > 0)
                    DrawCrosses(canvas, result.BalconyPoints, map, size: 6, thickness: 1.2, Brushes.ForestGreen);
            }

            /// <summary>
            /// Lazily yields every point used for bounds; null lists are skipped, and for arcs the
            /// on-arc point is included as well as both ends.
            /// </summary>
            private static IEnumerable<Point2D> EnumerateAllPoints(AutoAreaBoundaryResult result)
            {
                if (result.AreaPoints != null)
                    foreach (var p in result.AreaPoints) yield return p;
                if (result.BalconyPoints != null)
                    foreach (var p in result.BalconyPoints) yield return p;

                foreach (var p in LinePoints(result.ExternalWallLines)) yield return p;
                foreach (var p in LinePoints(result.InternalWallLines)) yield return p;
                foreach (var p in LinePoints(result.BalconyWallLines)) yield return p;
            }

            private static IEnumerable<Point2D> LinePoints(IEnumerable<BaseLine> lines)
            {
                if (lines == null) yield break;
                foreach (var l in lines)
                { yield return l.StartPoint; yield return l.EndPoint; if (l is ArcLine a) yield return a.OnArcPoint; }
            }
            // Geometry builder for ArcLine using atan2
            private static Geometry BuildArcGeometry(ArcLine al, Func<Point2D, Point> map)
            {
                // The radius is measured from the centre to the start point; a near-zero radius
                // falls back to a straight segment from start to end.
                var c = al.GetCircleCenter();
                var r = System.Math.Sqrt(System.Math.Pow(al.StartPoint.X - c.X, 2) + System.Math.Pow(al.StartPoint.Y - c.Y, 2));

                if (r <= 1e-9)
                {
                    var fig0 = new PathFigure { StartPoint = map(al.StartPoint), IsClosed = false, IsFilled = false };
                    fig0.Segments = new PathSegmentCollection { new LineSegment(map(al.EndPoint), true) };
                    return new PathGeometry(new[] { fig0 });
                }

                // Brings an angle into [0, 2π).
                static double NormalizeAngle(double a)
                {
                    while (a < 0) a += 2 * System.Math.PI;
                    while (a >= 2 * System.Math.PI) a -= 2 * System.Math.PI;
                    return a;
                }
                // Atan2 runs on model coordinates before mapping, so increasing angle is
                // counterclockwise in model space and the Y flip happens later in map.
                static double Angle(Point2D from, Point2D to)
                {
                    double dx = to.X - from.X, dy = to.Y - from.Y;
                    return System.Math.Atan2(dy, dx);
                }

                double a0 = NormalizeAngle(Angle(c, al.StartPoint));
                double a1 = NormalizeAngle(Angle(c, al.EndPoint));
                double aMid = NormalizeAngle(Angle(c, al.OnArcPoint));

                // Unwraps b and m past a to test whether m lies on the counterclockwise sweep from
                // a to b. Example: a=350°, b=10°, m=0° become b=370°, m=360°, so the result is
                // true.
                static bool AngleBetween(double a, double b, double m)
                {
                    if (b < a) b += 2 * System.Math.PI;
                    if (m < a) m += 2 * System.Math.PI;
                    return m >= a && m <= b;
                }

                double start = a0, end = a1;
                // If the on-arc point is not on the counterclockwise sweep from start to end, the
                // arc runs the other way, so the ends swap and the sweep goes counterclockwise
                // from the end point. Example: a0=0°, a1=90°, mid=225° gives start 90° and end
                // 360°, which contains 225°.
                if (!AngleBetween(start, end, aMid))
                {
                    // ters çevir
                    var t = end; end = start; start = t;
                    if (end < start) end += 2 * System.Math.PI;
                }
                else if (end < start) end += 2 * System.Math.PI;

                // 32 segments give 33 samples, including both end angles exactly; points are
                // rebuilt from centre and radius, then mapped.
                const int segments = 32;
                var fig = new PathFigure { IsClosed = false, IsFilled = false };
                var segs = new PathSegmentCollection();

                for (int i = 0; i <= segments; i++)
                {
                    double t = i / (double)segments;
                    double a = start + t * (end - start);
                    var x = c.X + r * System.Math.Cos(a);
                    var y = c.Y + r * System.Math.Sin(a);
                    var sp = map(new Point2D(x, y));
                    if (i == 0) fig.StartPoint = sp;
                    else segs.Add(new LineSegment(sp, true));
                }

                fig.Segments = segs;
                return new PathGeometry(new[] { fig });
            }

        }
    }
}
