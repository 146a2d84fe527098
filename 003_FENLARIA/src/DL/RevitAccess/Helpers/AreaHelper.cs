/*
 * Computes split geometry for two Revit areas where the smaller one fills a hole in the larger
 * one. GetAreaSplitParameters takes the smaller area by bounding-box footprint as the inner area.
 * It then checks that one of the inner area's boundary loops matches a loop of the other area by
 * element ids. Rays are cast from the inner area's location point along the split axis, both
 * turned by the angle. The farthest hits on the inner boundary give the gap starts, and the
 * nearest hits on the outer boundary from those starts give the gap ends, which form LineMin and
 * LineMax. A second pass along the perpendicular axis produces the two gap midpoints.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using FENLARIA.DL.RevitAccess.Helpers;

namespace FENLARIA.DL.RevitAccess.Helpers
{
    public static class AreaHelper
    {
        /// <summary>
        /// Throws unless exactly two areas are passed. The angle goes unchanged into every ray
        /// cast, so the split axis and its perpendicular are both turned by it.
        /// </summary>
        public static AeaIslandSplitParameters GetAreaSplitParameters(List<Area> selectedAreas, SplitDirection splitDirection, double angle)
        {
            // The perpendicular axis, used only by the second pass that yields AreaPointMin and
            // AreaPointMax.
            SplitDirection splitDirection1 = splitDirection == SplitDirection.Y ? SplitDirection.X : SplitDirection.Y;
            if (selectedAreas.Count != 2)
            {
                throw new Exception("Ожидается ровно два выбранных помещения.");
            }
            // The area with the smaller bounding-box footprint becomes the inner area. On a tie
            // the first one in the list wins, because OrderBy is stable.
            Area outAarea = selectedAreas.GetSmallerByBoundingBoxSquare();
            Area areaForPoints = selectedAreas.Except(new List<Area> { outAarea }).FirstOrDefault();
            if (outAarea == null)
            {
                throw new Exception("Выходящее помещение не должно быть null!");
            }
            // Continues only when the inner area's loop coincides with an inner loop of the other
            // area, so rays from the inner boundary run into the surrounding area.
            if (!outAarea.IsSameAreaInSideArea(areaForPoints))
            {
                throw new Exception("Помещения не являются современными!");
            }

            // Boundaries are taken at finish faces, the same setting IsSameAreaInSideArea uses, so
            // the loops compared there are the loops intersected here.
            SpatialElementBoundaryOptions options = new SpatialElementBoundaryOptions() { SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish };

            IList<IList<BoundarySegment>> boundaryListDebug1 = outAarea.GetBoundarySegments(options);
            List<XYZ> allPoints = new List<XYZ>();
            // GetCurveCenter throws for curves other than lines and arcs, so such a segment on the
            // inner boundary aborts the whole method here.
            foreach (var boundary in boundaryListDebug1)
            {
                foreach (var segment in boundary)
                {
                    Curve curve = segment.GetCurve();
                    if (curve == null) continue;
                    allPoints.Add(curve.GetEndPoint(0));
                    allPoints.Add(curve.GetCurveCenter());
                    allPoints.Add(curve.GetEndPoint(1));
                }
            }
            IList<IList<BoundarySegment>> boundaryListDebug = outAarea.GetBoundarySegments(options);
            IList<IList<BoundarySegment>> boundaryListDebug2 = areaForPoints.GetBoundarySegments(options); 

            // The inner area's placement point is the origin of both passes. The cast throws
            // InvalidCastException if Location is not a LocationPoint.
            XYZ areaPointOut = ((LocationPoint)outAarea.Location).Point;



            // Farthest hits on the inner boundary: pointA lies along the negated axis and pointB
            // along the positive axis, because the helper returns them in that order.
            var sourcePoints = GetIntersectionPointsForAreaWithAngle(boundaryListDebug, areaPointOut, splitDirection, angle);
            XYZ pointA = sourcePoints.Point1;
            XYZ pointB = sourcePoints.Point2;

            // Nearest hits on the outer area from pointA; only Point1, the hit along the negated
            // axis, is kept. Example with the axis as +X: the inner area spans x 2..6 and the
            // outer's exterior loop spans x 0..10. That gives A at x 2, B at x 6, C at x 0 and D
            // at x 10, so LineMin runs 2→0 and LineMax 6→10.
            var targetPoints = GetNearestIntersectionPointsForAreaWithAngle(boundaryListDebug2, pointA, splitDirection, angle);
            XYZ pointC = targetPoints.Point1;

            var targetPoints2 = GetNearestIntersectionPointsForAreaWithAngle( boundaryListDebug2, pointB, splitDirection, angle);
            // Point2 is the positive-axis hit, so D lies beyond B, away from the inner area.
            XYZ pointD = targetPoints2.Point2;

            XYZ pointCResult = pointC;
            XYZ pointDResult = pointD;

            // Line.CreateBound throws when its ends are closer than Revit's short-curve tolerance,
            // so a zero-width gap between the areas fails here.
            Line areaLineMax = Line.CreateBound(pointB, pointDResult);
            Line areaLineMin = Line.CreateBound(pointA, pointCResult);

            // Same casting along the perpendicular axis; only the gap midpoints are kept from this
            // pass.
            var sourcePoints2 = GetIntersectionPointsForAreaWithAngle(boundaryListDebug, areaPointOut, splitDirection1, angle);
            XYZ pointA2 = sourcePoints2.Point1;
            XYZ pointB2 = sourcePoints2.Point2;

            var targetPoints22 = GetNearestIntersectionPointsForAreaWithAngle(boundaryListDebug2, pointA2, splitDirection1, angle);
            XYZ pointC2 = targetPoints22.Point1;

            var targetPoints222 = GetNearestIntersectionPointsForAreaWithAngle(boundaryListDebug2, pointB2, splitDirection1, angle);
            XYZ pointD2 = targetPoints222.Point2;

            // Example along Y: the inner area spans y 3..5 and the outer spans y 0..8. A2 is at y
            // 3 and C2 at y 0, giving y 1.5; B2 is at y 5 and D2 at y 8, giving y 6.5.
            XYZ areaPointMin = (pointA2 + pointC2) / 2;
            XYZ areaPointMax = (pointB2 + pointD2) / 2;

            // InnerArea receives the smaller area; OuterArea receives the other one.
            return new AeaIslandSplitParameters
            {
                LineMax = areaLineMax,
                LineMin = areaLineMin,
                AreaPointMin = areaPointMin,
                AreaPointMax = areaPointMax,
                InnerArea = outAarea,
                OuterArea = areaForPoints,
               
            };
        }

        /// <summary>
        /// Throws for a null or empty collection; otherwise returns the element with the least
        /// bounding-box footprint.
        /// </summary>
        static Area GetSmallerByBoundingBoxSquare(this IEnumerable<Area> a)
        {
            if (a == null || a.Count() == 0)
            {
                throw new Exception("Коллекция помещений пуста");
            }
            return a.OrderBy(x => CalculateXYZAreaSquareByBoundingBox(x)).First();
        }

        /// <summary>
        /// The footprint is |dx·dy| of the bounding box in the document's active view; the Z extent
        /// is ignored.
        /// </summary>
        static double CalculateXYZAreaSquareByBoundingBox(Area a)
        {
            var bb = a.get_BoundingBox(a.Document.ActiveView);
            XYZ size = bb.Max - bb.Min;
            return Math.Abs(size.X * size.Y);
        }

        /// <summary>
        /// True only when b has more than one loop, and some loop of a has the same segment count
        /// and the same multiset of segment element ids as some loop of b.
        /// </summary>
        static bool IsSameAreaInSideArea(this Area a, Area b)
        {
            if (a == null || b == null)
            {
                return false;
            }

            SpatialElementBoundaryOptions options = new SpatialElementBoundaryOptions() { SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish };
            IList<IList<BoundarySegment>> areaABoundaryList = a.GetBoundarySegments(options);
            IList<IList<BoundarySegment>> areaBBoundaryList = b.GetBoundarySegments(options);

            // A single-loop area has no inner loop that the other area could fill.
            if (areaBBoundaryList.Count == 1)
            {
                return false;
            }


            foreach (var aBoundary in areaABoundaryList)
            {
                foreach (var bBoundary in areaBBoundaryList)
                {
                    if (bBoundary.Count != aBoundary.Count)
                    {
                        continue;
                    }
                    // Ids are compared as sorted strings, so the start segment and winding of a
                    // loop do not matter. Segments without an id compare as "0".
                    var aids = aBoundary.Select(x => x.ElementId?.ToString() ?? "0");
                    var bids = bBoundary.Select(x => x.ElementId?.ToString() ?? "0");
                    bool isSameBoundaryList = aids.OrderBy(x => x).SequenceEqual(bids.OrderBy(x => x));

                    if (isSameBoundaryList)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the hit nearest to startPoint strictly ahead of it along direction, over every
        /// loop, and throws if there is none.
        /// </summary>
        private static XYZ IntersectRayWithAreaBoundaries(
            XYZ startPoint,
            XYZ direction,
            IList<IList<BoundarySegment>> boundarySegments)
        {
            Line ray = Line.CreateUnbound(startPoint, direction);
            XYZ closestIntersection = null;
            double closestDistance = double.PositiveInfinity;

            foreach (var boundary in boundarySegments)
            {
                foreach (var segment in boundary)
                {
                    Curve curve = segment.GetCurve();
                    if (curve == null) continue;

                    IntersectionResultArray results;
                    SetComparisonResult resultComparison = curve.Intersect(ray, out results);
                    // Overlap is what Revit reports when the curves meet; segments the line misses
                    // are skipped.
                    if (resultComparison != SetComparisonResult.Overlap || results == null) continue;

                    for (int i = 0; i < results.Size; i++)
                    {
                        XYZ intersectionPoint = results.get_Item(i).XYZPoint;
                        // This is a projection onto direction and is scaled by its length, since
                        // direction is not normalized here. The 1e-6 floor also drops the start
                        // point itself when it lies on a boundary, which is how rays from pointA
                        // or pointB skip the shared loop edge.
                        double distance = (intersectionPoint - startPoint).DotProduct(direction);

                        // Только точки в положительной полуоси луча (не в обратной стороне), минимальное расстояние
                        if (distance > 1e-6 && distance < closestDistance)
                        {
                            closestDistance = distance;
                            closestIntersection = intersectionPoint;
                        }
                    }
                }
            }

            if (closestIntersection == null)
                throw new Exception("Не найдено пересечение луча с границами помещения.");

            return closestIntersection;
        }

        /// <summary>
        /// Same search as IntersectRayWithAreaBoundaries but keeps the hit farthest ahead. With
        /// several crossings, this is the last boundary the ray meets.
        /// </summary>
        private static XYZ FindFarthestIntersectionRayWithBoundary(XYZ lineOrigin, XYZ direction, IList<IList<BoundarySegment>> boundarySegments)
        {
            if (lineOrigin == null)
                throw new ArgumentNullException("lineOrigin");
            if (direction == null)
                throw new ArgumentNullException("direction");
            if (boundarySegments == null)
                throw new ArgumentNullException("boundarySegments");

            double epsilon = 1e-6;
            double len = direction.GetLength();
            if (len < epsilon)
                throw new ArgumentException("Direction вектор нулевой длины", "direction");

            // Normalizing makes dist a true length along the ray, so epsilon is a length
            // threshold.
            XYZ dirNorm = direction / len;
            Line ray = Line.CreateUnbound(lineOrigin, dirNorm);

            XYZ farthestPoint = null;
            double maxDistance = double.NegativeInfinity;

            foreach (var outerList in boundarySegments)
            {
                foreach (var seg in outerList)
                {
                    Curve crv = seg?.GetCurve();
                    if (crv == null) continue;

                    IntersectionResultArray results;
                    var result = crv.Intersect(ray, out results);
                    if (result == SetComparisonResult.Overlap && results != null)
                    {
                        for (int i = 0; i < results.Size; i++)
                        {
                            XYZ ip = results.get_Item(i).XYZPoint;
                            if (ip == null) continue;

                            double dist = (ip - lineOrigin).DotProduct(dirNorm);
                            if (dist > epsilon && dist > maxDistance)
                            {
                                maxDistance = dist;
                                farthestPoint = ip;
                            }
                        }
                    }
                }
            }

            if (farthestPoint == null)
                throw new Exception("Не найдено пересечение луча с границами помещения (в положительном направлении).");

            return farthestPoint;
        }

        /// <summary>
        /// Point1 is the hit along the turned negated axis and Point2 the hit along the turned
        /// axis; the return swaps the local names to give that order.
        /// </summary>
        private static (XYZ Point1, XYZ Point2) GetIntersectionPointsForAreaWithAngle(
  IList<IList<BoundarySegment>> boundarySegments,
  XYZ origin,
  SplitDirection splitDirection,
  double angle)
        {
            XYZ baseDirection = splitDirection == SplitDirection.X ? XYZ.BasisX : XYZ.BasisY;
            XYZ oppositeDirection = -baseDirection;

            // Both directions are turned by -angle through RevitCoordinationHelper.GetRotated; the
            // sign is applied here, not by callers.
            XYZ rotatedDirection = RevitCoordinationHelper.GetRotated(baseDirection, -angle);
            XYZ rotatedOppDirection = RevitCoordinationHelper.GetRotated(oppositeDirection, -angle);

            XYZ point1 = FindFarthestIntersectionRayWithBoundary(origin, rotatedDirection, boundarySegments);
            XYZ point2 = FindFarthestIntersectionRayWithBoundary(origin, rotatedOppDirection, boundarySegments);

            return (point2, point1);
        }

        /// <summary>
        /// Same order as GetIntersectionPointsForAreaWithAngle, but uses the nearest hits, which
        /// GetAreaSplitParameters needs on the outer area.
        /// </summary>
        private static (XYZ Point1, XYZ Point2) GetNearestIntersectionPointsForAreaWithAngle
            (
            IList<IList<BoundarySegment>> boundarySegments,
            XYZ origin,
            SplitDirection splitDirection,
            double angle)
        {
            XYZ baseDirection = splitDirection == SplitDirection.X ? XYZ.BasisX : XYZ.BasisY;
            XYZ oppositeDirection = -baseDirection;

            XYZ rotatedDirection = RevitCoordinationHelper.GetRotated(baseDirection, -angle);
            XYZ rotatedOppDirection = RevitCoordinationHelper.GetRotated(oppositeDirection, -angle);


            XYZ point1 = IntersectRayWithAreaBoundaries(origin, rotatedDirection, boundarySegments);
            XYZ point2 = IntersectRayWithAreaBoundaries(origin, rotatedOppDirection, boundarySegments);


            return (point2, point1);

        }

        /// <summary>
        /// For Y, returns the average of the points at minimum Y, then the average at maximum Y.
        /// For X, it returns the minimum-X group, then the maximum-X group; other values throw.
        /// Points within 1e-6 of an extreme count, so Y values 0, 0 and 4 give a bottom point
        /// averaged from the two zeros.
        /// </summary>
        private static (XYZ Point1,XYZ point2) GetOutermostPointsByDirectionPoints(
           List<XYZ> points,
           SplitDirection splitDirection)
        {
            if (points == null || points.Count == 0)
                throw new ArgumentException("Список точек не должен быть пустым.", "points");

            if (splitDirection.Equals(SplitDirection.Y))
            {
                double maxY = points.Max(p => p.Y);
                double minY = points.Min(p => p.Y);

                const double epsilon = 1e-6;

                var topPoints = points.Where(p => Math.Abs(p.Y - maxY) < epsilon).ToList();
                var bottomPoints = points.Where(p => Math.Abs(p.Y - minY) < epsilon).ToList();

                var outPoint2 = new XYZ(
                    topPoints.Average(p => p.X),
                    topPoints.Average(p => p.Y),
                    topPoints.Average(p => p.Z)
                );

                return (new XYZ(
                   bottomPoints.Average(p => p.X),
                   bottomPoints.Average(p => p.Y),
                   bottomPoints.Average(p => p.Z)
               ), outPoint2);
            }

            if (splitDirection.Equals(SplitDirection.X))
            {
                double maxX = points.Max(p => p.X);
                double minX = points.Min(p => p.X);

                const double epsilon = 1e-6;


                var DestinationPointsRight = points.Where(p => Math.Abs(p.X - maxX) < epsilon).ToList();
                var DestinationPointsLeft = points.Where(p => Math.Abs(p.X - minX) < epsilon).ToList();

                var outXYZ = new XYZ(
                    DestinationPointsRight.Average(p => p.X),
                    DestinationPointsRight.Average(p => p.Y),
                    DestinationPointsRight.Average(p => p.Z)
                );

                return (new XYZ(
                    DestinationPointsLeft.Average(p => p.X),
                    DestinationPointsLeft.Average(p => p.Y),
                    DestinationPointsLeft.Average(p => p.Z)
                   ), outXYZ);
            }

            throw new ArgumentException("Неподдерживаемое значение splitDirection.", "splitDirection");
        }
    }
}
