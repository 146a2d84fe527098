using System;
using System.Collections.Generic;
using FENLARIA.SL;
using System.Linq;

namespace FENLARIA.BL.AutoBoundary
{
    /// <summary>Сортирует линии контура в правильном порядке обхода.</summary>
    public static class ContourReorderer
    {
        const double DistanceEps = 1e-12;

        /// <summary>
        /// Сортирует линии в порядке обхода контура и корректирует их
        /// начальные/конечные точки так, чтобы они указывали друг на друга.
        ///
        /// Стратегия:
        /// <list type="number">
        ///   <item>Обход начинается с крайней слева/снизу конечной точки; при
        ///   необходимости первая линия переворачивается.</item>
        ///   <item>Каждая следующая линия выбирается по ближайшему неиспользованному
        ///   концу и переворачивается так, чтобы этот конец стал её началом; начало
        ///   линии совмещается с концом предыдущей, если они ближе допуска.</item>
        ///   <item>Конец последней линии совмещается с началом первой (также в пределах допуска), после чего
        ///   непрерывность контура проверяется <c>ValidateContinuity</c>.</item>
        /// </list>
        /// </summary>
        /// <param name="source">Линии Revit-а (BaseLine).</param>
        /// <param name="epsilon">Допуск для проверки непрерывности контура в координатах.</param>
        /// <returns>Линии, отсортированные по обходу, с точками, замкнутыми на концах.</returns>
        /// <exception cref="ArgumentException">Список пуст.</exception>
        public static List<BaseLine> ReorderAndSnapLoop(IReadOnlyList<BaseLine> source, double epsilon = 1e-9)
        {
            if (source == null || source.Count == 0)
                throw new ArgumentException("The contour is empty.", nameof(source));

            int n = source.Count;
            var lines = source
                .Select(AutoAreaBoundarySrv.CloneLine)
                .ToList();

            (int startIdx, bool startAtStart) = FindLeftmostEndpoint(lines);

            bool[] used = new bool[n];
            List<int> path = new List<int>(n);

            // Orient the first line so its leftmost end becomes the start of the walk.
            if (!startAtStart)
                Flip(lines[startIdx]);

            Point2D current = Copy(lines[startIdx].StartPoint);
            used[startIdx] = true;
            path.Add(startIdx);

            current = Copy(lines[startIdx].EndPoint);

            // Greedy walk: each step takes the unused end nearest the current point, so every line
            // is placed exactly once.
            for (int cnt = 1; cnt < n; cnt++)
            {
                (int bestIdx, bool bestAtStart) = FindNearestUnusedEndpoint(lines, used, current);

                if (bestIdx < 0)
                    break;

                BaseLine line = lines[bestIdx];

                if (!bestAtStart)
                    Flip(line);

                // Snapping moves the chosen line's start onto the previous end only within
                // epsilon, so a wider gap is left for ValidateContinuity to report.
                if (ArePointsClose(line.StartPoint, current, epsilon))
                    line.StartPoint = Copy(current);

                used[bestIdx] = true;
                path.Add(bestIdx);

                current = Copy(line.EndPoint);
            }

            Point2D loopEnd = lines[path[0]].StartPoint;
            // This closes the loop on the first start when the last end lies within epsilon of
            // it; an open contour is left open for ValidateContinuity to report.
            if (ArePointsClose(lines[path[path.Count - 1]].EndPoint, loopEnd, epsilon))
                lines[path[path.Count - 1]].EndPoint = new Point2D(loopEnd.X, loopEnd.Y);

            var ordered = path
                .Select(i => lines[i])
                .ToList();

            ValidateContinuity(ordered, epsilon);

            return ordered;
        }

        /// <summary>
        /// Проверяет, что соседние линии контура соприкасаются в пределах
        /// <paramref name="epsilon"/>. Выбрасывает исключение, если цикл разомкнут.
        /// </summary>
        public static void ValidateContinuity(IReadOnlyList<BaseLine> ordered, double epsilon)
        {
            // --- 1. Соседние концы должны касаться ---
            for (int i = 0; i < ordered.Count - 1; i++)
            {
                Point2D a = ordered[i].EndPoint;
                Point2D b = ordered[i + 1].StartPoint;

                if (!ArePointsClose(a, b, epsilon))
                {
                    throw new InvalidOperationException(
                        $"Contour has a gap after line {i}: distance={Distance(a, b):E3}");
                }
            }

            // --- 2. Контур должен быть замкнутым ---
            Point2D first = ordered[0].StartPoint;
            // Needs at least one line, because ordered[0] above is read without a count check.
            Point2D last = ordered[ordered.Count - 1].EndPoint;

            if (!ArePointsClose(first, last, epsilon))
            {
                throw new InvalidOperationException(
                    $"Contour is not closed: distance={Distance(last, first):E3}");
            }
        }

        #region Направлениe

        /// <summary>
        /// Находит крайнюю слева/снизу конечную точку и возвращает её с флагом:
        /// <c>true</c> — это <c>StartPoint</c>, <c>false</c> — <c>EndPoint</c>.
        /// </summary>
        static (int index, bool atStart) FindLeftmostEndpoint(IReadOnlyList<BaseLine> lines)
        {
            int bestIdx = -1;
            bool bestAtStart = true;
            double bestX = double.MaxValue;
            double bestY = double.MaxValue;

            for (int i = 0; i < lines.Count; i++)
            {
                Point2D sp = lines[i].StartPoint;
                if (IsBetter(sp.X, sp.Y, bestX, bestY))
                {
                    bestX = sp.X;
                    bestY = sp.Y;
                    bestIdx = i;
                    bestAtStart = true;
                }

                Point2D ep = lines[i].EndPoint;
                if (IsBetter(ep.X, ep.Y, bestX, bestY))
                {
                    bestX = ep.X;
                    bestY = ep.Y;
                    bestIdx = i;
                    bestAtStart = false;
                }
            }

            return (bestIdx, bestAtStart);
        }

        /// <summary>
        /// Возвращает ближайший неиспользованный конец линии относительно точки <paramref name="query"/>
        /// и флаг <c>true</c>, если этот конец — <c>StartPoint</c>, иначе <c>false</c>.
        /// </summary>
        static (int index, bool atStart) FindNearestUnusedEndpoint(
            IReadOnlyList<BaseLine> lines, bool[] used, Point2D query)
        {
            int bestIdx = -1;
            bool bestAtStart = true;
            double bestDist = double.MaxValue;

            for (int i = 0; i < lines.Count; i++)
            {
                if (used[i])
                    continue;

                BaseLine line = lines[i];

                double dFront = Distance(query, line.StartPoint);
                // The comparison is strict, so on equal distance the earlier line is kept, and its
                // start is kept over its end. Returns -1 only when every line is used.
                if (dFront < bestDist)
                {
                    bestDist = dFront;
                    bestIdx = i;
                    bestAtStart = true;
                }

                double dBack = Distance(query, line.EndPoint);
                if (dBack < bestDist)
                {
                    bestDist = dBack;
                    bestIdx = i;
                    bestAtStart = false;
                }
            }

            return (bestIdx, bestAtStart);
        }

        #endregion

        #region Вспомогательные методы

        /// <summary>Переворачивает линию — меняет местами её конечные точки.</summary>
        static void Flip(BaseLine line)
        {
            // Swaps the point references; no new points are made.
            Point2D end = line.EndPoint;
            Point2D start = line.StartPoint;
            line.StartPoint = end;
            line.EndPoint = start;
        }

        /// <summary>Лексикографическое сравнение точек «bestX, bestY».</summary>
        static bool IsBetter(double x, double y, double bestX, double bestY)
        {
            // X values within DistanceEps count as equal, and then the lower Y wins. For example,
            // (1e-13, 2) beats (0, 5). On an exact tie the earlier point keeps its place, so a
            // start beats its own end.
            return x < bestX - DistanceEps || (Math.Abs(x - bestX) <= DistanceEps && y < bestY);
        }

        static Point2D Copy(Point2D p) => new Point2D(p.X, p.Y);

        static double Distance(Point2D a, Point2D b)
        {
            double dx = a.X - b.X;
            double dy = a.Y - b.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        static bool ArePointsClose(Point2D a, Point2D b, double epsilon)
        {
            // This is a per-axis test, not a Euclidean one. Offsets of 0.8e-9 on both axes pass
            // with epsilon 1e-9, although the reported distance is about 1.13e-9.
            return Math.Abs(a.X - b.X) <= epsilon && Math.Abs(a.Y - b.Y) <= epsilon;
        }

        #endregion
    }
}
