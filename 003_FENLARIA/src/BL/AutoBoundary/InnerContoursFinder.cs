using FENLARIA.BL;
using FENLARIA.SL;

namespace FENLARIA.BL.AutoBoundary
{
    public static class OuterShellFinder
    {
        /// <summary>
        /// Traces every face by following NextCW from each unused half-edge and returns the face
        /// with the largest signed area. Returns empty when H is empty. Marks all of H as Used.
        /// </summary>
        public static List<HalfEdge> FindOuterShell(List<Vertex> V, List<HalfEdge> H)
        {
            double bestArea = double.NegativeInfinity;
            List<HalfEdge> bestRing = null;

            // Iterate over all unused half-edges
            foreach (HalfEdge start in H)
            {
                if (start.Used) continue; // already part of another contour

                // Collect a face by following next-CW links until we return to start
                var ring = new List<HalfEdge>();
                HalfEdge current = start;
                // The walk stops at a null link, on return to the start, or at 100000 edges, so a
                // broken chain still ends. Such an open ring is still scored.
                do
                {
                    current.Used = true;
                    ring.Add(current);
                    current = ShellFinderHelprers.NextCW(V, current);
                } while (current != null && !ReferenceEquals(current, ring[0]) && ring.Count < 100000); // safety


                // Compute signed area using shoelace (use edge endpoints)
                var pts = new List<Point2D>
            {
                V[ring[0].FromId].P
            };
                // The list is the first From point followed by each To point. For a closed ring
                // the last point equals the first, so the shoelace sum below closes without
                // wrapping. Arcs count here as chords.
                foreach (HalfEdge e in ring) pts.Add(V[e.ToId].P);

                double A2 = 0;
                // Example: (0,0),(1,0),(1,1),(0,1),(0,0) gives terms 0+1+1+0, so A2 = 2 and A = 1.
                // The area is positive for counter-clockwise order.
                for (int i = 0; i + 1 < pts.Count; i++)
                {
                    A2 += pts[i].X * pts[i + 1].Y - pts[i + 1].X * pts[i].Y;
                }
                double A = 0.5 * A2;

                // Select the largest signed area
                if (A > bestArea)
                {
                    // Strict comparison keeps the earlier ring on ties.
                    bestArea = A;
                    bestRing = ring;
                }
            }

            // bestRing is null only when no half-edge was unused.
            return bestRing ?? [];
        }

        /// <summary>
        /// Accepts arbitrary collection; tolerates nulls and empty collections.
        /// </summary>
        public static IReadOnlyCollection<BaseLine> GetOuterWalls(
            IEnumerable<BaseLine> lines,
            double tol = 1e-6)
        {
            // normalize lines (avoid nulls and multiple enumeration)
            var inputLines = (lines?.ToList()) ?? [];
            // One BaseLine can own several half-edges of the shell, so owners are deduplicated
            // before returning.
            ILog logService = LogSrv.Instance;
            logService.Debug($"GetOuterWalls called - lines.Count: {inputLines.Count}, tol: {tol}");

            if (inputLines.Count == 0)
            {
                LogSrv.Instance.Warn("GetOuterWalls called with empty lines collection — returning empty result.");
                return new List<BaseLine>();
            }

            // Build vertices and undirected edges from geometry (using existing ShellFinderHelprers)
            var (V, E) = ShellFinderHelprers.BuildVerticesAndEdges(inputLines, tol);

            // Build half-edges for DCEL traversal
            var H = ShellFinderHelprers.BuildHalfEdges(V, E);

            // Find the outermost shell (face with maximal signed area using your existing algorithm)
            var S = FindOuterShell(V, H);
            // Map shell -> original BaseLine objects and dedupe
            var result = S.Select(h => h.Owner)
                          .Where(o => o != null)
                          .Distinct()
                          .ToList();

            logService.Debug($"GetOuterWalls produced {result.Count} lines.");

            return result;
        }
    }

    public static class InnerContoursFinder
    {
        /// <summary>
        /// Вычисляет вклад отрезка в знаковую площадь полигона по формуле Гаусса (Shoelace).
        /// Положительная для обхода против часовой стрелки (CCW).
        /// </summary>
        /// <param name="a">Начальная точка</param>
        /// <param name="b">Конечная точка</param>
        /// <returns>Знаковая площадь (может быть отрицательной)</returns>
        private static double CalculateLinearSegmentArea(Point2D a, Point2D b)
        {
            // Площадь = 0.5 * (x1*y2 - x2*y1)
            // Для последовательных точек формула Гаусса суммирует все сегменты
            return 0.5 * (a.X * b.Y - b.X * a.Y);
        }

        /// <summary>
        /// Returns this arc's share of 0.5∮(x dy − y dx). It uses x = Cx + r·cosθ and y = Cy +
        /// r·sinθ, integrated from angle1 over sweepAngle. Example: a unit circle at the origin,
        /// counter-clockwise from (1,0) to (0,1), gives 0.5·π/2 ≈ 0.785. The chord would give 0.5.
        /// </summary>
        private static double CalculateArcArea(ArcLine arc, Point2D a, Point2D b)
        {
            var C = arc.GetCircleCenter();
            double r = arc.GetRadius();

            // Углы начала и конца дуги относительно центра
            double angle1 = Atan2Norm(a, C);
            double angle2 = Atan2Norm(b, C);

            // Определяем направление дуги (CCW или CW)
            bool isCCW = IsArcCCW(arc, a, b);

            // Вычисляем угловой охват дуги
            double sweepAngle = NormalizeAngleDifference(angle2 - angle1);

            // The raw difference lies in (−π, π], so an arc longer than half a turn needs a full
            // turn added or removed. Example: a 270° counter-clockwise arc gives −90°, then +360°
            // yields 270°.
            if (isCCW && sweepAngle < 0)
                sweepAngle += 2 * Math.PI;
            if (!isCCW && sweepAngle > 0)
                sweepAngle -= 2 * Math.PI;

            // Площадь сектора: пропорциональна радиусу в квадрате и углу
            double areaSector = r * r * sweepAngle;

            // Это вычисление в полярных координатах и интегрировании вдоль дуги
            double termTrapezoid1 = r * C.X * (Math.Sin(angle2) - Math.Sin(angle1));
            double termTrapezoid2 = -r * C.Y * (Math.Cos(angle2) - Math.Cos(angle1));
            return 0.5 * (termTrapezoid1 + termTrapezoid2 + areaSector);
        }

        /// <summary>
        /// True when OnArcPoint lies on the counter-clockwise sweep from a to b. The result depends
        /// on the order a, b are passed, so a half-edge traced against the arc's own direction gets
        /// the opposite answer. Example: a at 0°, b at 90°, OnArcPoint at 45° gives true.
        /// OnArcPoint at 180° gives false.
        /// </summary>
        private static bool IsArcCCW(ArcLine arc, Point2D a, Point2D b)
        {
            var C = arc.GetCircleCenter();

            double startingAngle = NormalizeAngle(Atan2Norm(a, C));
            double endingAngle = NormalizeAngle(Atan2Norm(b, C));
            double onArcAngle = NormalizeAngle(Atan2Norm(arc.OnArcPoint, C));

            // Вычисляем угловое расстояние от начала к точке на дуге
            double arcAngleFromStart = onArcAngle - startingAngle;
            if (arcAngleFromStart < 0) arcAngleFromStart += 2 * Math.PI;

            // Вычисляем полный угловой охват дуги
            double arcSweep = endingAngle - startingAngle;
            if (arcSweep < 0) arcSweep += 2 * Math.PI;

            // Если точка на дуге находится ближе к началу при измерении в положительном направлении,
            // это означает, что дуга движется против часовой стрелки
            return arcAngleFromStart <= arcSweep + 1e-12;
        }
        /// <summary>
        /// Sums each half-edge's contribution, using the exact arc term for arcs. Owners that are
        /// neither DirectLine nor ArcLine, and null owners, add nothing.
        /// </summary>
        private static double CalcAreaPolygon(List<HalfEdge> ring, List<Vertex> V)
        {
            // --- final area ---
            double area = 0.0;

            foreach (var half in ring)
            {
                var from = V[half.FromId].P;
                var to = V[half.ToId].P;

                switch (half.Owner)
                {
                    // прямая линия
                    case DirectLine _:
                        // A = (1/2) * (x1*y2 - x2*y1)
                        area += CalculateLinearSegmentArea(from, to);
                        break;
                    // дуга
                    case ArcLine arc:
                        // Более точное вычисление для дуги через интегрирование вдоль дуги
                        area += CalculateArcArea(arc, from, to);
                        break;
                }

            }

            return area;
        }

        /// <summary>
        /// Нормализует разность углов в диапазон [-π, π].
        /// </summary>
        internal static double NormalizeAngleDifference(double angle)
        {
            // The result lies in (−π, π]: −π maps to π, and 3π/2 maps to −π/2. The loops handle
            // inputs several turns out.
            while (angle <= -Math.PI)
                angle += 2 * Math.PI;

            while (angle > Math.PI)
                angle -= 2 * Math.PI;

            return angle;
        }

        /// <summary>
        /// Нормализует угол в диапазон [0, 2π].
        /// </summary>
        internal static double NormalizeAngle(double angle)
        {
            // The result lies in [0, 2π), so exactly 2π maps to 0.
            while (angle < 0)
                angle += 2 * Math.PI;

            while (angle >= 2 * Math.PI)
                angle -= 2 * Math.PI;

            return angle;
        }

        /// <summary>
        /// Angle of a seen from centre b, in (−π, π].
        /// </summary>
        private static double Atan2Norm(Point2D a, Point2D b)
        {
            return Math.Atan2(a.Y - b.Y, a.X - b.X);
        }

        /// <summary>
        /// Находит внутренние контуры, их линии и точки внутри контуров.
        /// </summary>
        public static InnerContoursResult GetContoursParameters(
            IEnumerable<BaseLine> lines,
            double pointTol = 0.01,
            double minArea = 0.0001)
        {
            var inputLines = (lines?.ToList()) ?? [];
            ILog logService = LogSrv.Instance;
            logService.Debug($"GetContoursParameters called  - lines.Count: {inputLines.Count}, tol: {pointTol}, min area: {minArea}");


            if (inputLines.Count == 0)
            {
                LogSrv.Instance.Warn("GetContoursParameters called with empty lines collection — returning empty result.");
                return new();
            }

            // Build vertices and undirected edges from geometry (using existing ShellFinderHelprers)
            var (V, E) = ShellFinderHelprers.BuildVerticesAndEdges(inputLines, pointTol);

            // Удаляем бриджи
            var filteredE = RemoveBridges(V, E);

            // Build half-edges for DCEL traversal
            var H = ShellFinderHelprers.BuildHalfEdges(V, filteredE);

            var contours = new List<Contour>(); // - каркас контура; - список линий BaseLine; - площадь контура;
            var visitedHalfEdges = new HashSet<HalfEdge>();
            // Bridges, dangling lines included, were dropped above, so no face walks a line out
            // and back. Every traced half-edge joins the visited set, so each face is collected
            // once.
            foreach (var half in H)
            {
                if (visitedHalfEdges.Contains(half)) continue;
                // Обход одного полигона
                var ring = new List<HalfEdge>();
                var current = half;
                // Обход одного face-а (контура) по half-edges, перекрывающих грань с наружной стороны 
                do
                {
                    visitedHalfEdges.Add(current);
                    ring.Add(current);

                    var next = ShellFinderHelprers.NextCW(V, current);
                    // A missing link leaves an open ring. It is still scored and stored.
                    if (next == null) break;

                    current = next;
                } while (!ReferenceEquals(current, ring[0]) && ring.Count < 200000);

                // Собираем вершины контура
                var pts = new List<Point2D> { V[ring[0].FromId].P }; // Добавляем стартовую точку face

                // An arc adds its OnArcPoint between its endpoints, so Vertices approximates it
                // with two chords. Area uses the exact arc formula instead.
                foreach (var e in ring)
                {
                    if (e.Owner is ArcLine arc)
                    {
                        pts.Add(arc.OnArcPoint);
                    }
                    pts.Add(V[e.ToId].P); // Добавляем конечную точку ребра
                }

                var A = CalcAreaPolygon(ring, V);

                // добавляем линии в каждый контур
                var edges = ring.Select(e => e.Owner).Where(o => o != null).Distinct().ToList();

                contours.Add(new Contour() { Vertices = pts, Edges = edges, Area = A });
            }

            // --- выбираем наибольший по площади контур ---

            if (contours.Count == 0)
            {
                LogSrv.Instance.Warn("GetMaxAreaContourParameters: не найдено ни одного контура.");
                return new();
            }

            var max = contours.OrderByDescending(f => Math.Abs(f.Area)).First();

            // --- оставляем только внутренние контура (отрицательная площадь и большая минимальной пл-ди) ---

            var innerContours = contours.Where(f => f.Area < 0 && Math.Abs(f.Area) >= minArea).ToList();

            if (innerContours.Count == 0)
            {
                LogSrv.Instance.Debug($"GetMaxAreaContourParameters: не внутренних контуров.");
            }

            // --- убираем выступающие линии ---

            foreach (var inner in innerContours)
            {
                // выступающие линии
                while (inner.Edges.Any(x => x.GetFreePoints(inner.Edges).Count > 0))
                {
                    // Dropping an edge can free an endpoint of its neighbour, so the loop repeats
                    // until no edge reports free points. Each pass removes at least one edge, so
                    // it ends.
                    inner.Edges = inner.Edges.Where(x => x.GetFreePoints(inner.Edges).Count == 0).ToList();
                    
                }
            }

            // A wall shared by two contours appears once.
            var lns = innerContours.SelectMany(c => c.Edges).Distinct().ToList();

            // --- ищем точки внутри контуров ---
            var points = new List<Point2D>(innerContours.Count);

            var polygonsWithPoint = new List<PolygonWithPoint>();
            var listofremoved = new List<Point2D>();

            foreach (var contour in innerContours)
            {
                var interiorPoint = FindInteriorPoint(contour.Vertices, pointTol);

                // Equal interior points of different contours are kept once in points.
                if (!points.Any(x => x.IsEqualTo(interiorPoint))) points.Add(interiorPoint);

                var polyPoint = new PolygonWithPoint(contour.Vertices, interiorPoint);

                polygonsWithPoint.Add(polyPoint);  
            }

            // Разруливание точек
            listofremoved = PolygonPointResolver.ResolvePointConflicts(polygonsWithPoint, pointTol);
            logService.Debug($"GetContoursParameters produced {innerContours.Count} countours, {listofremoved.Count} points and {lns.Count} lines.");

            return new()
            {
                Lines = lns,
                Points = listofremoved,
                Contours = [.. innerContours]
            };
        }


        /// <summary>
        /// Удаляет бриджи.
        /// </summary>
        /// <param name="V">Список вершин</param>
        /// <param name="E">Список ребер</param>
        private static List<(int a, int b, BaseLine owner)> RemoveBridges(List<Vertex> V, List<(int a, int b, BaseLine owner)> E)
        {
            // Tarjan bridge search. The parent is tracked by edge id rather than vertex, so a
            // second line between the same two vertices acts as a back edge and is not a bridge.
            // Example: triangle 0-1-2 plus edge 2-3 gives low[3] = 3 > disc[2] = 2, so 2-3 is a
            // bridge.
            int n = V.Count;

            // стандартные массивы для Tarjan
            int[] disc = Enumerable.Repeat(-1, n).ToArray();
            int[] low = new int[n];
            int time = 0;

            // adjacency with edge indices
            var adj = new List<int>[n];
            for (int i = 0; i < n; i++) adj[i] = [];
            (int a, int b, BaseLine)[] edges = E.ToArray();
            for (int id = 0; id < edges.Length; id++)
            {
                var (a, b, _) = edges[id];
                adj[a].Add(id);
                adj[b].Add(id);
            }

            bool[] isBridge = new bool[edges.Length];

            // A simple recursive Tarjan (adapted forided edges)
            void Dfs(int u, int peId)
            {
                disc[u] = low[u] = time++;
                foreach (int eid in adj[u])
                {
                    if (eid == peId) continue;
                    var (a, b, owner) = edges[eid];
                    int v = (a == u) ? b : a;
                    if (disc[v] == -1)
                    {
                        Dfs(v, eid);
                        low[u] = Math.Min(low[u], low[v]);
                        if (low[v] > disc[u]) isBridge[eid] = true;
                    }
                    else
                    {
                        low[u] = Math.Min(low[u], disc[v]);
                    }
                }
            }

            // Starts a search from every unvisited vertex so disconnected parts are covered.
            for (int i = 0; i < n; i++) if (disc[i] == -1) Dfs(i, -1);

            var newE = new List<(int a, int b, BaseLine owner)>(E.Count);
            // Remaining edges keep their input order.
            for (int i = 0; i < edges.Length; i++) if (!isBridge[i]) newE.Add(edges[i]);
            return newE;
        }


        /// <summary>
        /// Метод находит внутреннюю точку полигона.
        /// </summary>
        public static Point2D FindInteriorPoint(List<Point2D> poly, double tol)
        {
            // Вычисление центройда полигона
            Point2D centroid = ComputeCentroid(poly);
            if (IsPointInside(centroid, poly, tol * 0.1))
                return centroid;

            // Определение ориентации полигона (CCW или CW)
            bool isCCW = GetSignedArea(poly) > 0;

            // Поиск самого короткого ребра длиной больше допуска
            double maxEdge = double.PositiveInfinity;
            int maxEdgeIdx = 0;
            int polyLen = poly.Count;
            // Picks the shortest edge longer than tol, despite the name maxEdge. poly is expected
            // to repeat its first point at the end.
            for (int i = 0; i + 1 < polyLen; i++)
            {
                Point2D a = poly[i];
                Point2D b = poly[i + 1];
                double dx = b.X - a.X;
                double dy = b.Y - a.Y;
                double len = Math.Sqrt(dx * dx + dy * dy);

                if (len < maxEdge && len > tol)
                {
                    maxEdge = len;
                    maxEdgeIdx = i;
                }
            }

            // No edge exceeded tol. Edge 0 is used, and being shorter than tol, returns its start.
            if (!maxEdge.IsFinite())
                maxEdge = 1.0;

            // Вычисление par-а буфера и нормали для этого ребра
            Point2D edgeStart = poly[maxEdgeIdx];
            Point2D edgeEnd = poly[maxEdgeIdx + 1];

            double edgeDX = edgeEnd.X - edgeStart.X;
            double edgeDY = edgeEnd.Y - edgeStart.Y;
            double edgeMag = Math.Sqrt(edgeDX * edgeDX + edgeDY * edgeDY);

            if (edgeMag < tol)
                return edgeStart;

            // Нормализация
            edgeDX /= edgeMag;
            edgeDY /= edgeMag;

            // Внутренняя нормаль (перпендикуляр, указывающий внутрь)
            double normalX = isCCW ? -edgeDY : edgeDY;
            double normalY = isCCW ? edgeDX : -edgeDX;

            // Средняя точка ребра
            var edgeMidpoint = new Point2D(
                (edgeStart.X + edgeEnd.X) * 0.5,
                (edgeStart.Y + edgeEnd.Y) * 0.5);

            // Смещение вглубь по нормали
            double offsetAmount = Math.Max(tol * 10, maxEdge * 0.001);

            // Ten halvings take the last try down to 1/512 of the first offset, e.g. about 0.0002
            // from 0.1.
            for (int attempts = 0; attempts < 10; attempts++)
            {
                var testPoint = new Point2D(
                    edgeMidpoint.X + normalX * offsetAmount,
                    edgeMidpoint.Y + normalY * offsetAmount);

                if (IsPointInside(testPoint, poly, tol * 0.1))
                    return testPoint;

                // Если не внутри, уменьшаем смещение
                offsetAmount *= 0.5;
            }

            // Fallback: возвращает середину ребра
            return edgeMidpoint;
        }

        /// <summary>
        /// Рассчитывает центроиду замкнутого контура.
        /// </summary>
        private static Point2D ComputeCentroid(List<Point2D> poly)
        {
            // Polygon centroid formula: Cx/(3·A2) equals Cx/(6A). The closing point must be
            // repeated, since there is no wraparound. Example: the unit square gives Cx = 3, A2 =
            // 2, x = 0.5.
            double A2 = 0, Cx = 0, Cy = 0;


            for (int i = 0; i + 1 < poly.Count; i++)
            {
                double cross = poly[i].X * poly[i + 1].Y - poly[i + 1].X * poly[i].Y;
                A2 += cross;
                Cx += (poly[i].X + poly[i + 1].X) * cross;
                Cy += (poly[i].Y + poly[i + 1].Y) * cross;
            }
            double A = 0.5 * A2;

            // Zero area would divide by zero, so the first vertex is returned.
            if (Math.Abs(A) < 1e-12)
            {
                // линейно коллинеарны точки – вернуть первую точку
                return poly[0];
            }
            return new Point2D(Cx / (3 * A2), Cy / (3 * A2));
        }

        /// <summary>
        /// Вычисляет знаковую площадь полигона.
        /// </summary>
        private static double GetSignedArea(List<Point2D> poly)
        {
            double A2 = 0;
            for (int i = 0; i + 1 < poly.Count; i++)
                A2 += poly[i].X * poly[i + 1].Y - poly[i + 1].X * poly[i].Y;
            return 0.5 * A2;

        }

        /// <summary>
        /// Проверяет, находится ли точка внутри или на границе полигона
        /// </summary>
        private static bool IsPointInside(Point2D p, List<Point2D> poly, double tol = 1e-9)
        {
            // 1) Проверка для линии (сегменты)
            int n = poly.Count;
            // cross is the distance times the segment length, so tol bounds that product, not a
            // plain distance.
            for (int i = 0; i + 1 < poly.Count; i++)
            {
                Point2D a = poly[i];
                Point2D b = poly[i + 1];
                double abx = b.X - a.X;
                double aby = b.Y - a.Y;
                double apx = p.X - a.X;
                double apy = p.Y - a.Y;
                // проверяем коллинеарность
                double cross = abx * apy - aby * apx;
                double lenSq = abx * abx + aby * aby;
                double t = lenSq > 0 ? (abx * apx + aby * apy) / lenSq : 0;
                if (Math.Abs(cross) <= tol && t >= -tol && t <= 1 + tol)
                    return true; // находится на контуре (с учётом погрешности)
            }

            // 2) Ray casting (горизонтальный луч вправо)
            bool inside = false;
            // j starts at the last point, so the closing edge is included. Horizontal edges fail
            // the strict Y test, so their zero-height division is never reached.
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                Point2D pi = poly[i];
                Point2D pj = poly[j];
                bool intersects = ((pi.Y > p.Y) != (pj.Y > p.Y)) &&
                    (p.X < (pj.X - pi.X) * (p.Y - pi.Y) / (pj.Y - pi.Y + 0.0) + pi.X);
                if (intersects) inside = !inside;
            }
            return inside;
        }

        /// <summary>
        /// Проверяет, является ли число конечным (не Infinity и не NaN)
        /// </summary>
        public static bool IsFinite(this double value)
        {
            // Extension form so that maxEdge.IsFinite() reads naturally. Same result as
            // double.IsFinite.
            return !double.IsInfinity(value) && !double.IsNaN(value);
        }
    }
}
