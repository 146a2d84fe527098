using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.BL.AutoBoundary;
#nullable enable
public class AutoAreaBoundarySrv : IAutoAreaBoundarySrv
{
    public AutoAreaBoundaryResult Execute(List<BaseLine> wallLines, List<AutoAreaBoundaryBaseRule> rules)
    {
        LogSrv.Instance.Debug($"Execute called with {wallLines?.Count ?? 0} walls and {rules?.Count ?? 0} rules");

        if (rules == null)
            throw new ArgumentNullException("rules");

        // Each of the four rule types is required; only the first rule of each type is used.
        var wallGapRule = rules.OfType<WallGapAccuracyRule>().FirstOrDefault() ?? throw new InvalidOperationException("Rule is missing of type 'WallGapAccuracyRule'");
        var internalWallsRule = rules.OfType<IncludeInnerWallsRule>().FirstOrDefault() ?? throw new InvalidOperationException("Rule is missing of type 'IncludeInnerWallsRule'");
        var minimalAreaRule = rules.OfType<MinimalAreaAreaRule>().FirstOrDefault() ?? throw new InvalidOperationException("Rule is missing of type 'MinimalAreaAreaRule'");
        var externalLinePositionRule = rules.OfType<ExternalLinePositionRule>().FirstOrDefault() ?? throw new InvalidOperationException("Rule is missing of type 'ExternalLinePositionRule'");

        // Gap accuracy comes in centimeters and the minimal area in square meters; both are
        // converted to feet and square feet before use with the geometry.
        var wallGap = UnitsConverter.CentimetersToFeets(wallGapRule.GapAccuracy);
        var includeInternalWalls = internalWallsRule.IncludeInnerWalls;
        var minimalArea = UnitsConverter.MetersSquareToFeetsSquare(minimalAreaRule.MinimalArea);
        var lineLocationRule = externalLinePositionRule.ExternalLinePosition;
        LogSrv.Instance.Debug($"Parsed parameters: wallGap={wallGap.ToString(CultureInfo.InvariantCulture)}, includeInternalWalls={includeInternalWalls}, minimalArea={minimalArea.ToString(CultureInfo.InvariantCulture)}, lineLocationRule={lineLocationRule}");

        var initialWallCount = wallLines?.Count ?? 0;
        wallLines = RemoveParallelLines(wallLines);
        LogSrv.Instance.Debug($"RemoveParallelLines: {initialWallCount} -> {wallLines?.Count ?? 0} walls");

        // Lines of any other boundary type take no part in the result.
        var cutLines = wallLines.Where(x => x.BoundaryType == BoundaryType.CUT).ToList();
        var projectionLines = wallLines.Where(x => x.BoundaryType == BoundaryType.PROJECTION).ToList();
        LogSrv.Instance.Debug($"Found {cutLines.Count} cut lines, {projectionLines.Count} projection lines");

        // 1. Get the base lines with gaps fixed:
        var splittedCutLines = LineSplitter.SplitLines(cutLines, true);
        splittedCutLines.RemoveDuplicates();
        LogSrv.Instance.Debug($"After splitting: {splittedCutLines.Count}");

        var noGaps = LineGapPatcher.ConnectAll(splittedCutLines, wallGap);
        LogSrv.Instance.Debug($"After gap-fixing: {noGaps.Count}");

        // get the InnerContoursFinder result
        var innerContoursParams = InnerContoursFinder.GetContoursParameters(noGaps, 0.01, minimalArea);
        var lines = innerContoursParams.Lines;
        var points = innerContoursParams.Points;
        int contoursCount = innerContoursParams?.Contours?.Count ?? 0;
        LogSrv.Instance.Debug($"InnerContours: linesCount={lines?.Count ?? 0}, pointsCount={points?.Count ?? 0}, contours={contoursCount}");

        // находим внешние стены

        var outerShellLines = OuterShellFinder.GetOuterWalls(lines).ToList();
        // Every contour line that is not on the outer shell becomes an internal wall.
        var internalWallsLines = lines.Except(outerShellLines).ToList();
        LogSrv.Instance.Debug($"OuterShell: {outerShellLines.Count}, internal: {internalWallsLines.Count}");

        // Step 2 - if there are projection lines, find the balcony contours they form with the outer shell:
        var balconyWallsLines = new List<BaseLine>();
        var balconyPoints = new List<Point2D>();

        if (projectionLines.Count > 0)
        {
            LogSrv.Instance.Debug($"Projection lines present: {projectionLines.Count}");
            var allLines = LineSplitter.SplitLines(outerShellLines.Concat(projectionLines).ToList(), true);
            allLines.RemoveDuplicates();

            // Use the standard flow (as when there were no balconies)
            var externalGaps = LineGapPatcher.ConnectAll(allLines, wallGap);
            var contoursResult = InnerContoursFinder.GetContoursParameters(externalGaps, 0.01, minimalArea);
            LogSrv.Instance.Debug($"Contours found: {contoursResult.Contours.Count}");
            if (contoursResult.Contours.Count > 0)
            {
                // The contour with the largest absolute area is taken as the outline of the whole
                // floor; Abs makes the choice independent of the contour's winding.
                var outer = contoursResult.Contours.OrderByDescending(f => Math.Abs(f.Area)).First();
                // A balcony is any other contour with at least one projection edge.
                var bySquare = contoursResult.Contours.Where(f => f != outer && f.Edges.Any(x => x.BoundaryType == BoundaryType.PROJECTION)).ToList();
                // Edges that duplicate an edge of the outline are dropped, so outer walls are not
                // returned again as balcony lines.
                balconyWallsLines = bySquare.SelectMany(f => f.Edges).Distinct().ToList().Where(x => !outer.Edges.Any(o => LineExtensions.IsDuplicate(x, o))).ToList();
                // One interior point per balcony contour, in the same order as bySquare.
                balconyPoints = bySquare.Select(x => InnerContoursFinder.FindInteriorPoint(x.Vertices, 0.01)).ToList();
                LogSrv.Instance.Debug($"Balcony contours count: {bySquare.Count}, balconyWallsLines: {balconyWallsLines.Count}, balconyPoints: {balconyPoints.Count}");
            }
            else
                LogSrv.Instance.Debug("No contours found for projection lines");
        }
        else
            LogSrv.Instance.Debug("No projection lines found");
        var newOuterLines = outerShellLines;

        // 3. For any line position other than external by full,
        // the neighbor lines of the outer lines are searched.
        if (lineLocationRule != LocationLineOption.ExternalByFull)
        {
            LogSrv.Instance.Debug($"Applying line location rule={lineLocationRule}");
            var neighborsInfo = FindNeighborLines(newOuterLines);
            newOuterLines = ExtendOrTrimLines(neighborsInfo, newOuterLines);
        }
        else
            LogSrv.Instance.Debug("Skipping ExtendOrTrimLines (External by full)");

        // 4. Transorm the results according the rule settings
        var output = new AutoAreaBoundaryResult();
        // Excluding inner walls also empties balcony lines and all area and balcony points, not
        // only the internal lines.
        if (includeInternalWalls == false)
        {
            output.ExternalWallLines = newOuterLines;
            output.InternalWallLines = new List<BaseLine>();
            output.BalconyWallLines = new List<BaseLine>();
            output.AreaPoints = new List<Point2D>();
            output.BalconyPoints = new List<Point2D>();
        }
        // this means that we want to get inner lines. Additionally, balcony
        // lines and area points are returned.
        else
        {
            output.ExternalWallLines = newOuterLines;
            output.InternalWallLines = internalWallsLines;
            output.BalconyWallLines = balconyWallsLines;
            output.AreaPoints = points;
            output.BalconyPoints = balconyPoints;
        }

        LogSrv.Instance.Debug($"Execute result: includeInternalWalls={includeInternalWalls}, ExternalWallLines={output.ExternalWallLines?.Count ?? 0}, InternalWallLines={output.InternalWallLines?.Count ?? 0}, BalconyWallLines={output.BalconyWallLines?.Count ?? 0}, AreaPoints={output.AreaPoints?.Count ?? 0}, BalconyPoints={output.BalconyPoints?.Count ?? 0}");
        return output;
    }

    /// <summary>
    /// Removes parallel lines:
    /// of two parallel, not collinear, overlapping lines that lie closer than
    /// half of their wall thicknesses, the thinner (or, for equal thickness, the shorter) one is removed.
    /// </summary>
    /// <param name="lines"></param>
    /// <returns></returns>
    public static List<BaseLine> RemoveParallelLines(List<BaseLine> lines)
    {
        // if lines have same directions (are parallel) but are not collinear
        var toRemove = new List<BaseLine>();

        foreach (var left in lines)
        {
            // A line already marked for removal is not used to mark others.
            if (toRemove.Contains(left))
                continue;

            foreach (var right in lines)
            {
                double leftWidth = left.WallThickness;
                double rightWidth = right.WallThickness;

                if (ReferenceEquals(left, right)) continue;
                if (!IsParallel(left, right)) continue;
                // Collinear pairs lie on one axis and are not handled here.
                if (IsCollinear(right, left)) continue;
                if (!HasParallelProjectionOverlap(left, right)) continue;

                double d1 = RayDistanceToParallel(left, right);
                double midOffset = (leftWidth / 2.0) + (rightWidth / 2.0);

                // The two wall bodies touch or cross when the axis distance is below the sum of
                // the half-thicknesses. Thicknesses 0.8 and 0.5 give 0.65, so an axis distance of
                // 0.6 marks the thinner line.
                if (!(d1 < midOffset + 1e-6)) continue;
                if (Math.Max(leftWidth, rightWidth) - Math.Min(leftWidth, rightWidth) > 1e-6)
                {
                    if (leftWidth < rightWidth) toRemove.Add(left);
                    else toRemove.Add(right);
                }
                else if (Math.Abs(leftWidth - rightWidth) <= 1e-6) // widths equal
                {
                    // With equal thicknesses only pairs of DirectLine are resolved, by length; for
                    // other pairs neither line is marked.
                    if (left is DirectLine leftLine && right is DirectLine rightLine)
                    {
                        if (leftLine.Length < rightLine.Length)
                            toRemove.Add(left);
                        else
                            toRemove.Add(right);
                    }
                }
                else toRemove.Add(right);
            }
        }


        // Except compares by the lines' equality, and the result keeps the input order.
        var withoutParallel = lines.Except(toRemove).ToList();
        return withoutParallel;
    }

    /// <summary>
    /// For each line, finds the other line whose nearer endpoint is closest to this line's start,
    /// and likewise for its end. Ids rather than references are returned, so callers must resolve
    /// them again. With fewer than two lines every neighbor is null.
    /// </summary>
    public static List<(BaseLine Line, string? PrevNeighborId, string? NextNeighborId)> FindNeighborLines(List<BaseLine> lines)
    {
        if (lines == null)
            throw new ArgumentNullException(nameof(lines));

        var results = new List<(BaseLine, string?, string?)>(lines.Count);

        if (lines.Count < 2)
        {
            foreach (var l in lines)
                results.Add((l, null, null));

            return results;
        }

        foreach (var current in lines)
        {
            var a = current.StartPoint;
            var b = current.EndPoint;

            BaseLine? bestStart = null;
            double bestDistSqStart = double.MaxValue;

            BaseLine? bestEnd = null;
            double bestDistSqEnd = double.MaxValue;

            // Ties keep the first line in list order, because only a strictly smaller distance
            // replaces the best one. The same line may be both the start and the end neighbor.
            foreach (var other in lines)
            {
                if (ReferenceEquals(other, current)) continue;

                var otherStart = other.StartPoint;
                var otherEnd = other.EndPoint;

                // Start endpoint: compute minimal squared distance
                double localMinStart;
                // A shared endpoint counts as distance zero, so touching lines beat any line that
                // is merely close.
                if (a.IsEqualTo(otherStart) || a.IsEqualTo(otherEnd))
                {
                    localMinStart = 0.0;
                }
                else
                {
                    double dx1 = a.X - otherStart.X;
                    double dy1 = a.Y - otherStart.Y;
                    double d1 = dx1 * dx1 + dy1 * dy1;

                    double dx2 = a.X - otherEnd.X;
                    double dy2 = a.Y - otherEnd.Y;
                    double d2 = dx2 * dx2 + dy2 * dy2;

                    localMinStart = Math.Min(d1, d2);
                }

                if (localMinStart < bestDistSqStart)
                {
                    bestDistSqStart = localMinStart;
                    bestStart = other;
                }

                // End endpoint: compute minimal squared distance
                double localMinEnd;
                if (b.IsEqualTo(otherStart) || b.IsEqualTo(otherEnd))
                {
                    localMinEnd = 0.0;
                }
                else
                {
                    double dx1 = b.X - otherStart.X;
                    double dy1 = b.Y - otherStart.Y;
                    double d1 = dx1 * dx1 + dy1 * dy1;

                    double dx2 = b.X - otherEnd.X;
                    double dy2 = b.Y - otherEnd.Y;
                    double d2 = dx2 * dx2 + dy2 * dy2;

                    localMinEnd = Math.Min(d1, d2);
                }

                if (localMinEnd < bestDistSqEnd)
                {
                    bestDistSqEnd = localMinEnd;
                    bestEnd = other;
                }
            }

            results.Add((current,
                         bestStart?.ElementId,
                         bestEnd?.ElementId));
        }

        return results;
    }

    public static List<BaseLine> ExtendOrTrimLines(List<(BaseLine Line, string? PrevNeighborId, string? NextNeighborId)> linesData, List<BaseLine> lines)
    {
        if (linesData == null)
            throw new ArgumentNullException(nameof(linesData));
        if (lines == null)
            throw new ArgumentNullException(nameof(lines));

        var output = new List<BaseLine>(linesData.Count);
        double minLenSq = 1e-4;

        foreach (var item in linesData)
        {
            var line = item.Line;
            var prevId = item.PrevNeighborId;
            var nextId = item.NextNeighborId;

            if (line == null || line.StartPoint == null || line.EndPoint == null)
            {
                if (line != null) output.Add(line);
                continue;
            }

            Point2D A = line.StartPoint;
            Point2D B = line.EndPoint;

            // guard against zero-length lines
            var diff = B - A;
            // Lines shorter than 0.01 (squared length 1e-4) are passed through unchanged.
            if (diff.LengthSquared() <= minLenSq)
            {
                output.Add(line);
                continue;
            }

            // Compute intersection with PREV neighbor extension
            if (!string.IsNullOrWhiteSpace(prevId))
            {
                // Several lines can carry the same ElementId, such as pieces of one wall, so the
                // id is narrowed to the piece nearest this endpoint.
                var prev = FindClosestNeighbor(lines, prevId, line, A);
                if (prev != null && prev.StartPoint != null && prev.EndPoint != null)
                {
                    // The intersection of the infinite lines is used and the within-segment flag
                    // is ignored, so the end is extended or trimmed to the neighbor's line whether
                    // or not the segments meet. A parallel neighbor leaves the end unchanged.
                    if (TryIntersectLines(A, B, prev.StartPoint, prev.EndPoint, out var inter, out var within2))
                    {
                        A = inter;
                    }
                }
            }


            // Compute intersection with NEXT neighbor extension
            if (!string.IsNullOrWhiteSpace(nextId))
            {
                var next = FindClosestNeighbor(lines, nextId, line, B);
                if (next != null && next.StartPoint != null && next.EndPoint != null)
                {
                    // A may already have moved, but it stays on the same infinite line, so this
                    // intersection is the same as with the old start.
                    if (TryIntersectLines(A, B, next.StartPoint, next.EndPoint, out var inter, out var within))
                    {
                        B = inter;
                    }
                }
            }

            // Set the final coordinates on the line and return
            line.StartPoint = A;
            line.EndPoint = B;
            output.Add(line);
        }

        return output;
    }

    private static BaseLine? FindClosestNeighbor(List<BaseLine> lines, string? elementId, BaseLine? exclude, Point2D point)
    {
        BaseLine? closest = null;
        var bestDistSq = double.MaxValue;

        foreach (var line in lines)
        {
            if (line == null)
            {
                continue;
            }

            if (line.StartPoint is null)
            {
                continue;
            }

            if (line.EndPoint is null)
            {
                continue;
            }

            if (ReferenceEquals(line, exclude))
            {
                continue;
            }

            if (!string.Equals(line.ElementId, elementId, StringComparison.Ordinal))
            {
                continue;
            }

            var start = line.StartPoint;
            var end = line.EndPoint;
            var dxStart = point.X - start.X;
            var dyStart = point.Y - start.Y;
            var distSqStart = dxStart * dxStart + dyStart * dyStart;
            var dxEnd = point.X - end.X;
            var dyEnd = point.Y - end.Y;
            var distSqEnd = dxEnd * dxEnd + dyEnd * dyEnd;
            var distSq = Math.Min(distSqStart, distSqEnd);
            if (!(distSq < bestDistSq))
            {
                continue;
            }

            bestDistSq = distSq;
            closest = line;
        }

        return closest;
    }

    private static bool TryIntersectLines(Point2D p1, Point2D p2, Point2D q1, Point2D q2, out Point2D intersection, out bool withinSegments)
    {
        var epsilonEndpoint = 0.01;
        var epsilonEndpointSq = epsilonEndpoint * epsilonEndpoint;
        var r = p2 - p1;
        var s = q2 - q1;
        var rLengthSq = r.LengthSquared();
        var sLengthSq = s.LengthSquared();
        // A segment shorter than 0.01 has no usable direction, so no intersection is reported.
        if (rLengthSq <= epsilonEndpointSq || sLengthSq <= epsilonEndpointSq)
        {
            intersection = new(0.0, 0.0);
            withinSegments = false;
            return false;
        }

        // The cross product scales with both segment lengths, so this is not a pure angle test.
        // For two unit-length segments, |sin θ| ≤ 0.001 rejects angles under about 0.057°; for
        // longer segments the limit shrinks.
        var denominator = Cross(r, s);
        if (Math.Abs(denominator) <= 0.001)
        {
            intersection = new(0.0, 0.0);
            withinSegments = false;
            return false;
        }

        var qp = q1 - p1;
        // t = cross(q - p, s) / cross(r, s), u = cross(q - p, r) / cross(r, s)
        var t = Cross(qp, s) / denominator;
        var u = Cross(qp, r) / denominator;

        intersection = new(p1.X + t * r.X, p1.Y + t * r.Y);

        // Check if intersection is within parametric range of both segments
        withinSegments = t >= -epsilonEndpoint && t <= 1 + epsilonEndpoint && u >= -epsilonEndpoint && u <= 1 + epsilonEndpoint;
        return true;
    }

    private static double Cross(Point2D a, Point2D b)
    {
        return a.X * b.Y - a.Y * b.X;
    }

    /// <summary>
    /// Creates a copy of a base line
    /// </summary>
    /// <param name="src">base line to copy</param>
    /// <returns>base line which is a copy of the src</returns>
    public static BaseLine CloneLine(BaseLine src)
    {
        // A line with a null or empty ElementId always becomes a plain BaseLine, even when the
        // source is a DirectLine or an ArcLine. Points are rebuilt as new Point2D values, so
        // moving the clone leaves the source unchanged.
        if (!string.IsNullOrEmpty(src.ElementId))
        {
            if (src is DirectLine dirLine)
            {
                return new DirectLine(
                    dirLine.ElementId,
                    new Point2D(dirLine.StartPoint.X, dirLine.StartPoint.Y),
                    new Point2D(dirLine.EndPoint.X, dirLine.EndPoint.Y),
                    dirLine.WallThickness,
                    dirLine.Offset);
            }

            if (src is ArcLine arcLine)
            {
                return new ArcLine(
                    arcLine.ElementId,
                    new Point2D(arcLine.StartPoint.X, arcLine.StartPoint.Y),
                    new Point2D(arcLine.EndPoint.X, arcLine.EndPoint.Y),
                    new Point2D(arcLine.OnArcPoint.X, arcLine.OnArcPoint.Y));
            }
        }

        return new BaseLine(
            src.ElementId,
            new Point2D(src.StartPoint.X, src.StartPoint.Y),
            new Point2D(src.EndPoint.X, src.EndPoint.Y),
            src.WallThickness,
            src.Offset);
    }

    public static bool HasParallelProjectionOverlap(
    BaseLine a,
    BaseLine b,
    double angleToleranceRad = 1e-6,
    double lengthTolerance = 1e-9)
    {
        return TryGetParallelProjectionOverlapLength(
                   a,
                   b,
                   out double overlapLength,
                   angleToleranceRad,
                   lengthTolerance)
               && overlapLength > System.Math.Max(a.WallThickness, b.WallThickness);
    }

    /// <summary>
    /// Computes the overlap length of both lines projected on the direction of the first line.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <param name="overlapLength"></param>
    /// <param name="angleToleranceRad"></param>
    /// <param name="lengthTolerance"></param>
    /// <returns></returns>
    public static bool TryGetParallelProjectionOverlapLength(
    BaseLine a,
    BaseLine b,
    out double overlapLength,
    double angleToleranceRad = 1e-6,
    double lengthTolerance = 1e-9)
    {
        overlapLength = double.NaN;

        if (a == null || b == null)
        {
            return false;
        }

        var dirA = a.GetDirection();
        var dirB = b.GetDirection();

        if (IsDegenerate(dirA) || IsDegenerate(dirB))
        {
            return false;
        }

        var axisDir = dirA;
        // Both lines are projected onto A's direction. For example, ranges [0, 5] and [3, 8] give
        // an overlap of 2.
        var rangeA = GetProjectionRange(a.StartPoint, a.EndPoint, axisDir);
        var rangeB = GetProjectionRange(b.StartPoint, b.EndPoint, axisDir);

        var overlapStart = Math.Max(rangeA.Start, rangeB.Start);
        var overlapEnd = Math.Min(rangeA.End, rangeB.End);

        var overlap = overlapEnd - overlapStart;
        // A gap larger than lengthTolerance reports NaN but still returns true, so true only means
        // the lines could be measured. A negative overlap within tolerance is clamped to 0.
        if (overlap + lengthTolerance < 0.0)
        {
            overlapLength = double.NaN;
            return true;
        }

        overlapLength = overlap < 0.0 ? 0.0 : overlap;
        return true;
    }

    private static (double Start, double End) GetProjectionRange(Point2D start, Point2D end, Point2D axisDir)
    {
        var s = Dot(start, axisDir);
        var e = Dot(end, axisDir);
        // Start ≤ End whatever the line's direction.
        return s <= e ? (s, e) : (e, s);
    }

    /// <summary>
    /// Determine whether two lines are collinear.
    /// Returns true when the line directions are parallel (or degenerate)
    /// and the distance from the parallel line to the start point (perpendicular) is within distanceTolerance.
    /// </summary>
    /// <param name="a">First line</param>
    /// <param name="b">Second line</param>
    /// <param name="angleToleranceRad">Maximum angular difference (in radians) for considering lines parallel</param>
    /// <param name="distanceTolerance">Maximum perpendicular distance (same units as coordinates)</param>
    /// <returns>True if lines are collinear within tolerances</returns>
    public static bool IsCollinear(BaseLine a, BaseLine b, double angleToleranceRad = 1e-6, double distanceTolerance = 1e-4)
    {
        // A missing line counts as collinear, which makes RemoveParallelLines skip the pair.
        if (a == null || b == null) return true;

        var dirA = a.GetDirection();
        var dirB = b.GetDirection();

        bool degA = IsZeroLength(dirA);
        bool degB = IsZeroLength(dirB);


        //both degenerate - check start point distance:
        if (degA && degB)
        {
            return Distance(a.StartPoint, b.StartPoint) <= distanceTolerance;
        }

        if (degA)
        {
            // line A is a point: compute perpendicular distance from that point
            // to the  B (a.StartPoint to b infinite line)
            return DistancePointToInfiniteLine(a.StartPoint, b.StartPoint, dirB) <= distanceTolerance;
        }

        if (degB)
        {
            // line B is a point: compute distance to infinite line A
            return DistancePointToInfiniteLine(b.StartPoint, a.StartPoint, dirA) <= distanceTolerance;
        }

        // check angle parallelism first
        if (!AreDirectionsParallel(dirA, dirB, angleToleranceRad))
        {
            return false;
        }

        // check distance from b.StartPoint to the infinite line A
        return DistancePointToInfiniteLine(b.StartPoint, a.StartPoint, dirA) <= distanceTolerance;

    }

    private static double DistancePointToInfiniteLine(Point2D p, Point2D lineOrigin, Point2D direction)
    {
        // perp = (dy, -dx), normalized by dir length (dir assumed normalized)
        var perp = new Point2D(direction.Y, -direction.X); // perpendicular unit
        var rel = new Point2D(p.X - lineOrigin.X, p.Y - lineOrigin.Y);
        return Math.Abs(rel.X * perp.X + rel.Y * perp.Y);
    }

    private static double Distance(Point2D a, Point2D b)
    {
        double dx = a.X - b.X, dy = a.Y - b.Y;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Computes the distance from A lines infinite ray to the start point of the B line,
    /// measured perpendicular to A.
    /// Returns NaN if a line is missing or degenerate.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <param name="angleToleranceRad"></param>
    /// <returns></returns>
    public static double RayDistanceToParallel(BaseLine a, BaseLine b, double angleToleranceRad = 1e-6)
    {
        if (a == null || b == null)
        {
            return double.NaN;
        }

        var dirA = a.GetDirection();
        var dirB = b.GetDirection();

        if (IsDegenerate(dirA) || IsDegenerate(dirB))
        {
            return double.NaN;
        }

        // Build a unit perpendicular to A
        var perp = new Point2D(dirA.Y, -dirA.X);

        // Vector from A (any point) to B (any point)
        var AtoB = a.StartPoint;
        // For parallel lines every point of B lies at the same distance from A, so B's start point
        // suffices.
        var diff = Subtract(b.StartPoint, AtoB);

        // Distance = absolute projection of diff onto perp
        return Math.Abs(Dot(diff, perp));
    }

    private static bool IsDegenerate(Point2D v)
    {
        return v.X * v.X + v.Y * v.Y <= 1e-12;
    }

    private static Point2D Subtract(Point2D a, Point2D b)
    {
        return new Point2D(a.X - b.X, a.Y - b.Y);
    }

    private static double Dot(Point2D a, Point2D b)
    {
        return a.X * b.X + a.Y * b.Y;
    }

    private static bool AreDirectionsParallel(Point2D a, Point2D b, double angleToleranceRad)
    {
        var dot = Math.Abs(a.X * b.X + a.Y * b.Y);
        // Same test as IsParallel, applied to direction vectors.
        var tol = 0.5 * angleToleranceRad * angleToleranceRad;
        return 1.0 - dot <= tol;
    }

    /// <summary>
    /// Determines whether two lines are parallel within a specified angular tolerance.
    /// Returns true when the absolute dot product of their direction vectors is close enough
    /// to 1 given the provided tolerance.
    /// </summary>
    /// <param name="a">First base line.</param>
    /// <param name="b">Second base line.</param>
    /// <param name="angleToleranceRad">Maximum angular difference in radians. Default: 1e-6.</param>
    /// <returns>True if lines are parallel within tolerance; otherwise false.</returns>
    public static bool IsParallel(BaseLine a, BaseLine b, double angleToleranceRad = 1e-6)
    {
        if (a == null || b == null)
        {
            return false;
        }

        var dirA = a.GetDirection();
        var dirB = b.GetDirection();

        if (IsZeroLength(dirA) || IsZeroLength(dirB))
        {
            return false;
        }

        // Comparing |cos θ| with 1 relies on unit-length directions. For small angles 1 − cos θ ≈
        // θ²/2, so the default of 1e-6 rad gives a tolerance of 5e-13.
        var dot = Math.Abs(dirA.X * dirB.X + dirA.Y * dirB.Y);
        var tol = 0.5 * angleToleranceRad * angleToleranceRad;
        return 1.0 - dot <= tol;
    }

    private static bool IsZeroLength(Point2D v)
    {
        var lenSq = v.X * v.X + v.Y * v.Y;
        const double eps = 1e-12; // small threshold to avoid division by zero
        return lenSq <= eps;
    }

    /// <summary>
    /// Returns the magnitude signed by the side of the curve:
    /// the right side at the middle of the curve is the cross product of its tangent and the normal.
    /// The result is positive when that side points along globalSide, otherwise negative.
    /// Returns 0 when the side vector cannot be determined.
    /// </summary>
    /// <param name="c"></param>
    /// <param name="normal"></param>
    /// <param name="globalSide"></param>
    /// <param name="magnitude"></param>
    /// <returns></returns>
    public static double GetSignedOffsetForRightSide(Curve c, XYZ normal, XYZ globalSide, double magnitude)
    {
        // ComputeDerivatives at normalized parameter 0.5 gives the tangent at the middle of the
        // curve. Its cross product with the normal has zero length when the tangent lies along the
        // normal.
        var basis = c.ComputeDerivatives(0.5, true).BasisX.CrossProduct(normal);
        var gs = globalSide.Normalize();
        if (basis.GetLength() < 1e-9)
        {
            return 0;
        }
        double dot = basis.DotProduct(gs);
        // A side exactly perpendicular to globalSide (dot 0) counts as positive.
        double sign = dot >= 0 ? 1 : -1;
        return sign * magnitude;
    }
}
