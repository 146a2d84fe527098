using System;
using System.Collections.Generic;
using FENLARIA.SL;
using FENLARIA.BL.AutoBoundary;
using Autodesk.Revit.DB;

namespace FENLARIA.BL.AutoBoundary
{
    /// <summary>
    /// [RU] Контур 
    /// 
    /// [EN] Path
    /// 
    /// [UZ] Kontur
    /// </summary>
    public sealed class Contour
    {
        /// <summary>
        /// [RU] Вершины контура
        /// 
        /// [EN] Vertices of the path
        /// 
        /// [UZ] Kontur cho‘qqilari
        /// </summary>
        public List<Point2D> Vertices { get; set; } = new List<Point2D>();

        /// <summary>
        /// [RU] Линии контура
        /// 
        /// [EN] Lines of the path
        /// 
        /// [UZ] Kontur chiziqlari
        /// </summary>
        public List<BaseLine> Edges { get; set; } = new List<BaseLine>();

        /// <summary>
        /// [RU] Площадь контура 
        /// 
        /// [EN] Square of paths
        /// 
        /// [UZ] Kontur maydoni
        /// </summary>
        public double Area { get; set; }
    }



    /// <summary>
    /// [RU] Результаты внутренних контуров
    /// 
    /// [EN] Inner loop results.
    /// 
    /// [UZ] Ichki kontur natijalari
    /// </summary>
    public sealed class InnerContoursResult
    {
        public List<BaseLine> Lines { get; set; } = new List<BaseLine>();
        public List<Point2D> Points { get; set; } = new List<Point2D>();
        public List<Contour> Contours { get; set; } = new List<Contour>();
    }



    // ==============================
    // === ВЕРШИНЫ С ОБЪЕДИНЕНИЕМ ===

    /// <summary>
    /// [RU] Вершина графа 
    /// 
    /// [EN] Vertex of the graph
    /// 
    /// [UZ] Grafning cho‘qqisi
    /// </summary>
    public sealed class Vertex
    {
        /// <summary>
        /// Id equals the vertex's position in the list from BuildVerticesAndEdges, and the
        /// half-edge code indexes that list by FromId and ToId.
        /// </summary>
        public int Id;
        public Point2D P;
        /// <summary>
        /// Out is sorted by descending Angle in BuildHalfEdges, and NextCW relies on that order.
        /// </summary>
        public List<HalfEdge> Out = new List<HalfEdge>();
    }

    /// <summary>
    /// [RU] Полуребро 
    /// 
    /// [EN] Semi-ribbed
    /// 
    /// [UZ] Yarim qovurg‘a
    /// </summary>
    public sealed class HalfEdge
    {
        public int FromId;
        public int ToId;
        public HalfEdge Twin;
        public double Angle;
        public bool Used;
        public BaseLine Owner;
    }

    /// <summary>
    /// [RU] Объединение контуров
    /// 
    /// [EN] Merge paths
    /// 
    /// [UZ] Konturlarni birlashtirish
    /// </summary>
    public static class ShellFinderHelprers
    {
        /// <summary>
        /// [RU] Построить вершины и рёбра на основе линий, соединить близкие вершины
        /// 
        /// [EN] Construct vertices and edges based on the lines, connect close vertices
        /// 
        /// [UZ] Chiziqlar asosida tepalar va qirralarni yaratish, yaqin uchlarni bog'lash
        /// </summary>
        public static (List<Vertex> V, List<(int a, int b, BaseLine line)> E) BuildVerticesAndEdges(IEnumerable<BaseLine> lines, double tol)
        {
            // [RU] список вершин
            // [EN] list of vertices
            // [UZ] cho‘qqilar ro‘yxati
            var verts = new List<Vertex>();

            // [RU] индекс для быстрой проверки близости
            // [EN] index for quick proximity check
            // [UZ] yaqinlikni tez tekshirish uchun indeks
            var index = new List<Point2D>();



            // [RU] функция: найти или создать вершину рядом с точкой
            // [EN] function: find or create a peak near the point
            // [UZ] funksiya: nuqta yaqinidagi cho‘qqini topish yoki yaratish
            int VertexId(Point2D p)
            {
                // The first stored point within tol wins, and only new points are stored, so
                // snapping depends on order. With tol 0.01, points (0,0), (0.008,0) and (0.016,0)
                // give two vertices, because the third is 0.016 from the only stored point.
                for (int i = 0; i < index.Count; i++)
                {
                    if (index[i].GetDistanceTo(p) <= tol)  // if within tolerance / если в пределах допуска
                        return i;  // return the existing vertex / вернуть существующую вершину
                }

                index.Add(p);                          // add new point to index / добавить новую точку в индекс
                verts.Add(new Vertex { Id = index.Count - 1, P = p });  // add new vertex / добавить новую вершину
                return index.Count - 1;                    // return the ID of the new vertex
            }



            var E = new List<(int, int, BaseLine)>();  // list of edges / список рёбер


            // [RU] для каждой линии создаём рёбра между вершинами
            // [EN] for each line we create edges between vertices
            // [UZ] har bir chiziq uchun vertices orasida qirralarni yaratamiz
            foreach (var raw in lines)
            {
                // [RU] если это прямая линия
                // [EN] if it's a straight line
                // [UZ] agar bu to‘g‘ri chiziq bo‘lsa
                if (raw is DirectLine s)
                {
                    // A line shorter than tol snaps both ends to one vertex and is dropped. Lines
                    // with the same endpoints are all kept as parallel edges, and types other than
                    // DirectLine and ArcLine are skipped.
                    int a = VertexId(s.StartPoint);  // find start vertex / найти начальную вершину
                    int b = VertexId(s.EndPoint);   // find end vertex / найти конечную вершину

                    // [RU] если вершины разные
                    // [EN] if peaks are different
                    // [UZ] agar cho'qqilar xilma-xil bo'lsa
                    if (a != b)
                        E.Add((a, b, s));  // add the edge / добавить ребро
                }
                // [RU] если это дуга
                // [EN] if it is an arc
                // [UZ] agar bu yoy bo‘lsa
                else if (raw is ArcLine arc)
                {
                    int a = VertexId(arc.StartPoint);  // find start vertex / найти начальную вершину
                    int b = VertexId(arc.EndPoint);   // find end vertex / найти конечную вершину

                    // [RU] если вершины разные
                    // [EN] if peaks are different
                    // [UZ] agar cho'qqilar xilma-xil bo'lsa
                    if (a != b)
                        E.Add((a, b, arc));  // add the edge / добавить ребро
                }
            }

            return (verts, E);  // return the vertices and edges
        }


        /// <summary>
        /// [RU] Построение полурёбер (twin edges) и сортировка по углу
        /// 
        /// [EN] Construction of semi-edges (twin edges) and sorting by angle
        /// 
        /// [UZ] Yarim chekkalar (twin edges) ni qurish va burchak bo'yicha tartiblash
        /// </summary>
        public static List<HalfEdge> BuildHalfEdges(List<Vertex> V, List<(int a, int b, BaseLine line)> E)
        {
            var all = new List<HalfEdge>();  // list of all half-edges / все полурёбра

            // [RU] для каждой пары рёбер создаём два полу-рёбра
            // [EN] for each pair of ribs we create two half-ribs
            // [UZ] har bir juft qirralar uchun ikkita yarim qovurg'a yaratamiz
            foreach (var (a, b, line) in E)
            {
                // [RU] создаём два полу-ребра (twin edges)
                // [EN] create two half-edges (twin edges)
                // [UZ] ikkita yarim qovurg'a (twin edges) yaratish 
                var h1 = new HalfEdge { FromId = a, ToId = b, Owner = line };
                var h2 = new HalfEdge { FromId = b, ToId = a, Owner = line };
                h1.Twin = h2; h2.Twin = h1;  // устанавливаем twin-рёбра

                // [RU] вычисляем угол наклона для линии
                // [EN] calculate the angle of inclination for a line
                // [UZ] chiziq uchun og'ish burchagini hisoblang
                if (line is DirectLine)
                {
                    // Angles use the snapped vertex positions, not the line's own endpoints; the
                    // reverse half differs by π.
                    h1.Angle = Math.Atan2(V[b].P.Y - V[a].P.Y, V[b].P.X - V[a].P.X);  // calculate angle / вычислить угол
                    h2.Angle = Math.Atan2(V[a].P.Y - V[b].P.Y, V[a].P.X - V[b].P.X);  // reverse angle / обратный угол
                }
                else if (line is ArcLine arc)
                {
                    // [RU] для дуги углы считаются с учётом направления
                    // [EN] for the arc angles are calculated with direction
                    // [UZ] yoy uchun burchaklar yo‘nalish hisobga olgan holda hisoblanadi
                    bool cwAtoB = IsCWArcOrientation(arc, V[a].P, V[b].P);
                    // IsCWArcOrientation(arc, A, B) is true when OnArcPoint lies in the
                    // counterclockwise sweep from A to B, and ArcTangentAtEnd with true turns the
                    // radius 90 degrees counterclockwise, so the tangent points along the arc away
                    // from A. Example: center (0,0), A (1,0), B (0,1) and on-arc point
                    // (0.707,0.707) give true and tangent (0,1).
                    var (tx1, ty1) = ArcTangentAtEnd(arc, V[a].P, cwAtoB);
                    double angle1 = Math.Atan2(ty1, tx1);
                    // The ±1e-7 shift keeps an arc from sharing an angle with a straight edge
                    // leaving along its tangent, so the sort and the 1e-12 test in NextCW can tell
                    // them apart.
                    h1.Angle = angle1 + (cwAtoB ? +1e-7 : -1e-7);  // small offset for arc

                    bool cwBtoA = IsCWArcOrientation(arc, V[b].P, V[a].P);
                    var (tx2, ty2) = ArcTangentAtEnd(arc, V[b].P, cwBtoA);
                    double angle2 = Math.Atan2(ty2, tx2);
                    h2.Angle = angle2 + (cwBtoA ? +1e-7 : -1e-7);  // small offset for arc
                }

                // [RU] добавляем полу-рёбра в исходные вершины
                // [EN] add half-edges to the original vertices
                // [UZ] yarim qovurg'alarni asl cho'qqilarga qo'shing
                V[a].Out.Add(h1);
                V[b].Out.Add(h2);

                all.Add(h1); all.Add(h2);  // add the half-edges to the list of all half-edges / добавить полурёбра в список всех полурёбер
            }

            // [RU] сортируем исходящие рёбра для каждой вершины по убыванию угла
            // [EN] sort outgoing edges for each vertex by descending angle
            // [UZ] har bir cho‘qqi uchun chiquvchi qirralarni burchak kamayishi bo‘yicha saralang
            foreach (var v in V)
            {
                // List.Sort is not stable, so half-edges with equal angles can end up in any
                // order.
                v.Out.Sort(delegate (HalfEdge e1, HalfEdge e2)
                {
                    return CompareAfterFirstHigher(e1.Angle, e2.Angle);
                });
            }

            return all;  // return the list of all half-rebers / возвращаем список всех полурёбер
        }

        /// <summary>
        /// Sorts in descending order with NaN and infinities last; two bad values compare as 0,
        /// keeping the order consistent. Example: {0.5, NaN, 2.0, -1.0} sorts to 2.0, 0.5, -1.0,
        /// NaN.
        /// </summary>
        private static int CompareAfterFirstHigher(double a, double b)
        {
            bool aBad = double.IsNaN(a) || double.IsInfinity(a);
            bool bBad = double.IsNaN(b) || double.IsInfinity(b);

            if (aBad && bBad)
                return 0;

            if (aBad)
                return 1;

            if (bBad)
                return -1;

            return -a.CompareTo(b);
        }


        // ======================
        // === ОБХОД ТУДА-СЮДА ==
        // ======================

        /// <summary>
        /// [RU] Нахождение следующего ребра по часовой стрелке
        /// 
        /// [EN] Finding the next edge in a clockwise direction
        /// 
        /// [UZ] Soat yo'nalishi bo'yicha keyingi qirrani topish
        /// </summary>
        public static HalfEdge NextCW(List<Vertex> V, HalfEdge eIn)
        {
            // [RU] исходящие рёбра из вершины в eIn.ToId
            // [EN] outgoing edges from the top to eIn.ToId
            // [UZ] eIn.ToId ga yuqori qismdan chiquvchi qirralar
            var outList = V[eIn.ToId].Out;
            if (outList == null || outList.Count == 0) return null;

            int index = outList.FindIndex(delegate (HalfEdge h)
            {
                return ReferenceEquals(h, eIn.Twin);
            });

            // Null when the twin of eIn is not in the Out list of its end vertex.
            if (index < 0) return null;

            double overA = outList[index].Angle;

            // Stepping to index - 1 moves to the next higher angle, wrapping from the highest to
            // the lowest. Example: Out angles [π/2, 0, -π/2] with the twin at 0 give π/2; with the
            // twin at π/2 the step wraps to -π/2.
            int j = (index - 1 + outList.Count) % outList.Count;
            for (int k = 0; k < outList.Count; k++)
            {
                var cand = outList[j];
                // Edges at the same angle as the twin, such as duplicate lines, are skipped. The
                // twin itself is visited last and skipped too, so a vertex whose only edge is the
                // twin returns null rather than turning back.
                if (Math.Abs(cand.Angle - overA) > 1e-12)
                    return cand;  // return the next edge / вернуть следующее ребро

                j = (j - 1 + outList.Count) % outList.Count;
            }

            return null;
        }

        // ==================
        // === УТИЛИТЫ ===
        // ==================

        /// <summary>
        /// [RU] Возвращает касательную дуги на конце концевой точки
        /// 
        /// [EN] Returns the arc tangent at the end endpoint
        /// 
        /// [UZ] Yoyning uchiga tangensni qaytaradi
        /// </summary>
        internal static (double, double) ArcTangentAtEnd(ArcLine arc, Point2D endP, bool cw)
        {
            var cc = arc.GetCircleCenter();  // circle center / центр окружности

            // For cw true the result is (-vy, vx), the radius turned 90 degrees counterclockwise;
            // false gives the opposite. The vector is not normalized, and only its direction is
            // used through Atan2.
            double vx = endP.X - cc.X;  // vector from center to point / вектор от центра до точки
            double vy = endP.Y - cc.Y;


            // [RU] для CW и CCW разные направления касательной
            // [EN] for CW and CCW different directions of tangency
            // [UZ] CW va CCW teginish uchun turli yo'nalishlar
            return cw ? (-vy, vx) : (vy, -vx);  // return tangent / вернуть касательную
        }


        /// <summary>
        /// [RU] Приводит угол к диапазону [0, 2π)
        /// 
        /// [EN] Converts an angle to the range [0, 2π)
        /// 
        /// [UZ] Burchakni [0, 2π) oralig'iga keltiradi
        /// </summary>
        internal static double NormalizeAngle(double a)
        {
            while (a < 0) a += 2 * Math.PI;  // normalize angle / нормализация угла
            while (a >= 2 * Math.PI) a -= 2 * Math.PI;  // normalize angle / нормализация угла
            // Example: -π/2 becomes 3π/2, and 2π becomes 0.
            return a;  // return normalized angle / вернуть нормализованный угол
        }


        /// <summary>
        /// [RU] Проверяет направление дуги — по часовой стрелке или нет
        /// 
        /// [EN] Checks the direction of the arc — clockwise or not
        /// 
        /// [UZ] Yoyning yo'nalishini tekshiradi — soat yo'nalishi bo'yicha yoki yo'q
        /// </summary>
        internal static bool IsCWArcOrientation(ArcLine arc, Point2D A, Point2D B)
        {
            var cc = arc.GetCircleCenter();  // circle center / центр окружности


            // [RU] углы для точек A и B относительно центра
            // [EN] angles for points A and B relative to the center
            // [UZ] A va B nuqtalari uchun markazga nisbatan burchaklar
            double aA = NormalizeAngle(Angle(A, cc));
            double aB = NormalizeAngle(Angle(B, cc));
            double aM = NormalizeAngle(Angle(arc.OnArcPoint, cc));


            // [RU] дуга в направлении count-clockwise (по часовой стрелке)
            // [EN] an arc in the direction of count-clockwise (clockwise)
            // [UZ] count-clockwise (soat yo'nalishi bo'yicha) yo'nalishida yoy
            double delta = aB - aA; if (delta < 0) delta += 2 * Math.PI;
            double deltaM = aM - aA; if (deltaM < 0) deltaM += 2 * Math.PI;
            // True when the on-arc point lies within the counterclockwise sweep from A to B, with
            // 1e-12 slack so a point exactly at B still counts. Example: A at 0, B at π/2 and M at
            // π/4 give π/4 ≤ π/2, true.
            return deltaM <= delta + 1e-12;  // return whether arc is CW / вернуть, является ли дуга по часовой стрелке
        }


        /// <summary>
        /// [RU] Возвращает угол между точкой и центром окружности
        /// 
        /// [EN] Returns the angle between the point and the center of the circle
        /// 
        /// [UZ] Nuqta va aylana markazi orasidagi burchakni qaytaradi
        /// </summary>
        private static double Angle(Point2D p, Point2D c)
        {
            return Math.Atan2(p.Y - c.Y, p.X - c.X);  // calculate angle / вычислить угол
        }
    }
}
