/*
 * Turns the walls of the active floor plan, and optionally those of visible linked models, into a
 * list of 2D boundary segments for automatic area boundaries. GetLines drives the flow: it reads
 * the settings rules, collects walls with GetWalls, tags each wall by whether its vertical extent
 * crosses the view's cut plane (IsWallIntersectCutPlaneZ), and converts its location curve into
 * segments through AddWallSegments. It then removes duplicates and sorts the segments around their
 * common centroid. Elliptical walls go through GenerateArcsFromEllipse, which replaces the ellipse
 * with a chain of circular arcs whose count comes from GetOptimalSegments. LinkedWallInfo carries
 * a linked wall together with the transform that maps its geometry into host coordinates.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FENLARIA.BL.Extensions;
using FENLARIA.SL;
using static FENLARIA.BL.AutoBoundary.RvtHelpers;
using static FENLARIA.BL.AutoBoundary.LineExtensions;
using static FENLARIA.BL.AutoBoundary.PointExtensions;


namespace FENLARIA.BL.AutoBoundary
{
    /// <summary>
    /// Аналог Python-функции get_lines().
    /// Собирает линии стен, включая подключённые links.
    /// </summary>
    public static class RvtHelpers
    {
        /// <summary>
        /// Builds the segment list from host walls first and linked walls second, then deduplicates
        /// and sorts it. It needs an active document, an active floor plan with at least one
        /// visible wall, and an ExternalLinePositionRule among the settings, and throws if any of
        /// these is missing.
        /// </summary>
        public static List<BaseLine> GetLines(List<AutoAreaBoundaryBaseRule> revitDataSettings)
        {
            // A null settings list fails at once; an empty list passes this check but fails later
            // when no ExternalLinePositionRule is found.
            if (revitDataSettings == null)
                throw new ArgumentNullException(nameof(revitDataSettings));

            LogSrv.Instance.Debug($"[DEBUG]  get_lines: revit_data_settings types = {revitDataSettings.Count}");
            // Both the data provider and its active document must be present; either null ends the
            // call with InvalidOperationException.
            Document doc = (HostApp.GetSrv<DL.RevitAccess.IRevitDataProvider>()
                            ?? throw new InvalidOperationException("Revit data provider is not available!")).ActiveDocument
                           ?? throw new InvalidOperationException("No active Revit document!");
            View activeView = doc.ActiveView ?? throw new InvalidOperationException("No active View!");
            // Only the first ExternalLinePositionRule is used; any further ones are ignored.
            var extRule = revitDataSettings.OfType<ExternalLinePositionRule>().FirstOrDefault() ?? throw new InvalidOperationException("External line rule is not found");
            var locationLineOption = extRule.ExternalLinePosition;


            // Passing true limits collection to walls that the view-scoped collector returns, so
            // hidden or out-of-view walls are never converted.
            List<Wall> walls = GetWalls(doc, activeView, true);
            if (walls == null || walls.Count == 0)
            {
                LogSrv.Instance.Warn("Active view doesn't have walls. Or wall points don't be get");
                throw new Exception("Пустое представление или плохая видимость стен");
            }

            LogSrv.Instance.Debug($"DEBUG get_lines walls: {walls.Count}");

            // The view-type check comes after wall collection, so a non-plan view that has walls
            // still gets here before it is rejected.
            if (activeView is not ViewPlan viewPlan)
                throw new InvalidOperationException("Active view isn't Floor Plan");

            var viewRange = viewPlan.GetViewRange();
            double cutOffsetFeet = viewRange.GetOffset(PlanViewPlane.CutPlane);
            // The cut plane as an absolute elevation: for example, a level at 10 ft with a 4 ft
            // cut offset gives a cut plane at 14 ft, which every wall is tested against.
            double baseLevelZ = viewPlan.GenLevel.ProjectElevation + cutOffsetFeet;

            List<BaseLine> lines = [];
            List<Wall> projectionWalls = [];
            // First pass only sorts walls into those whose extent crosses the cut plane and those
            // that do not; no segments are created yet.
            foreach (var wall in walls)
            {
                var bbox = wall.get_BoundingBox(null);
                var (locationCurv, _) = GetWallAxis(wall, locationLineOption);

                // --- z-проверка: стена попадает в cut-plane? ---
                if (IsWallIntersectCutPlaneZ(bbox, baseLevelZ, locationCurv, out var zSpan))
                    projectionWalls.Add(wall);
            }

            // Удаление cut walls
            List<Wall> cutWalls = [.. walls.Except(projectionWalls)];

            LogSrv.Instance.Debug($"DEBUG get_lines CutWalls: {projectionWalls.Count} ProjectionWalls {cutWalls.Count}");


            // Walls that crossed the cut plane are tagged CUT; the loop below tags the remaining
            // walls PROJECTION.
            foreach (var wall in projectionWalls)
            {
                var (wallCurv, center) = GetWallAxis(wall, locationLineOption);
                var thickness = LinkedWallsCollector.GetWallThickness(wall);
                AddWallSegments(wallCurv, thickness, center, $"{wall.Id}", BoundaryType.CUT, lines);
            }
            foreach (var wall in cutWalls)
            {
                var (wallCurv, center) = GetWallAxis(wall, locationLineOption);
                var thickness = LinkedWallsCollector.GetWallThickness(wall);
                AddWallSegments(wallCurv, thickness, center, $"{wall.Id}", BoundaryType.PROJECTION, lines);
            }

            // 2. Добавляем элементы из linked моделей
            bool includeLinks = revitDataSettings.OfType<IncludeLinksRule>().FirstOrDefault()?.IncludeLinks ?? false;
            if (includeLinks)
            {
                // Моя итерация понимания что есть linked wall
                var allLinkedWalls = LinkedWallsCollector.GetVisibleLinkedWalls(doc, activeView);
                LogSrv.Instance.Debug($"get_lines: Linked links found = {allLinkedWalls.Count}");
                foreach (var info in allLinkedWalls)
                {
                    // The z-test for a linked wall uses its curve moved into host coordinates,
                    // because the cut-plane elevation is a host value.
                    var curve = GetHostCurvAligned(info);
                    // When the stored host bounding box is null, IsWallIntersectCutPlaneZ falls
                    // back to the transformed curve's own Z values.
                    var boundaryType = IsWallIntersectCutPlaneZ(info.HostBoundingBox, baseLevelZ, curve, out var zSpan) ?
                        BoundaryType.CUT : BoundaryType.PROJECTION;
                    // The id joins the link-instance id and the wall id with a colon, so walls
                    // from different links, or a link and the host, do not share an id.
                    var id = $"{info.LinkInstanceId.GetRevitId()}:{info.LinkedWallId.GetRevitId()}";
                    var (wallCurv, center) = GetWallAxis(info.LinkedWall, locationLineOption);
                    var thickness = LinkedWallsCollector.GetWallThickness(info.LinkedWall);
                    // The segment geometry is transformed into host coordinates before conversion,
                    // so host and linked segments share one coordinate system.
                    AddWallSegments(wallCurv.CreateTransformed(info.LinkToHost), thickness, center, id, boundaryType, lines);
                }

            }

            // Duplicates are removed before the centroid is computed, so repeated segments do not
            // weight it.
            lines.RemoveDuplicates();

            var centroid = GetCentroid(lines);
            // Orders segments by the angle that GetAngleRadians returns for each segment's center
            // seen from the centroid of all endpoints, which yields a sweep around the boundary.
            var linesSorted = lines.OrderBy(line => PointExtensions.GetAngleRadians(centroid, line.CenterPoint)).ToList();

            LogSrv.Instance.Debug($"[DEBUG] get_lines: finished, lines={linesSorted.Count}");
            return linesSorted;

            // Returns the wall's location curve unchanged, paired with a zero point that every
            // segment receives as its center.
            static (Curve wallCurv, XYZ center) GetWallAxis(Wall wall, LocationLineOption option)
            {
                // The cast assumes the wall is located by a curve; a wall with another kind of
                // location would throw here.
                Curve locationCurv = ((LocationCurve)wall.Location).Curve;
                return (locationCurv, new XYZ());
            }
            static Curve GetHostCurvAligned(LinkedWallInfo info)
            {
                return ((LocationCurve)info.LinkedWall.Location).Curve.CreateTransformed(info.LinkToHost);
            }
            // Appends one or more BaseLine objects for a curve to the shared list, tagging each
            // with the given boundary type and id.
            static void AddWallSegments(Curve seg, double thickness, XYZ center, string id, BoundaryType boundary, List<BaseLine> lines)
            {
                switch (seg)
                {
                    case Line line:
                        {
                            var start = line.GetEndPoint(0);
                            var end = line.GetEndPoint(1);
                            var s = new Point2D(Math.Round(start.X, 10), start.Y);
                            var e = new Point2D(end.X, end.Y);
                            var dir = new DirectLine(id, s, e, thickness, (center.X, center.Y))
                            {
                                BoundaryType = boundary
                            };
                            lines.Add(dir);
                            break;
                        }
                    case Arc arc:
                        {
                            var start = arc.GetEndPoint(0);
                            var end = arc.GetEndPoint(1);
                            // The point at normalized parameter 0.5 lies halfway along the arc;
                            // together with the two ends it fixes which side the arc bulges to.
                            var mid = arc.Evaluate(0.5, normalized: true);
                            var s = new Point2D(start.X, start.Y);
                            var e = new Point2D(end.X, end.Y);
                            var m = new Point2D(mid.X, mid.Y);
                            var arcObj = new ArcLine(id, s, e, m, (center.X, center.Y))
                            {
                                BoundaryType = boundary
                            };

                            // SplitIfLargeArc may return several pieces, so AddRange is used
                            // rather than Add.
                            var parts = arcObj.SplitIfLargeArc();
                            lines.AddRange(parts);
                            break;
                        }
                    case Ellipse ell:
                        if (ell != null)
                        {
                            // An ellipse is first approximated by circular arcs, and each arc is
                            // then handled the same way as a wall arc.
                            var parts = GenerateArcsFromEllipse(ell);
                            foreach (var arc in parts)
                            {
                                var start = arc.GetEndPoint(0);
                                var end = arc.GetEndPoint(1);
                                var mid = arc.Evaluate(0.5, normalized: true);
                                var s = new Point2D(start.X, start.Y);
                                var e = new Point2D(end.X, end.Y);
                                var m = new Point2D(mid.X, mid.Y);
                                var arcObj = new ArcLine(id, s, e, m, (center.X, center.Y))
                                {
                                    BoundaryType = boundary
                                };
                                var partsSplit = arcObj.SplitIfLargeArc();
                                lines.AddRange(partsSplit);
                            }
                        }
                        break;
                    // Other curve types, such as splines, produce no segment; they are only
                    // logged.
                    default:
                        LogSrv.Instance.Warn($"Unknown curv type {seg?.GetType().Name ?? "null"}: {id}");
                        break;
                }
            }
        }
        /// <summary>
        /// Replaces an elliptical curve with a chain of circular arcs, one per equal step of the
        /// ellipse parameter. The first and last arcs use the curve's real endpoints, so the chain
        /// begins and ends exactly where the ellipse does, while inner points are computed from the
        /// parameter.
        /// </summary>
        public static List<Arc> GenerateArcsFromEllipse(Ellipse l)
        {
            var arcs = new List<Arc>();

            XYZ startPoint = l.GetEndPoint(0);
            XYZ endPoint = l.GetEndPoint(1);

            // Параметры эллипса
            var center = l.Center;
            double radiusX = l.RadiusX;
            double radiusY = l.RadiusY;
            XYZ xDir = l.XDirection;
            XYZ yDir = l.YDirection;

            // Оптимальное количество сегментов
            int baseNumArcs = GetOptimalSegments(radiusX, radiusY, minArcLength: 5.0, maxAngleDeg: 10.0);

            // Параметрические углы
            double startAngle = GetParamFromPoint(center, radiusX, radiusY, xDir, yDir, startPoint);
            double endAngle = GetParamFromPoint(center, radiusX, radiusY, xDir, yDir, endPoint);

            // Handles wrap-around: a start parameter of 170° and an end of -170° become 170° to
            // 190°, a 20° span. A closed ellipse, whose start equals its end, gets a full 2π span.
            if (endAngle < startAngle || startPoint.IsAlmostEqualTo(endPoint))
                endAngle += 2 * Math.PI;

            // === Расчет шага ===
            double anglePerSegment = (endAngle - startAngle) / baseNumArcs;

            // === 1. Первый сегмент (от startPoint) ===
            var p1 = PointAt(center, radiusX, radiusY, xDir, yDir, startAngle + anglePerSegment / 2);
            var p2 = PointAt(center, radiusX, radiusY, xDir, yDir, startAngle + anglePerSegment);

            // Arc.Create takes the two ends first and a point on the arc third, so the midpoint
            // parameter comes last.
            arcs.Add(Arc.Create(startPoint, p2, p1));

            // === 2. Основные сегменты ===
            for (int i = 1; i < baseNumArcs - 1; i++)
            {
                double t1 = startAngle + i * anglePerSegment;
                double t2 = t1 + anglePerSegment;
                double tMid = (t1 + t2) / 2;

                XYZ _p1 = PointAt(center, radiusX, radiusY, xDir, yDir, t1);
                XYZ _p2 = PointAt(center, radiusX, radiusY, xDir, yDir, t2);
                XYZ pMid = PointAt(center, radiusX, radiusY, xDir, yDir, tMid);

                arcs.Add(Arc.Create(_p1, _p2, pMid));
            }

            // === 3. Последний сегмент (до endPoint) ===
            var _p3 = PointAt(center, radiusX, radiusY, xDir, yDir, endAngle - anglePerSegment);
            var _p4 = PointAt(center, radiusX, radiusY, xDir, yDir, endAngle - anglePerSegment / 2);

            arcs.Add(Arc.Create(_p3, endPoint, _p4));

            return arcs;
        }
        /// <summary>
        /// Evaluates the ellipse in its own frame: center + rx·cos(t)·xDir + ry·sin(t)·yDir.
        /// </summary>
        private static XYZ PointAt(XYZ center, double rx, double ry, XYZ xDir, XYZ yDir, double angle)
        {
            return center + rx * Math.Cos(angle) * xDir + ry * Math.Sin(angle) * yDir;
        }

        /// <summary>
        /// Inverts PointAt: it projects the offset onto both axes, scales each by its radius and
        /// takes atan2, which gives a parameter in the range -π to π.
        /// </summary>
        private static double GetParamFromPoint(XYZ center, double rx, double ry, XYZ xDir, XYZ yDir, XYZ point)
        {
            var delta = point - center;
            double x = delta.DotProduct(xDir) / rx;
            double y = delta.DotProduct(yDir) / ry;
            return Math.Atan2(y, x);
        }

        /// <summary>
        /// Estimates the perimeter with Ramanujan's second approximation, then takes the largest of
        /// the length-based count, the angle-based count and 8. Example: radii 10 and 10 give h = 0
        /// and a perimeter of about 62.83, so 12 by length and 36 by angle, and the result is 36.
        /// With the defaults the result is never below 36, and the length count exceeds it only
        /// once the perimeter reaches 185.
        /// </summary>
        public static int GetOptimalSegments(double radiusX, double radiusY, double minArcLength = 5.0, double maxAngleDeg = 10.0)
        {
            double h = Math.Pow((radiusX - radiusY) / (radiusX + radiusY), 2);
            double perimeter = Math.PI * (radiusX + radiusY) * (1 + 3 * h / (10 + Math.Sqrt(4 - 3 * h)));
            int segmentsByLength = (int)(perimeter / minArcLength);
            int segmentsByAngle = (int)(360.0 / maxAngleDeg);
            return Math.Max(8, Math.Max(segmentsByLength, segmentsByAngle));
        }
        /// <summary>
        /// Reports whether the element's vertical extent strictly straddles the cut plane, so a
        /// wall whose top or bottom lies exactly at the plane is not counted. zSpan returns the Z
        /// range that was tested.
        /// </summary>
        static bool IsWallIntersectCutPlaneZ(BoundingBoxXYZ bbox, double cutPlaneZ, 
            Curve curve, out (double zMin, double zMax) zSpan)
        {
            // для обычной стены BoundingBox всегда есть
            if (bbox is not null)
            {
                var zMin = bbox.Min.Z;
                var zMax = bbox.Max.Z;
                zSpan = (zMin, zMax);          // << возвращаем
                return zMin < cutPlaneZ && zMax > cutPlaneZ;
            }
            // -- нет BoundingBox – строим примитивную проверку по точкам кривой
            var zs = new List<double>();

            // Without a bounding box the range comes from the curve's endpoints, plus the midpoint
            // for arcs; any other curve uses only its two ends.
            var p0 = curve.GetEndPoint(0);
            var p1 = curve.GetEndPoint(1);
            zs.Add(p0.Z);
            zs.Add(p1.Z);

            // Хотим чуть точнее – семплируем середину
            if (curve is Arc midArc)
            {
                var mid = midArc.Evaluate(0.5, true);
                zs.Add(mid.Z);
            }

            var zLow = zs.Min();
            var zHigh = zs.Max();
            zSpan = (zLow, zHigh);              // << возвращаем и для кривой
            return zLow < cutPlaneZ && zHigh > cutPlaneZ;
        }

        /// <summary>
        /// Averages all start and end points equally, two per segment. With no segments count stays
        /// 0, and the double division yields NaN coordinates.
        /// </summary>
        private static Point2D GetCentroid(List<BaseLine> lines)
        {
            double xSum = 0, ySum = 0;
            int count = 0;

            foreach (var line in lines)
            {
                xSum += line.StartPoint.X + line.EndPoint.X;
                ySum += line.StartPoint.Y + line.EndPoint.Y;
                count += 2;
            }

            return new Point2D(xSum / count, ySum / count);
        }
        /// <summary>
        /// Perpendicular distance from a point to the infinite line: the length of (point - start)
        /// × unit direction. Example: start (0,0,0), direction (2,0,0) and point (3,4,0) give 4.
        /// </summary>
        private static double DistancePointToLine(XYZ lineStart, XYZ lineDirection, XYZ point)
        {
            var lineDir = lineDirection.Normalize();
            var cross = point.Subtract(lineStart).CrossProduct(lineDir);
            return cross.GetLength();
        }
        /// <summary>
        /// Projects the point onto the line and returns the foot of the perpendicular in intersect.
        /// The result is true when the projection falls on the segment within 0.01 units at either
        /// end; for example, a line from (0,0) to (10,0) and the point (10.005,3) give t = 10.005,
        /// which passes.
        /// </summary>
        static bool DetectIntersectionPointOnLine(XYZ point, Line line, out XYZ intersect)
        {
            const double eps = 0.01;
            var p1 = line.GetEndPoint(0);
            var p2 = line.GetEndPoint(1);
            var lineDir = (p2 - p1).Normalize();
            double lineLength = (p2 - p1).GetLength();
            double t = (point - p1).DotProduct(lineDir);
            intersect = p1 + (lineDir * t);

            return t >= -eps && t <= lineLength + eps;
        }
        /// <summary>
        /// With onlyVisible true, the collector is scoped to the view. Otherwise every wall in the
        /// document is checked with IsElementVisibleInTemporaryViewMode for the temporary
        /// hide/isolate mode.
        /// </summary>
        public static List<Wall> GetWalls(Document doc, View view, bool onlyVisible)
        {
            var filter = new ElementClassFilter(typeof(Wall));
            if (onlyVisible)
            {
                return [..
                    new FilteredElementCollector(doc, view.Id)
                        .WherePasses(filter)
                        .WhereElementIsNotElementType()
                        .Cast<Wall>()];
            }

            var walls = new FilteredElementCollector(doc)
                .WherePasses(filter)
                .WhereElementIsNotElementType()
                .Cast<Wall>();
            var resultWalls = new List<Wall>();

            foreach (var wall in walls)
            {
                // Use the proper Revit API method for temporary visibility
                if (view.IsElementVisibleInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate, wall.Id)                    )
                {
                    resultWalls.Add(wall);
                }
            }
            return resultWalls;
        }
    }


    /// <summary>
    /// Хранит информацию о стене в связанной (link) модели:
    /// ссылку на стену, сам link-instance, преобразование координат и ограничивающий бокс.
    /// </summary>
    public sealed class LinkedWallInfo
    {
        /// <summary>
        /// The wall as it exists in the linked document, in that document's coordinates.
        /// </summary>
        public Wall LinkedWall { get; }
        public RevitLinkInstance LinkInstance { get; }
        /// <summary>
        /// Maps linked-document coordinates into the host document; GetLines applies it to both the
        /// z-test curve and the output segments.
        /// </summary>
        public Transform LinkToHost { get; }
        /// <summary>
        /// The wall's bounding box in host terms, used for the cut-plane test. Null is allowed, in
        /// which case the test falls back to the curve.
        /// </summary>
        public BoundingBoxXYZ HostBoundingBox { get; }
        public ElementId LinkInstanceId { get => LinkInstance.Id; }
        public ElementId LinkedWallId { get => LinkedWall.Id; }
        public LinkedWallInfo(Wall linkedWall,
            RevitLinkInstance linkInstance,
            Transform linkToHost,
            BoundingBoxXYZ hostBoundingBox)
        {
            // The wall, link instance and transform are required, and a null for any of them
            // throws ArgumentNullException.
            LinkedWall = linkedWall ?? throw new ArgumentNullException(nameof(linkedWall));
            LinkInstance = linkInstance ?? throw new ArgumentNullException(nameof(linkInstance));
            LinkToHost = linkToHost ?? throw new ArgumentNullException(nameof(linkToHost));
            HostBoundingBox = hostBoundingBox; // может быть null

        }
    }

}
