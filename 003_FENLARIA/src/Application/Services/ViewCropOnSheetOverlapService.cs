/*
 * Decides whether the crop regions of plan views placed on a sheet overlap each other on that
 * sheet. For each viewport whose plan view has an active, visible crop, every crop loop made only
 * of lines is mapped from model space into the viewport's box on the sheet. Each mapped loop is
 * kept as points, edges and a bounding box. Every pair of viewports is then tested, first by
 * bounding box and then edge against edge, and each touching or crossing pair is returned as an
 * ordered id pair. Failures are logged and answered with false.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System;
using System.Linq;
using FENLARIA.DL.RevitAccess;
using FENLARIA.SL;

namespace FENLARIA.Application.Services;
public sealed class ViewCropOnSheetOverlapService : IViewCropOnSheetOverlapService
{
    /// <summary>
    /// Immutable 2D point in sheet coordinates; Z is dropped because all tests run in the sheet
    /// plane.
    /// </summary>
    private readonly struct Pt
    {
        public double X { get; }
        public double Y { get; }
        public Pt(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
    /// <summary>
    /// Directed edge from A to B of a contour ring.
    /// </summary>
    private readonly struct Seg
    {
        public Pt A { get; }
        public Pt B { get; }
        public Seg(Pt a, Pt b)
        {
            A = a;
            B = b;
        }
    }
    /// <summary>
    /// Per-viewport result: Contours holds each ring, Segments flattens the edges of all rings
    /// together, and BBox is the union of the rings' boxes used by the quick pair filter.
    /// </summary>
    private sealed class ViewContoursOnSheet
    {
        public Viewport Viewport { get; }
        public IReadOnlyList<IReadOnlyList<Pt>> Contours { get; }
        public IReadOnlyList<Seg> Segments { get; }
        public Outline BBox { get; }
        public ViewContoursOnSheet(Viewport vp, IReadOnlyList<IReadOnlyList<Pt>> contours, IReadOnlyList<Seg> segments, Outline bbox)
        {
            Viewport = vp; Contours = contours; Segments = segments; BBox = bbox; 
        }
    }
    /// <summary>
    /// Shared tolerance for point equality, bounding-box gaps, orientation signs and on-segment
    /// slack.
    /// </summary>
    private const double Eps = 1e-8; // допуск для перетину

    private readonly IRevitDataProvider _dataProvider;
    public ViewCropOnSheetOverlapService(IRevitDataProvider dataProvider)
    {
        _dataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
    }
    public bool HasOverlappingCropsOnSheet(
        string sheetId,
        out List<(ElementId, ElementId)> overlaps,
        double toleranceFeet = 1e-6)
    {
        overlaps = new List<(ElementId, ElementId)>();

        // The sheet is looked up by the string id in the provider's active document; anything that
        // is not a sheet ends the call with false and an empty list.
        if (_dataProvider.ActiveDocument.GetElement(sheetId) is not ViewSheet sheet)
        {
            LogSrv.Instance.Error("Requested sheet not found.");
            return false;
        }

        // Later lookups use the sheet's own document.
        var doc = sheet.Document;

        try
        {
            // 1) Усі видові екрани (Viewport) на листі
            var viewports = new FilteredElementCollector(doc, sheet.Id)
                .OfClass(typeof(Viewport))
                .Cast<Viewport>()
                .ToList();

            // 2) Контури кропу на листі для кожного viewport
            var contoursOnSheet = new List<ViewContoursOnSheet>(viewports.Count);

            // Only plan views whose crop box is both active and visible, and whose crop manager
            // can hold a shape, contribute contours; other viewports are skipped without a log
            // entry.
            foreach (var vp in viewports)
            {
                if (doc.GetElement(vp.ViewId) is not ViewPlan plan) continue;
                if (!plan.CropBoxActive || !plan.CropBoxVisible) continue;
                var csm = plan.GetCropRegionShapeManager();
                if (csm == null || !csm.CanHaveShape) continue;

                var shape = csm.GetCropShape();// контури в моделі
                if (shape == null || shape.Count == 0) continue;

                var cropBox = plan.CropBox;// CropBox все одно потрібен для нормалізації позицій вершин
                if (cropBox == null) continue;
                XYZ cbMin = cropBox.Min, cbMax = cropBox.Max;
                // Widths and heights are clamped to 1e-12 so a degenerate box cannot cause a
                // division by zero.
                double cbW = Math.Max(1e-12, cbMax.X - cbMin.X);
                double cbH = Math.Max(1e-12, cbMax.Y - cbMin.Y);
                // The crop shape is in model coordinates; the inverse of the crop box transform
                // brings it into the box's own frame, where Min and Max are expressed.
                var toCrop = cropBox.Transform.Inverse;
                
                var bbSheet = vp.GetBoxOutline();//рамка  viewport на листі
                XYZ vpMin = bbSheet.MinimumPoint, vpMax = bbSheet.MaximumPoint;
                double vpW = Math.Max(1e-12, vpMax.X - vpMin.X);
                double vpH = Math.Max(1e-12, vpMax.Y - vpMin.Y);

                var rot = vp.Rotation;// Повертання (якщо потрібно)

                var contours = new List<IReadOnlyList<Pt>>();
                var segments = new List<Seg>();
                var localBoxes = new List<Outline>();
                foreach (var loop in shape)//міняю переведення контурів в площину листа на використання фактичних кордонів viewport
                {
                    var ring = new List<Pt>(capacity: 32);
                    bool allLines = true;

                    // The ring takes the first line's start point once and then each line's end
                    // point, so it relies on the loop's lines following each other end to start.
                    foreach (var c in loop)
                    {
                        if (c is not Line ln) { allLines = false; break; }

                        XYZ p1 = toCrop.OfPoint(ln.GetEndPoint(0));
                        XYZ p2 = toCrop.OfPoint(ln.GetEndPoint(1));

                        //Normalize to crop box [0..1], CRIT!!! Crop region - sheet 2D; CropBox может иметь Z
                        double nx1 = (p1.X - cbMin.X) / cbW;
                        double ny1 = (p1.Y - cbMin.Y) / cbH;
                        double nx2 = (p2.X - cbMin.X) / cbW;
                        double ny2 = (p2.Y - cbMin.Y) / cbH;
                        //Flatten on sheet by Viewport.GetBoxOutline() with rotation
                        Pt s1 = ApplyRotationAndPlace(nx1, ny1, vpMin, vpW, vpH, rot);
                        Pt s2 = ApplyRotationAndPlace(nx2, ny2, vpMin, vpW, vpH, rot);

                        if (ring.Count == 0) ring.Add(s1);
                        ring.Add(s2);
                    }

                    // A loop with any arc or spline is dropped whole, but the view's other loops
                    // are still used.
                    if (!allLines)
                    {
                        LogSrv.Instance.Warn("View " + vp.Name + ": crop shape contains non-line curve; skipping this loop.");
                        continue;
                    }

                    // drop the closing point if it duplicates the first one
                    if (ring.Count > 1 && SamePoint(ring[0], ring[ring.Count - 1], Eps))
                        ring.RemoveAt(ring.Count - 1);

                    // Fewer than three points cannot enclose an area, so such rings are skipped;
                    // removing the closing duplicate above also keeps ToSegments from producing a
                    // zero-length closing edge.
                    if (ring.Count >= 3)
                    {
                        contours.Add(ring);

                        var segList = ToSegments(ring);
                        segments.AddRange(segList);

                        localBoxes.Add(ComputeBBoxXY(ring));
                    }
                    
                }

                // A viewport enters the list only with at least one ring, which also keeps
                // localBoxes non-empty so UnionBoxes never returns its infinite start values.
                if (contours.Count > 0)
                    contoursOnSheet.Add(new ViewContoursOnSheet(vp, contours, segments, UnionBoxes(localBoxes)));
            }
            // 3) Перевірка перетинів.
            for (int i = 0; i < contoursOnSheet.Count; i++)
            {
                var A = contoursOnSheet[i];

                // Starting j at i + 1 tests each unordered pair once and never a viewport against
                // itself.
                for (int j = i + 1; j < contoursOnSheet.Count; j++)
                {
                    var B = contoursOnSheet[j];
                    // Быстрый bbox-фильтр
                    if (!BoxIntersects(A.BBox, B.BBox, Eps)) continue;

                    bool intersects = false;
                    // Every edge of every ring of A is tested against every edge of B; the first
                    // hit ends both loops.
                    foreach (var sa in A.Segments)
                    {
                        if (intersects) break;
                        foreach (var sb in B.Segments)
                        {
                            if (SegmentsIntersect(sa, sb))
                            {
                                intersects = true;
                                break;
                            }
                        }
                    }

                    if (intersects)
                        overlaps.Add(MakePair(A.Viewport.Id, B.Viewport.Id));
                }
    
            }

            // 4) Унікалізація пар і лог
            overlaps = overlaps.Distinct().ToList();

            LogSrv.Instance.Info($"[{nameof(HasOverlappingCropsOnSheet)}] Overlapping crops on the sheet... regions: {contoursOnSheet.Count}, overlaps: {overlaps.Count}.");

            return overlaps.Count > 0;
        }
        catch (Exception ex)
        {
            // Any exception from the Revit calls is logged and answered with false; pairs found
            // before the failure stay in overlaps.
            LogSrv.Instance.Error($"[{nameof(HasOverlappingCropsOnSheet)}] {ex}");
            return false;
        }
    }


    // =============== HELPERS ===============
    private static Pt ApplyRotationAndPlace(double nx, double ny, XYZ origin, double w, double h, ViewportRotation rot)
    {
        // This maps the normalised crop position into the viewport box for each rotation. For
        // example, with Clockwise rotation, (nx, ny) = (0, 0) lands at (origin.X, origin.Y + h).
        // Any other value maps both axes reversed, as in a half turn.
        switch (rot)
        {
            case ViewportRotation.None:
                return new Pt(origin.X + nx * w, origin.Y + ny * h);
            case ViewportRotation.Clockwise:
                return new Pt(origin.X + ny * w, origin.Y + (1.0 - nx) * h);
            // With Counterclockwise, (nx, ny) = (0, 0) lands at (origin.X + w, origin.Y).
            case ViewportRotation.Counterclockwise:
                return new Pt(origin.X + (1.0 - ny) * w, origin.Y + nx * h);
            default:
                return new Pt(origin.X + (1.0 - nx) * w,  origin.Y + (1.0 - ny) * h);
        }
    }

    /// <summary>
    /// Closes the ring by pairing the last point with the first through the wrapped index, so four
    /// points give four edges.
    /// </summary>
    private static List<Seg> ToSegments(IReadOnlyList<Pt> ring)
    {
        var segs = new List<Seg>(ring.Count);
        for (int i = 0; i < ring.Count; i++)
        {
            var a = ring[i];
            var b = ring[(i + 1) % ring.Count];
            segs.Add(new Seg(a, b));
        }
        return segs;
    }
    private static bool SamePoint(Pt a, Pt b, double eps)
    {
        return Math.Abs(a.X - b.X) <= eps && Math.Abs(a.Y - b.Y) <= eps;
    }
    /// <summary>
    /// The box lies in the sheet plane at Z = 0; an empty input would leave infinite bounds, which
    /// the caller avoids by passing only rings of three or more points.
    /// </summary>
    private static Outline ComputeBBoxXY(IEnumerable<Pt> pts)
    {
        double minX = double.PositiveInfinity, minY = double.PositiveInfinity;
        double maxX = double.NegativeInfinity, maxY = double.NegativeInfinity;

        foreach (var p in pts)
        {
            if (p.X < minX) minX = p.X;
            if (p.Y < minY) minY = p.Y;
            if (p.X > maxX) maxX = p.X;
            if (p.Y > maxY) maxY = p.Y;
        }
        return new Outline(new XYZ(minX, minY, 0), new XYZ(maxX, maxY, 0));
    }
    private static Outline UnionBoxes(IReadOnlyList<Outline> boxes)
    {
        double minX = double.PositiveInfinity, minY = double.PositiveInfinity;
        double maxX = double.NegativeInfinity, maxY = double.NegativeInfinity;
        foreach (var bb in boxes)
        {
            XYZ bMin = bb.MinimumPoint, bMax = bb.MaximumPoint;
            if (bMin.X < minX) minX = bMin.X;
            if (bMin.Y < minY) minY = bMin.Y;
            if (bMax.X > maxX) maxX = bMax.X;
            if (bMax.Y > maxY) maxY = bMax.Y;
        }
        return new Outline(new XYZ(minX, minY, 0), new XYZ(maxX, maxY, 0));
    }
    /// <summary>
    /// Boxes that merely touch, or are apart by no more than eps, count as intersecting.
    /// </summary>
    private static bool BoxIntersects(Outline a, Outline b, double eps)
    {
        XYZ aMin = a.MinimumPoint, aMax = a.MaximumPoint;
        XYZ bMin = b.MinimumPoint, bMax = b.MaximumPoint;

        // AABB в плоскости XY на листе (Z = 0)
        return !(aMax.X < bMin.X - eps || bMax.X < aMin.X - eps ||
                 aMax.Y < bMin.Y - eps || bMax.Y < aMin.Y - eps);
    }
    /// <summary>
    /// Values within Eps of zero are treated as zero, so nearly collinear points count as
    /// collinear.
    /// </summary>
    internal static int Sgn(double v) => v > Eps ? 1 : (v < -Eps ? -1 : 0);
    /// <summary>
    /// Cross product of ab and ac: positive when c lies left of the line from a to b, negative when
    /// right; for a = (0, 0), b = (1, 0), c = (0, 1) it gives 1.
    /// </summary>
    private static double Orient(Pt a, Pt b, Pt c)
    {
        return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
    }
    /// <summary>
    /// Checks only that c lies inside the eps-widened box of a and b; this is enough because it is
    /// called only once c is known to be collinear with them.
    /// </summary>
    private static bool OnSegmentXY(Pt a, Pt b, Pt c)
    {
        // Формат XYZ.IsAlmostEqualTo is 3D so writen manually
        double minX = Math.Min(a.X, b.X) - Eps;
        double maxX = Math.Max(a.X, b.X) + Eps;
        double minY = Math.Min(a.Y, b.Y) - Eps;
        double maxY = Math.Max(a.Y, b.Y) + Eps;

        return (c.X >= minX && c.X <= maxX && c.Y >= minY && c.Y <= maxY);
    }
    /// <summary>
    /// A proper crossing is when each segment's endpoints lie on opposite sides of the other; the
    /// collinear checks then add touching ends and overlapping collinear parts, so shared edges
    /// count as intersections.
    /// </summary>
    private static bool SegmentsIntersect(Seg s, Seg t)
    {
        var p1 = s.A; var p2 = s.B;
        var q1 = t.A; var q2 = t.B;

        double o1 = Orient(p1, p2, q1);
        double o2 = Orient(p1, p2, q2);
        double o3 = Orient(q1, q2, p1);
        double o4 = Orient(q1, q2, p2);

        int s1 = Sgn(o1), s2 = Sgn(o2), s3 = Sgn(o3), s4 = Sgn(o4);

        if (s1 * s2 < 0 && s3 * s4 < 0) return true;

        if (s1 == 0 && OnSegmentXY(p1, p2, q1)) return true;
        if (s2 == 0 && OnSegmentXY(p1, p2, q2)) return true;
        if (s3 == 0 && OnSegmentXY(q1, q2, p1)) return true;
        if (s4 == 0 && OnSegmentXY(q1, q2, p2)) return true;

        return false;
    }
    /// <summary>
    /// Orders the ids by value so the same two viewports always yield the same tuple, which lets
    /// Distinct merge repeats.
    /// </summary>
    private static (ElementId, ElementId) MakePair(ElementId a, ElementId b)
    {
        return a.Value < b.Value ? (a, b) : (b, a);
    }
}
