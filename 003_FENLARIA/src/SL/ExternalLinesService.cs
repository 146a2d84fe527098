/*
 * Turns a set of Revit lines and arcs into one ordered outer contour. GetExternalCurve runs a
 * fixed pipeline. First the curves become 2D BaseLine objects, and straight lines are split where
 * other lines cross them. A boundary is then wrapped around points sampled along the lines, the
 * lines lying on that boundary are kept, and gaps between them are bridged by a recursive search
 * among the leftover lines. Finally the result is rebuilt as Revit curves at Z = 0 and chained end
 * to start. Only the boundary service is held between calls.
 */
using Autodesk.Revit.DB;
using EVROLIN.Concaveman.Algorithms;
using System;
using System.Collections.Generic;
using System.Linq;
using Point = EVROLIN.Concaveman.Algorithms.Point;

namespace FENLARIA.SL
{
    public class ExternalLinesService
    {
        private readonly IPointsWrapSrv _pointsWrapSrv;

        public ExternalLinesService()
        {
            _pointsWrapSrv = PointsWrapSrv.Instance;
        }

        /// <summary>
        /// Splitting runs first and changes base_curves in place, so crossings are already line
        /// endpoints when the boundary step and the free-point search compare points. The result is
        /// null if no curve is left for ShiftCurvs. If the kept curves do not form one chain, an
        /// exception is thrown.
        /// </summary>
        public List<Curve> GetExternalCurve(List<Curve> curves)
        {
            List<BaseLine> base_curves = GetBaseLinesFromCurves(curves);
            SplitLinesByIntersection(base_curves);
            List<BaseLine> external_curves = GetExternalPolygon(base_curves);
            List<Curve> external_curves_tmps = GetCurversFromBaseLine(external_curves);
            return ShiftCurvs(external_curves_tmps);
        }

        /// <summary>
        /// Builds one chain starting at curves[0]. Each pass takes the first unused curve, in list
        /// order, whose start (kept as is) or end (then reversed) equals the chain end within
        /// IsAlmostEqualTo tolerance. If no curve matches, it throws the GeoCurvesNotFormGeoContour
        /// text. Example: A (0,0)-(1,0), B (1,1)-(1,0) and C (1,1)-(0,0) give A, then B reversed to
        /// (1,0)-(1,1), then C.
        /// </summary>
        private List<Curve> ShiftCurvs(IList<Curve> curves)
        {
            if (curves == null || curves.Count == 0)
            {
                return null;
            }

            List<Curve> shiftedCurves = new List<Curve>();
            // Holds the input objects, not the reversed copies, so later scans skip a curve
            // however it was added.
            HashSet<Curve> usedCurves = new HashSet<Curve>();

            // Добавляем первую кривую
            shiftedCurves.Add(curves[0]);
            usedCurves.Add(curves[0]);  // Добавляем первую кривую в использованные

            // Пока не добавили все кривые, выполняем цикл
            while (shiftedCurves.Count < curves.Count)
            {
                bool foundNext = false;
                XYZ lastPoint = shiftedCurves.Last().GetEndPoint(1);  // Последняя точка для сравнения

                foreach (Curve curve in curves)
                {
                    // Пропускаем кривые, которые уже есть в списке
                    if (usedCurves.Contains(curve))
                        continue;

                    // Если последняя точка в списке равна начальной точке кривой
                    if (lastPoint.IsAlmostEqualTo(curve.GetEndPoint(0)))
                    {
                        shiftedCurves.Add(curve);  // Добавляем кривую как есть
                        usedCurves.Add(curve);   // Помечаем кривую как использованную
                        foundNext = true;
                        break;
                    }
                    // Если последняя точка в списке равна конечной точке кривой, просто переворачиваем её
                    else if (lastPoint.IsAlmostEqualTo(curve.GetEndPoint(1)))
                    {
                        shiftedCurves.Add(curve.CreateReversed()); // Создаем перевёрнутую кривую
                        usedCurves.Add(curve);                    // Помечаем кривую как использованную
                        foundNext = true;
                        break;
                    }
                }

                // Without this throw the while loop would never end.
                if (!foundNext)
                {
                    throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("GeoCurvesNotFormGeoContour"));
                }
            }

            return shiftedCurves;  // Возвращаем кривые
        }

        /// <summary>
        /// Replaces each DirectLine with its pieces between crossing points. Arcs are not split,
        /// but lines of any kind are tested as crossers. A crossing from GetCornerPoint counts only
        /// if it passes IsOnLineInsert for this line and IsOnLine or IsOnLineInsert for the other
        /// line.
        /// </summary>
        private void SplitLinesByIntersection(List<BaseLine> lines)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i] is DirectLine l)
                {
                    Point2D sp = l.StartPoint;
                    Point2D ep = l.EndPoint;

                    // Создаем начальный список точек
                    List<Point2D> all_points = new List<Point2D>() { sp, ep };

                    // Перебираем все линии для нахождения пересечений
                    foreach (BaseLine ul2 in lines)
                    {
                        if (ul2 != lines[i])
                        {
                            Point2D? cp = LineHelpers.GetCornerPoint(l, ul2);
                            if (LineHelpers.IsOnLineInsert(cp, l))
                            {
                                if (LineHelpers.IsOnLine(cp, ul2) || LineHelpers.IsOnLineInsert(cp, ul2))
                                {
                                    // Добавляем пересечение в список точек
                                    all_points.Add(cp);
                                }
                            }
                        }
                    }


                    // Если есть пересечения, разбиваем линию
                    if (all_points.Count != 2 && all_points.All(p => p != null))
                    {
                        // Runs only when a crossing was added and no point is null. Sorting by
                        // distance from the start and skipping equal neighbours gives ordered
                        // pieces of non-zero length. Example: (0,0)-(4,0) crossed at (3,0) and
                        // (1,0) becomes (0,0)-(1,0), (1,0)-(3,0) and (3,0)-(4,0), placed at i, i+1
                        // and i+2.
                        var sortedPoints = all_points.OrderBy(p => LineHelpers.GetDistanceTo(sp, p)).ToList();

                        // Вставляем разбитые линии на позицию текущей линии i
                        int insert_index = 0;
                        for (int j = 0; j < sortedPoints.Count - 1; j++)
                        {
                            // Проверка: если точки не равны, создаем новую линию
                            if (!LineHelpers.IsEqualTo(sortedPoints[j], sortedPoints[j + 1]))
                            {
                                DirectLine temp = new DirectLine(l.ElementId, sortedPoints[j], sortedPoints[j + 1]);

                                // Вставляем новую линию на позицию текущей линии
                                lines.Insert(i + insert_index, temp);
                                insert_index++;
                            }
                        }


                        // The original line now sits at i + insert_index. Setting i to the last
                        // piece makes i++ land on the line that followed the original, so the new
                        // pieces are not split again. When no pieces were made, i becomes i - 1
                        // and the loop revisits index i, which now holds the next line.
                        lines.Remove(l);                      // Удаляем из общего списка
                        i = i + insert_index - 1;                          // Корректируем индекс, чтобы продолжить проверку
                    }
                }
            }
        }

        /// <summary>
        /// Points sampled along all lines (GetPoints with 0.5) are wrapped by the boundary service.
        /// A line is kept when at least three boundary points lie on it. Sorting is repeated after
        /// bridging because bridging inserts lines.
        /// </summary>
        private List<BaseLine> GetExternalPolygon(List<BaseLine> update_list)
        {
            List<BaseLine> result = new List<BaseLine>(); // Основная выходная коллекция
            List<Point> all_points = LineHelpers.MapToPoint(LineHelpers.GetPoints(update_list, 0.5));

            List<Point>? external_polygon = _pointsWrapSrv.GetBoundary(all_points);
            List<Point2D>? external_points = LineHelpers.MapToPoint2D(external_polygon);

            // Сопарсить точки с линиями
            result = update_list.Where(l => external_points.Count(p => LineHelpers.IsOnLine(p, l)) >= 3).ToList();
            // Упорядочиваем линии
            LineHelpers.SortLine(result);

            // Список линий, которые не были в result
            IEnumerable<BaseLine> remainingLines = update_list.Except(result);

            // remainingLines is a deferred Except, so each enumeration during bridging re-reads
            // result and leaves out lines already inserted.
            GetExternalPolygonTrouch(result, remainingLines);

            LineHelpers.SortLine(result);
            return result;
        }

        /// <summary>
        /// Treats result as a ring, pairing each line with the next and the last with the first,
        /// and inserts the found bridge after the current line. i then skips the bridge, so the
        /// next pass starts at the old next line. resultLines is shared by all pairs as the
        /// visited-line set, while visitedPoints is fresh for each pair.
        /// </summary>
        private void GetExternalPolygonTrouch(List<BaseLine> result, IEnumerable<BaseLine> remainingLines)
        {
            var resultLines = new HashSet<BaseLine>(result);

            for (int i = 0; i < result.Count; i++)
            {
                var nextIndex = i != (result.Count - 1) ? i + 1 : 0;

                var line = result[i];
                var lastInResult = result[nextIndex];

                HashSet<Point2D> visitedPoints = new HashSet<Point2D>();

                // Попытка добавить линии, соединяющие lines[prev] и lines[next]
                List<BaseLine>? newLinesBetween = GetLinesCombination(line, lastInResult, remainingLines, result, resultLines, visitedPoints);

                // Null means no bridge was found and the gap stays. An empty list means the pair
                // already touches.
                if (newLinesBetween != null)
                {
                    result.InsertRange(i + 1, newLinesBetween);
                    i = i + newLinesBetween.Count; // Пропускаем добавленные линии
                }
            }
        }

        /// <summary>
        /// Depth-first search for a chain from externalLine to prevLine. It returns an empty list
        /// when the two share an endpoint, the candidate followed by the rest of the chain when a
        /// chain is found, and null otherwise. For each free point only the closest candidate is
        /// tried. That candidate's far end must not be a visited point or an endpoint of any result
        /// line other than prevLine.
        /// </summary>
        private List<BaseLine> GetLinesCombination(
    BaseLine externalLine,
    BaseLine prevLine,
    IEnumerable<BaseLine> remainingLines,
    List<BaseLine> result,
    HashSet<BaseLine> visitedLines,
    HashSet<Point2D> visitedPoints)
        {
            if (LineHelpers.IsEqualTo(externalLine.EndPoint, prevLine.StartPoint) ||
                LineHelpers.IsEqualTo(externalLine.EndPoint, prevLine.EndPoint) ||
                LineHelpers.IsEqualTo(externalLine.StartPoint, prevLine.StartPoint) ||
                LineHelpers.IsEqualTo(externalLine.StartPoint, prevLine.EndPoint))
                return new List<BaseLine>();

            // visitedLines is never rolled back, so a line reached on a failed branch stays
            // excluded for later branches and later pairs.
            visitedLines.Add(externalLine);
            // Free points already visited on this path are dropped, so the search cannot walk
            // back.
            var uncorrectPoints = LineHelpers
                .GetFreePoints(externalLine, result)
                .Where(fp => !visitedPoints.Any(vp => LineHelpers.IsEqualTo(vp, fp)))
                .ToList();

            visitedPoints.Add(externalLine.StartPoint);
            visitedPoints.Add(externalLine.EndPoint);

            List<BaseLine> newLinesList = new();

            foreach (var freePoint in uncorrectPoints)
            {
                var availableLines = remainingLines.Where(ul => LineHelpers.IsOnLine(freePoint, ul) && !visitedLines.Contains(ul)).ToList();
                Point2D nearPointOfPrevLine = LineHelpers.GetNearPoint(prevLine, freePoint);

                BaseLine? candidateLine = null;
                double minDist = double.MaxValue;

                foreach (var cand in availableLines)
                {
                    var candidateLineFreePoint = LineHelpers.IsEqualTo(cand.StartPoint, freePoint) ? cand.EndPoint : cand.StartPoint;

                    if (visitedPoints.Any(p => LineHelpers.IsEqualTo(p, candidateLineFreePoint)))
                        continue;

                    HashSet<Point2D> visitedLinePoints = new HashSet<Point2D>();

                    foreach (var l in result)
                    {
                        if (l != prevLine)
                        {
                            visitedLinePoints.Add(l.StartPoint);
                            visitedLinePoints.Add(l.EndPoint);
                        }
                    }

                    if (visitedLinePoints.Any(p => LineHelpers.IsEqualTo(p, candidateLineFreePoint)))
                        continue;

                    // Distance runs from the candidate's far end to the point of prevLine nearest
                    // the free point. Ties keep the first candidate.
                    var dist = LineHelpers.GetDistanceTo(candidateLineFreePoint, nearPointOfPrevLine);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        candidateLine = cand;
                    }
                }

                if (candidateLine != null)
                {
                    // Points are copied for each branch, unlike visitedLines, so a sibling branch
                    // may pass through the same points again.
                    var visitedPointsNew = new HashSet<Point2D>(visitedPoints);
                    var partialPath = GetLinesCombination(candidateLine, prevLine, remainingLines, result, visitedLines, visitedPointsNew);
                    if (partialPath != null)
                    {
                        newLinesList.Add(candidateLine);
                        newLinesList.AddRange(partialPath);
                        return newLinesList;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Получить базовые линии. 
        /// Обрабатываются простые Curve извлеченные из элементов вручную.
        /// Используется для стен, колонн, РВ и других линйных элементов.
        /// </summary>
        /// <param name="curves"></param>
        /// <returns></returns>
        private List<BaseLine> GetBaseLinesFromCurves(List<Curve> curves)
        {
            // Only Line and Arc become BaseLines, with Z dropped and ElementId empty; other curve
            // types are skipped. A line's start X is rounded to 10 decimal places, and the other
            // coordinates are copied as is.
            List<BaseLine> result = new List<BaseLine>();

            foreach (Curve curve in curves)
            {
                if (curve is Line line)
                {
                    Point2D sp = new Point2D(Math.Round(line.GetEndPoint(0).X, 10), line.GetEndPoint(0).Y);
                    Point2D ep = new Point2D(line.GetEndPoint(1).X, line.GetEndPoint(1).Y);

                    DirectLine newUl = new DirectLine(ElementId: "", StartPoint: sp, EndPoint: ep);

                    result.Add(newUl);
                }
                else if (curve is Arc arc)
                {
                    Point2D sp = new Point2D(arc.GetEndPoint(0).X, arc.GetEndPoint(0).Y);
                    Point2D ep = new Point2D(arc.GetEndPoint(1).X, arc.GetEndPoint(1).Y);

                    // The point at normalized parameter 0.5 becomes the arc's third point, which
                    // GetCurversFromBaseLine passes to Arc.Create.
                    Point2D middlePoint1 = new Point2D(arc.Evaluate(0.5, true).X, arc.Evaluate(0.5, true).Y);

                    ArcLine newUl = new ArcLine(ElementId: "", StartPoint: sp, EndPoint: ep, middlePoint: middlePoint1);
                    result.Add(newUl);
                }
            }

            return result;
        }

        /// <summary>
        /// Получить кривые.
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private List<Curve> GetCurversFromBaseLine(List<BaseLine> result)
        {
            // Rebuilds curves at Z = 0. DirectLines shorter than 0.0026042 are dropped, arcs pass
            // through start, end and OnArcPoint, and other BaseLine kinds yield nothing.
            List<Curve> curves = new List<Curve>();

            foreach (var ul in result)
            {
                Curve resultCurve = null;

                if (ul is DirectLine dl)
                {
                    // Проверяем длину линии.
                    if (dl.Length < 0.0026042)
                    {
                        continue;
                    }
                    XYZ sp = new XYZ(dl.StartPoint.X, dl.StartPoint.Y, 0);
                    XYZ ep = new XYZ(dl.EndPoint.X, dl.EndPoint.Y, 0);
                    resultCurve = Line.CreateBound(sp, ep);
                }
                else if (ul is ArcLine al)
                {
                    XYZ sp = new XYZ(al.StartPoint.X, al.StartPoint.Y, 0);
                    XYZ ep = new XYZ(al.EndPoint.X, al.EndPoint.Y, 0);
                    XYZ mp = new XYZ(al.OnArcPoint.X, al.OnArcPoint.Y, 0);
                    resultCurve = Arc.Create(sp, ep, mp);
                }

                if (resultCurve != null)
                {
                    curves.Add(resultCurve);
                }
            }

            return curves;
        }
    }
}
