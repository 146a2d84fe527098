using System;
using System.Collections.Generic;
using FENLARIA.SL;

namespace FENLARIA.BL.AutoBoundary;

/// <summary>
/// Решает коллизии: точка полигона внутри другого полигона — перемещаем точку на ближайшую границу.
/// Итеративный алгоритм: повторяем, пока есть пересечения или не достигнут лимит итераций.
/// Видимость с точкой внутреннего полигона не проверяем — только позиция точки наружной границы.
/// </summary>
public static class PolygonPointResolver
{
    /// <summary>
    /// Разрешает коллизии, где точка одного полигона находится внутри другого.
    /// Итеративно перемещает такие точки на границу наружного полигона.
    /// </summary>
    /// <param name="items">Список пар (Полигон, Точка). Порядок неважен.</param>
    /// <param name="eps">Допуск на границу (мм).</param>
    /// <param name="maxIterations">Максимум итераций (защита от зацикливания).</param>
    /// <returns>Список точек в том же порядке, что и <paramref name="items"/>.</returns>
    /// <exception cref="ArgumentNullException">items равен null.</exception>
    /// <exception cref="ArgumentException">Некорректные данные в items.</exception>
    /// <exception cref="InvalidOperationException">Ошибки валидации геометрии.</exception>
    public static List<Point2D> ResolvePointConflicts(
        List<PolygonWithPoint> items,
        double eps,
        int maxIterations = 32)
    {
        if (items == null)
        {
            LogSrv.Instance.Warn("ResolvePointConflicts: items == null");
            throw new ArgumentNullException(nameof(items));
        }

        int n = items.Count;
        LogSrv.Instance.Debug($"ResolvePointConflicts: начало, полигонов={n}, eps={eps}, maxIterations={maxIterations}");

        // Валидация входных данных
        for (int k = 0; k < n; k++)
        {
            var item = items[k];
            if (item == null)
            {
                throw new ArgumentException($"Элемент {k} равен null", nameof(items));
            }
            if (item.Polygon == null)
            {
                throw new ArgumentException($"У элемента {k} свойство Polygon равно null", nameof(items));
            }
            if (item.Point == null)
            {
                throw new ArgumentException($"У элемента {k} свойство Point равно null", nameof(items));
            }
        }

        // Тривиальные случаи — геометрия уже корректна
        if (n <= 1)
        {
            var unchanged = new List<Point2D>(n);
            foreach (var item in items)
                unchanged.Add(item.Point);
            return unchanged;
        }

        // ========== ФАЗА 1: Построение матрицы включений ==========

        var contains = new bool[n, n];
        for (int i = 0; i < n; i++)
        {
            for (int j = 0; j < n; j++)
            {
                // The diagonal stays false, so a polygon is never compared with itself.
                if (i == j) continue;
                var itemI = items[i];
                if (itemI == null)
                {
                    throw new ArgumentNullException(nameof(items), $"items[{i}] равен null");
                }
                var itemJ = items[j];
                if (itemJ == null)
                {
                    throw new ArgumentNullException(nameof(items), $"items[{j}] равен null");
                }
                var pwpI = itemI;
                var pwpJ = itemJ;
                
                if (pwpI.Polygon == null || pwpJ.Polygon == null)
                {
                    throw new InvalidOperationException("Полигон стал null во время обработки");
                }
                
                // contains[i, j] is true when polygon i lies inside polygon j. Polygons are never
                // changed, so the matrix stays valid through every pass.
                contains[i, j] = IsPolygonInsidePolygon(pwpI.Polygon, pwpJ.Polygon, eps);
            }
        }

        // ========== ФАЗА 2: Итеративное разрешение ==========

        int iteration;
        for (iteration = 0; iteration < maxIterations; iteration++)
        {
            bool madeChanges = false;
            LogSrv.Instance.Debug($"ResolvePointConflicts: итерация {iteration + 1}/{maxIterations}");

            // Each unordered pair is visited once. Both directions are read from the matrix.
            for (int i = 0; i < n - 1; i++)
            {
                for (int j = i + 1; j < n; j++)
                {
                    bool iInsideJ = contains[i, j];
                    bool jInsideI = contains[j, i];

                    // Polygon i lies inside polygon j, so the point of the enclosing polygon j is
                    // moved out of i.
                    if (iInsideJ && !jInsideI)
                    {
                        // Полигон I внутри J, полигон J не внутри I
                        // Перемещаем точку J (наружного полигона) из полигона I
                        if (MovePointToNearestBoundary(i, j, items, eps))
                        {
                            madeChanges = true;
                        }
                    }
                    else if (jInsideI && !iInsideJ)
                    {
                        // Полигон J внутри I, полигон I не внутри J
                        // Перемещаем точку I (наружного полигона) из полигона J
                        if (MovePointToNearestBoundary(j, i, items, eps))
                        {
                            madeChanges = true;
                        }
                    }
                    else if (MoveMutualPoints(i, j, items, eps))
                    {
                        // Остальные случаи: проверяем обе точки относительно чужих полигонов
                        madeChanges = true;
                    }
                }
            }

            // A move for one pair can put a point into a polygon checked earlier in the pass.
            // Passes repeat until one full pass moves nothing. If the limit is reached, conflicts
            // may remain.
            if (!madeChanges)
            {
                LogSrv.Instance.Debug($"ResolvePointConflicts: коллизии разрешены за {iteration + 1} итераций");
                break;
            }
        }

        // The points are read back from the items after they were changed, in the same order as
        // items.
        var result = new List<Point2D>(n);
        for (int i = 0; i < n; i++)
        {
            var item = items[i];
            if (item == null)
            {
                throw new ArgumentNullException(nameof(items), $"items[{i}] равен null");
            }
            var pwp = item;
            if (pwp.Point == null)
            {
                throw new InvalidOperationException($"Point в позиции {i} стал null");
            }
            result.Add(pwp.Point);
        }

        // After a break this is the zero-based index of the last pass. After the limit it equals
        // maxIterations.
        LogSrv.Instance.Debug($"ResolvePointConflicts: завершено, возвращено точек: {result.Count}, итераций: {iteration}");
        return result;
    }

    /// <summary>
    /// Перегрузка с значением eps по умолчанию 0.01 мм.
    /// </summary>
    public static List<Point2D> ResolvePointConflicts(
        List<PolygonWithPoint> items,
        int maxIterations = 32)
    {
        // eps is in the same units as the point coordinates.
        return ResolvePointConflicts(items, 0.01, maxIterations);
    }

    /// <summary>
    /// Перемещает точку полигона targetIndex (наружного) за пределы полигона sourceIndex (внутреннего),
    /// оставляя её внутри полигона targetIndex.
    /// </summary>
    private static bool MovePointToNearestBoundary(
        int sourceIndex,
        int targetIndex,
        List<PolygonWithPoint> items,
        double eps)
    {
        // Валидация и получение PolygonWithPoint
        var sourceItem = items[sourceIndex];
        if (sourceItem == null)
        {
            throw new ArgumentNullException(nameof(items), $"items[{sourceIndex}] равен null");
        }
        var source = sourceItem;

        var targetItem = items[targetIndex];
        if (targetItem == null)
        {
            throw new ArgumentNullException(nameof(items), $"items[{targetIndex}] равен null");
        }
        var target = targetItem;

        // Валидация полигонов
        var sourcePolygonTemp = source.Polygon;
        if (sourcePolygonTemp == null)
        {
            throw new InvalidOperationException($"sourcePolygon равен null для индекса {sourceIndex}");
        }
        var sourcePolygon = sourcePolygonTemp;

        var targetPolygonTemp = target.Polygon;
        if (targetPolygonTemp == null)
        {
            throw new InvalidOperationException($"targetPolygon равен null для индекса {targetIndex}");
        }
        var targetPolygon = targetPolygonTemp;

        // Валидация точек
        var pointTemp = target.Point;
        if (pointTemp == null)
        {
            throw new InvalidOperationException($"point равен null для индекса {targetIndex}");
        }
        var point = pointTemp;

        // Если точка не внутри внутреннего полигона — ничего делать не нужно
        if (!IsPointInPolygon(point, sourcePolygon, eps))
            return false;

        // Находим допустимое положение между внутренним и наружным полигоном
        var nearest = FindNearestPointOnBoundary(point, sourcePolygon, targetPolygon, eps);
        // The point stays inside the inner polygon. If no other pair changes anything, the loop
        // can stop with this conflict still present.
        if (nearest == null)
        {
            // Не нашли допустимого положения — оставляем точку как есть
            LogSrv.Instance.Debug($"Не удалось переместить точку {targetIndex} — нет допустимого положения");
            return false;
        }

        // The caller's item is changed in place. Later pairs in the same pass see the moved point.
        items[targetIndex].Point = nearest;
        LogSrv.Instance.Debug($"Точка {targetIndex} перемещена на границу");
        return true;
    }

    /// <summary>
    /// Пытается разрешить ситуацию, когда точки полигонов попадают в чужие полигоны.
    /// Двигает обе точки к выходу друг из друга.
    /// </summary>
    private static bool MoveMutualPoints(
        int i,
        int j,
        List<PolygonWithPoint> items,
        double eps)
    {
        bool changed = false;

        // Валидация и получение PolygonWithPoint
        var itemI = items[i];
        if (itemI == null)
        {
            throw new ArgumentNullException(nameof(items), $"items[{i}] равен null");
        }
        var pwpI = itemI;
        
        var itemJ = items[j];
        if (itemJ == null)
        {
            throw new ArgumentNullException(nameof(items), $"items[{j}] равен null");
        }
        var pwpJ = itemJ;

        // Валидация полигонов
        var iPolygonTemp = pwpI.Polygon;
        if (iPolygonTemp == null)
        {
            throw new InvalidOperationException($"iPolygon равен null для индекса {i}");
        }
        var iPolygon = iPolygonTemp;

        var jPolygonTemp = pwpJ.Polygon;
        if (jPolygonTemp == null)
        {
            throw new InvalidOperationException($"jPolygon равен null для индекса {j}");
        }
        var jPolygon = jPolygonTemp;

        // Валидация точек
        var iPointTemp = pwpI.Point;
        if (iPointTemp == null)
        {
            throw new InvalidOperationException($"iPoint равен null для индекса {i}");
        }
        var iPoint = iPointTemp;
        
        var jPointTemp = pwpJ.Point;
        if (jPointTemp == null)
        {
            throw new InvalidOperationException($"jPoint равен null для индекса {j}");
        }
        var jPoint = jPointTemp;

        // Если точка i внутри j — перемещаем её
        if (IsPointInPolygon(iPoint, jPolygon, eps))
        {
            // The point of i is kept inside its own polygon i and moved out of polygon j.
            var nearest = FindNearestPointOnBoundary(iPoint, jPolygon, iPolygon, eps);
            if (nearest != null)
            {
                items[i].Point = nearest;
                changed = true;
            }
        }

        // Если точка j внутри i — перемещаем её
        if (IsPointInPolygon(jPoint, iPolygon, eps))
        {
            var nearest = FindNearestPointOnBoundary(jPoint, iPolygon, jPolygon, eps);
            if (nearest != null)
            {
                items[j].Point = nearest;
                changed = true;
            }
        }

        return changed;
    }

    /// <summary>
    /// Ищет вдоль нескольких направлений от outerPoint точку, такую что:
    /// 1. Она находится вне innerPolygon (вне и вне границы)
    /// 2. Она находится строго внутри outerPolygon
    /// 
    /// Возвращает найденную точку или null, если подходящей нет.
    /// </summary>
    private static Point2D? FindNearestPointOnBoundary(
        Point2D outerPoint,
        IReadOnlyList<Point2D> innerPolygon,
        IReadOnlyList<Point2D> outerPolygon,
        double eps)
    {

        var innerCentroid = ComputeCentroid(innerPolygon);
        var outerCentroid = ComputeCentroid(outerPolygon);
        
        // List order sets the priority. The first direction that yields an acceptable point is
        // returned, which is not always the closest one.
        var directions = new List<Point2D>
        {
            // Выход через центроид внутреннего полигона
            NormalizeOrZero(outerPoint - innerCentroid, eps),
            
            // Выход через центроид внешнего полигона
            NormalizeOrZero(outerPoint - outerCentroid, eps),
            
            // К центроиду внешнего полигона
            NormalizeOrZero(outerCentroid - outerPoint, eps),
            
            // Основные направления
            new Point2D(1, 0),
            new Point2D(0, 1),
            new Point2D(-1, 0),
            new Point2D(0, -1),
        };
        
        const int MaxAttempts = 16;
        int attempts = 0;
        
        foreach (var direction in directions)
        {
            if (attempts >= MaxAttempts) break;
            attempts++;
            
            // Zero vectors from NormalizeOrZero end up here, when the point sits on a centroid,
            // and are skipped.
            if (direction.LengthSquared() < eps * eps) continue;
            
            // Параметр на внутренней границе
            var tInner = ComputeMinPositiveT(outerPoint, direction, innerPolygon, eps);
            if (tInner == null) continue;
            
            // Параметр на внешней границе
            var tOuter = ComputeMinPositiveT(outerPoint, direction, outerPolygon, eps);
            if (tOuter == null) continue;
            
            // Нужно: сначала выходим из внутреннего (tInner), потом из внешнего (tOuter)
            if (tOuter.Value <= tInner.Value + eps) continue;
            
            // Промежуточная точка
            var t = 0.5 * (tInner.Value + tOuter.Value);
            var candidate = outerPoint + direction * t;
            
            // Проверяем, что точка внутри внешнего полигона и снаружи внутреннего
            if (!IsPointInPolygon(candidate, outerPolygon, eps)) continue;
            if (IsPointInPolygon(candidate, innerPolygon, eps)) continue;
            
            return candidate;
        }
        
        return null;
    }

    private static double Dot(Point2D a, Point2D b) => a.X * b.X + a.Y * b.Y;
    private static double Cross(Point2D a, Point2D b) => a.X * b.Y - a.Y * b.X;

    private static Point2D NormalizeOrZero(Point2D v, double eps)
    {
        double len2 = v.LengthSquared();
        // Vectors shorter than eps become zero instead of being scaled up from noise.
        if (len2 < eps * eps) return new Point2D(0, 0);
        double invLen = 1.0 / Math.Sqrt(len2);
        return new Point2D(v.X * invLen, v.Y * invLen);
    }


    /// <summary>
    /// Проверяет, находится ли точка строго внутри полигона (точка на границе считается снаружи).
    /// Использует ray casting.
    /// </summary>
    public static bool IsPointInPolygon(Point2D point, IReadOnlyList<Point2D> polygon, double eps)
    {
        int n = polygon.Count;
        // Fewer than three vertices encloses nothing, so no point is inside.
        if (n < 3) return false;

        // Bounding box
        double minX = polygon[0].X, maxX = polygon[0].X;
        double minY = polygon[0].Y, maxY = polygon[0].Y;
        for (int i = 1; i < n; i++)
        {
            var p = polygon[i];
            if (p.X < minX) minX = p.X;
            if (p.X > maxX) maxX = p.X;
            if (p.Y < minY) minY = p.Y;
            if (p.Y > maxY) maxY = p.Y;
        }

        // Points outside the bounding box widened by eps are rejected before the per-edge work.
        if (point.X < minX - eps || point.X > maxX + eps ||
            point.Y < minY - eps || point.Y > maxY + eps)
            return false;

        // Граничная проверка
        for (int i = 0; i < n; i++)
        {
            var p0 = polygon[i];
            var p1 = polygon[(i + 1) % n];
            // Points within eps of any edge are reported as outside. A point already on the inner
            // boundary is therefore never moved.
            if (IsPointOnSegment(point, p0, p1, eps))
                return false;
        }

        // Ray casting
        bool inside = false;
        for (int i = 0, j = n - 1; i < n; j = i++)
        {
            var pi = polygon[i];
            var pj = polygon[j];

            // Horizontal ray toward +X. The first condition makes the edge span point.Y, so pi.Y
            // differs from pj.Y.
            if (((pi.Y > point.Y) != (pj.Y > point.Y)) &&
                point.X < (pj.X - pi.X) * (point.Y - pi.Y) / (pj.Y - pi.Y + double.Epsilon) + pi.X)
            {
                inside = !inside;
            }
        }
        return inside;
    }

    private static bool IsPointOnSegment(Point2D p, Point2D a, Point2D b, double eps)
    {
        var ab = b - a;
        double abLen2 = ab.LengthSquared();
        if (abLen2 < eps * eps) return false;

        var ap = p - a;
        // Cross(ab, ap) equals the edge length times the point's distance from the line, so eps
        // is scaled by the edge length and bounds the distance, as it does the overshoot.
        double abLen = Math.Sqrt(abLen2);
        if (Math.Abs(Cross(ab, ap)) > eps * abLen) return false;

        double dot = Dot(ap, ab);
        if (dot < -eps * abLen) return false;
        if (dot > abLen2 + eps * abLen) return false;

        return true;
    }

    public static bool IsPolygonInsidePolygon(
        IReadOnlyList<Point2D> inner,
        IReadOnlyList<Point2D> outer,
        double eps)
    {
        int n = inner.Count, m = outer.Count;
        // Fewer than three vertices is not an area, so it is never nested.
        if (n < 3 || m < 3) return false;

        // Все вершины inner должны быть внутри outer
        for (int i = 0; i < n; i++)
        {
            // Vertices must be strictly inside. A vertex lying on the outer boundary makes the
            // polygon not nested.
            if (!IsPointInPolygon(inner[i], outer, eps))
                return false;
        }

        // Рёбра не должны пересекаться
        for (int i = 0; i < n; i++)
        {
            var a0 = inner[i];
            var a1 = inner[(i + 1) % n];
            for (int j = 0; j < m; j++)
            {
                var b0 = outer[j];
                var b1 = outer[(j + 1) % m];
                if (SegmentsIntersectProper(a0, a1, b0, b1, eps))
                    return false;
            }
        }
        return true;
    }

    private static bool SegmentsIntersectProper(Point2D a0, Point2D a1, Point2D b0, Point2D b1, double eps)
    {
        double d1 = Orientation(a0, a1, b0);
        double d2 = Orientation(a0, a1, b1);
        double d3 = Orientation(b0, b1, a0);
        double d4 = Orientation(b0, b1, a1);

        // Any near-zero orientation means touching or collinear segments. These are treated as not
        // crossing, so shared or touching edges do not rule out nesting.
        if (Math.Abs(d1) < eps || Math.Abs(d2) < eps ||
            Math.Abs(d3) < eps || Math.Abs(d4) < eps)
            return false;

        bool intersect1 = (d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0);
        bool intersect2 = (d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0);

        return intersect1 && intersect2;
    }

    private static double Orientation(Point2D a, Point2D b, Point2D c)
    {
        return Cross(b - a, c - a);
    }

    /// <summary>
    /// Возвращает минимальный положительный параметр t вдоль луча (origin + dir*t),
    /// при котором луч пересекает полигон. Если нет — null.
    /// </summary>
    private static double? ComputeMinPositiveT(
        Point2D origin,
        Point2D direction,
        IReadOnlyList<Point2D> polygon,
        double eps)
    {
        int n = polygon.Count;
        double? minT = null;

        for (int i = 0; i < n; i++)
        {
            var p0 = polygon[i];
            var p1 = polygon[(i + 1) % n];

            double? t = RayIntersectsSegmentT(origin, direction, p0, p1, eps);
            if (t == null) continue;

            // Hits at t <= eps are dropped so that a start point lying on this boundary does not
            // count as its own exit.
            if (t.Value <= eps) continue; // только положительные

            if (minT == null || t.Value < minT.Value)
                minT = t.Value;
        }

        return minT;
    }

    /// <summary>
    /// Возвращает параметр t пересечения луча (origin + direction*t) с отрезком [a, b],
    /// если пересечение есть, иначе null.
    /// Параметр t должен быть >= -eps (допустим точка на отрезке в 0).
    /// </summary>
    private static double? RayIntersectsSegmentT(
        Point2D origin,
        Point2D direction,
        Point2D a,
        Point2D b,
        double eps)
    {
        var v = b - a;

        double denom = Cross(direction, v);
        // A ray parallel or collinear to the edge gives no hit, even when it runs along the edge.
        if (Math.Abs(denom) < eps)
            return null;

        var w = a - origin;
        // These solve origin + direction*t = a + v*u. t is the distance along the ray in units of
        // the direction's length, and u is the position along the edge from a (0) to b (1).
        double t = Cross(w, v) / denom;
        double u = Cross(w, direction) / denom;

        if (t < -eps) return null; // луч идёт назад
        // The tolerance on u lets a ray through a vertex register on both adjacent edges. The
        // minimum in ComputeMinPositiveT keeps only one value.
        if (u < -eps || u > 1.0 + eps) return null; // вне отрезка

        return t;
    }

    private static Point2D ComputeCentroid(IReadOnlyList<Point2D> polygon)
    {
        int n = polygon.Count;
        double A = 0, cx = 0, cy = 0;
        for (int i = 0; i < n; i++)
        {
            var p = polygon[i];
            var q = polygon[(i + 1) % n];
            double cross = p.X * q.Y - q.X * p.Y;
            A += cross;
            cx += (p.X + q.X) * cross;
            cy += (p.Y + q.Y) * cross;
        }
        A *= 0.5;
        // The area is signed. Dividing by 6A cancels the sign, so clockwise and counter-clockwise
        // outlines give the same centroid. Example: the square (0,0),(2,0),(2,2),(0,2) gives A = 4
        // and centroid (1,1).
        if (Math.Abs(A) < 1e-12)
        {
            // вырожденный — среднее
            double sx = 0, sy = 0;
            // A near-zero area, such as collinear vertices, falls back to the plain mean of the
            // vertices.
            for (int i = 0; i < n; i++) { sx += polygon[i].X; sy += polygon[i].Y; }
            return new Point2D(sx / n, sy / n);
        }
        cx /= (6.0 * A);
        cy /= (6.0 * A);
        return new Point2D(cx, cy);
    }
}
