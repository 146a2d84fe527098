/*
 * Selects the outer boundary lines from a set of lines and orders them into a traversal. Points
 * sampled from the lines go to a Concaveman boundary service, and any line carrying three or more
 * of the returned boundary points counts as exterior. SortLine then chains those lines end to end
 * in place. RestoreMissedLines uses a depth-first search through the remaining lines to bridge
 * each gap between neighbouring exterior lines, which is why sorting has to come first.
 * GetNearPoint supports that search by picking a line endpoint.
 */
using System;
using System.Collections.Generic;
using FENLARIA.SL;
using System.Linq;

namespace FENLARIA.BL.AutoBoundary
{
    /// <summary>
    /// Сервис для работы с внешними стенами и границами помещений
    /// </summary>
    public static class ExteriorWallsSrv
    {
        /// <summary>
        /// Получает внешние линии, используя алгоритм Concaveman
        /// </summary>
        /// <param name="lines">Исходный набор линий</param>
        /// <returns>Список внешних линий</returns>
        public static List<BaseLine> GetExteriorLines(List<BaseLine> lines)
        {
            FENLARIA.SL.LogSrv.Instance.Debug($"GetExteriorLines: lines.Count={lines?.Count ?? 0}");

            // Null and empty input both give a new empty list, not an exception.
            if (lines == null || lines.Count == 0)
            {
                FENLARIA.SL.LogSrv.Instance.Warn("GetExteriorLines: empty lines, returning empty list");
                return new List<BaseLine>();
            }

            var pointsWrapSrv = global::EVROLIN.Concaveman.Algorithms.PointsWrapSrv.Instance;

            var points = lines.GetPoints(0.5);
            FENLARIA.SL.LogSrv.Instance.Debug($"GetExteriorLines: lines.GetPoints returned {points.Count} unique points");

            var mapPpoints = points.MapToPoint();
            var externalPoints = pointsWrapSrv.GetBoundary(mapPpoints);
            FENLARIA.SL.LogSrv.Instance.Debug($"GetExteriorLines: convex hull produced {externalPoints.Count} external points");

            var externalPoints2D = LineHelpers.MapToPoint2D(externalPoints);

            // This threshold is the only test for exterior lines, so lines that the boundary
            // touches at fewer points are left for RestoreMissedLines to recover.
            var exteriors = lines
                .Where(l => externalPoints2D
                    .Count(p => LineExtensions.IsOnLine(p, l)) >= 3)
                .ToList();

            FENLARIA.SL.LogSrv.Instance.Debug($"GetExteriorLines: {exteriors.Count} lines survived the 3+ external points filter");
            exteriors.SortLine();
            FENLARIA.SL.LogSrv.Instance.Debug($"GetExteriorLines: after SortLine -> {exteriors.Count} lines");

            // Lines not chosen as exterior form the pool that gap-filling lines are drawn from;
            // Except also drops duplicates by BaseLine equality.
            var interiorLines = lines.Except(exteriors).ToList();
            FENLARIA.SL.LogSrv.Instance.Debug($"GetExteriorLines: interior (not exterior) lines = {interiorLines.Count}");

            RestoreMissedLines(exteriors, interiorLines);    
            FENLARIA.SL.LogSrv.Instance.Debug($"GetExteriorLines: after RestoreMissedLines -> {exteriors.Count} exterior lines");

            return exteriors;
        }

        static void RestoreMissedLines(List<BaseLine> exteriors, IEnumerable<BaseLine> interiorLines)
        {
            FENLARIA.SL.LogSrv.Instance.Debug($"RestoreMissedLines: exteriors.Count={exteriors?.Count ?? 0}, interiorAvailable={(interiorLines != null ? interiorLines.Count() : 0)}");
            // visitedLines is shared by all gaps, so an interior line used or explored for one gap
            // is never offered for another.
            var visitedLines = new HashSet<BaseLine>(exteriors);

            for (int i = 0; i < exteriors.Count; i++)
            {
                // The last line is paired with the first (ii = 0), so the gap that closes the loop
                // is searched too.
                int ii = 0;
                if (i != exteriors.Count - 1)
                    ii = i + 1;

                var endPoint = exteriors[i];
                var startPoint = exteriors[ii];

                var visitedPoints = new HashSet<Point2D>();

                var missedLines = FindMissedLines(
                    endPoint, startPoint, interiorLines, exteriors, visitedLines, visitedPoints);

                // Null means no chain was found and the gap stays; an empty list inserts nothing.
                if (missedLines != null)
                {
                    exteriors.InsertRange(i + 1, missedLines);
                    FENLARIA.SL.LogSrv.Instance.Debug($"RestoreMissedLines: DFS inserted {missedLines.Count} missed lines after index {i}");
                    // Advancing by the inserted count, plus the loop's own increment, moves i to
                    // the former target, so the new lines are not searched as gap starts.
                    i += missedLines.Count;
                }
            }

            FENLARIA.SL.LogSrv.Instance.Debug($"RestoreMissedLines: done, exteriors.Count={exteriors.Count}");
        }

        /// <summary>
        /// Рекурсивный метод для поиска и восстановления пропущенных линий
        /// </summary>
        /// <param name="current">Текущая линия</param>
        /// <param name="target">Целевая линия</param>
        /// <param name="interior">Внутренние линии</param>
        /// <param name="exterior">Внешние линии</param>
        /// <param name="visitedLines">Посещенные линии</param>
        /// <param name="visitedPoints">Посещенные точки</param>
        /// <returns>Список найденных пропущенных линий</returns>
        static List<BaseLine>? FindMissedLines(
            BaseLine current,
            BaseLine target,
            IEnumerable<BaseLine> interior,
            List<BaseLine> exterior,
            HashSet<BaseLine> visitedLines,
            HashSet<Point2D> visitedPoints)
        {
            // Sharing any endpoint pair, in either orientation, counts as connected and gives an
            // empty chain; this is also the base case that ends a successful recursion.
            if (current.EndPoint.IsEqualTo(target.StartPoint)
                || current.EndPoint.IsEqualTo(target.EndPoint)
                || current.StartPoint.IsEqualTo(target.StartPoint)
                || current.StartPoint.IsEqualTo(target.EndPoint))
            {
                FENLARIA.SL.LogSrv.Instance.Debug("FindMissedLines: start and target share endpoint, gap fully closed (no missed lines)");
                return new List<BaseLine>();
            }

            // Marking the line before exploring it stops the recursion from returning to it.
            visitedLines.Add(current);

            // Free ends are judged against the exterior list, and ends already reached in this
            // branch are dropped.
            var freePoints = current.GetFreePoints(exterior)
                .Where(fp => !visitedPoints.Any(vp => vp.IsEqualTo(fp)))
                .ToList();

            visitedPoints.Add(current.StartPoint);
            visitedPoints.Add(current.EndPoint);

            var result = new List<BaseLine>();

            foreach (var freePoint in freePoints)
            {
                // IsOnLine is used rather than endpoint equality, so a line that passes through
                // freePoint also qualifies.
                var candidateLines = interior
                    .Where(ul => LineExtensions.IsOnLine(freePoint, ul) && !visitedLines.Contains(ul))
                    .ToList();

                var nearPoint = target.GetNearPoint(freePoint);
                BaseLine? nextLine = null;
                double minDist = double.MaxValue;

                foreach (var candidateLine in candidateLines)
                {
                    // The far end is whichever endpoint is not freePoint; when neither end equals
                    // it, StartPoint is used.
                    Point2D candidateLineFreePoint = candidateLine.StartPoint.IsEqualTo(freePoint)
                        ? candidateLine.EndPoint
                        : candidateLine.StartPoint;

                    if (visitedPoints.Any(p => p.IsEqualTo(candidateLineFreePoint)))
                        continue;

                    // A far end that lands on any exterior line other than target is rejected, so
                    // a chain can only arrive at target; the set is rebuilt for each candidate.
                    var occupied = new HashSet<Point2D>();
                    foreach (var l in exterior)
                    {
                        if (l == target)
                            continue;
                        occupied.Add(l.StartPoint);
                        occupied.Add(l.EndPoint);
                    }

                    if (occupied.Any(p => p.IsEqualTo(candidateLineFreePoint)))
                        continue;

                    // Only the candidate whose far end is nearest to nearPoint is kept; if its
                    // branch fails, the other candidates at this free point are not tried.
                    double dist = candidateLineFreePoint.GetDistanceTo(nearPoint);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        nextLine = candidateLine;
                    }
                }

                if (nextLine == null)
                    continue;

                // Each branch gets a copy of visitedPoints, so points from a failed branch don't
                // block the next free point, while visitedLines stays shared.
                var ii = new HashSet<Point2D>(visitedPoints);
                var tmp = FindMissedLines(nextLine, target, interior, exterior, visitedLines, ii);
                if (tmp == null)
                    continue;

                result.Add(nextLine);
                result.AddRange(tmp);
                FENLARIA.SL.LogSrv.Instance.Debug($"FindMissedLines: found chain of {result.Count} missed line(s)");
                return result;
            }

            return null;
        }
        /// <summary>
        /// Получает ближайшую точку на линии относительно заданной точки
        /// </summary>
        /// <param name="line">Линия</param>
        /// <param name="point">Исходная точка</param>
        /// <returns>Ближайшая точка на линии</returns>
        public static Point2D GetNearPoint(this BaseLine line, Point2D point)
        {
            // The result is always one of the two endpoints, not a projection onto the segment;
            // when the distances are equal, EndPoint wins.
            var startPoint = line.StartPoint;
            var endPoint = line.EndPoint;

            var distanceToStart = Math.Sqrt(Math.Pow(startPoint.X - point.X, 2) + Math.Pow(startPoint.Y - point.Y, 2));
            var distanceToEnd = Math.Sqrt(Math.Pow(endPoint.X - point.X, 2) + Math.Pow(endPoint.Y - point.Y, 2));

            return distanceToStart < distanceToEnd ? startPoint : endPoint;
        }

        /// <summary>
        /// Reorders lines in place into chains joined end to end, without changing any line's
        /// direction. Each pass picks a starting line and follows lines that share the running
        /// endpoint until none remain or the chain returns to its begin point. For example, with [A
        /// (0,0)-(1,0), C (1,1)-(0,0), B (1,0)-(1,1)] and A taken first with no free ends, the walk
        /// reaches B via (1,0), then C via (1,1), and stops at (0,0), giving [A, B, C].
        /// </summary>
        public static void SortLine(this List<BaseLine> lines)
        {
            var newListLines = new List<BaseLine>();
            Point2D? beginPoint = null;
            Point2D? endPoint = null;

            while (lines.Count > 0)
            {
                List<BaseLine> tmpList = new List<BaseLine>();
                BaseLine nextLine = null;

                Point2D freeRifEndPoint = null;

                if (newListLines.Count > 0)
                {
                    List<Point2D> points = LineExtensions.GetFreePoints(newListLines.Last(), newListLines);
                    // With several free ends, the one farthest from the previous chain's tail
                    // endPoint is used as the reference.
                    if (points.Count == 1)
                    {
                        freeRifEndPoint = points[0];
                    }
                    else
                    {
                        double distance = double.MinValue;
                        foreach (var point in points)
                        {
                            double dist = point.GetDistanceTo(endPoint);
                            if (dist > distance)
                            {
                                distance = dist;
                                freeRifEndPoint = point;
                            }
                        }
                    }
                }

                if (freeRifEndPoint != null)
                {
                    var withFreeEndLines = lines
                        .Where(l => l.GetFreePoints(lines).Count > 0)
                        .ToList();

                    List<Point2D> freePoints = new List<Point2D>();
                    foreach (var l in withFreeEndLines)
                    {
                        List<Point2D> points = LineExtensions.GetFreePoints(l, lines);
                        if (points.Count != 0)
                            freePoints.AddRange(points);
                    }

                    double distance = double.MaxValue;
                    Point2D nearestPoint = null;

                    foreach (var point in freePoints)
                    {
                        double dist = point.GetDistanceTo(freeRifEndPoint);
                        if (dist < distance)
                        {
                            distance = dist;
                            nearestPoint = point;
                        }
                    }

                    // The next start is the first remaining line that has the free point nearest
                    // to freeRifEndPoint as an endpoint.
                    nextLine = withFreeEndLines
                        .FirstOrDefault(l => l.StartPoint.IsEqualTo(nearestPoint) || l.EndPoint.IsEqualTo(nearestPoint));
                }

                if (nextLine == null)
                {
                    // Without a reference point, the chain starts from the first line with exactly
                    // one free end, or else the first remaining line.
                    nextLine = lines
                                   .Where(x => x.GetFreePoints(lines).Count == 1)
                                   .FirstOrDefault()
                               ?? lines.FirstOrDefault();

                    if (nextLine == null)
                    {
                        throw new InvalidOperationException("ExteriorWallsSrv.SortLine: candidate line is null");
                    }
                }

                // A line with one free end is oriented to begin there, so the chain grows away
                // from the open end.
                if (nextLine.GetFreePoints(lines).Count == 1)
                {
                    beginPoint = nextLine.GetFreePoints(lines).First();
                    endPoint = nextLine.StartPoint.IsEqualTo(beginPoint)
                        ? nextLine.EndPoint
                        : nextLine.StartPoint;
                }
                else
                {
                    beginPoint = nextLine.StartPoint;
                    endPoint = nextLine.EndPoint;
                }

                lines.Remove(nextLine);
                tmpList.Add(nextLine);

                bool flag = false;
                while (!flag)
                {
                    var lineToTail = lines
                        .FirstOrDefault(l => l.StartPoint.IsEqualTo(endPoint) || l.EndPoint.IsEqualTo(endPoint));

                    if (lineToTail == null)
                    {
                        break;
                    }

                    lines.Remove(lineToTail);
                    tmpList.Add(lineToTail);

                    if (lineToTail.StartPoint.IsEqualTo(endPoint))
                    {
                        endPoint = lineToTail.EndPoint;
                    }
                    else if (lineToTail.EndPoint.IsEqualTo(endPoint))
                    {
                        endPoint = lineToTail.StartPoint;
                    }

                    // Reaching beginPoint means the chain has closed into a loop, so the walk
                    // stops.
                    if (endPoint.IsEqualTo(beginPoint))
                    {
                        flag = true;
                    }
                }

                newListLines.AddRange(tmpList);
            }

            // lines is empty at this point, so it ends up holding exactly the ordered chains.
            lines.AddRange(newListLines);
        }
    }
}
