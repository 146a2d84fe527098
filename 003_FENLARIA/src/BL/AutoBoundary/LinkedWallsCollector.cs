using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace FENLARIA.BL.AutoBoundary
{
    /// <summary>
    /// [RU] Сборщик стен из загруженных связей Revit.
    /// 
    /// [EN] Collector for walls from loaded Revit links.
    /// 
    /// [UZ] Yuklangan Revit havolalaridan devorlarni yig'uvchi.
    /// </summary>
    public static class LinkedWallsCollector
    {
        /// <summary>
        /// [RU] Получить все видимые стены из загруженных связей на активном виде.
        /// 
        /// [EN] Get all visible walls from loaded links in active view.
        /// 
        /// [UZ] Faol ko'rinishda yuklangan havolalardan barcha ko'rinadigan devorlarni olish.
        /// </summary>
        /// <param name="doc">
        /// [RU] Открытый документ Revit с активными связями.
        /// 
        /// [EN] Open Revit document with loaded links.
        /// 
        /// [UZ] Faol havolalarga ega ochiq Revit hujjat.
        /// </param>
        /// <param name="activeView">
        /// [RU] Активный вид для определения видимых элементов.
        /// 
        /// [EN] Active view for visible elements determination.
        /// 
        /// [UZ] Ko'rinadigan elementlarni aniqlash uchun faol ko'rinish.
        /// </param>
        /// <returns>
        /// [RU] Список стен из связей с информацией о трансформации.
        /// 
        /// [EN] List of linked walls with transformation info.
        /// 
        /// [UZ] O'zgartirish ma'lumotlari bilan havolalardan devorlar ro'yxati.
        /// </returns>
        public static List<LinkedWallInfo> GetVisibleLinkedWalls(Document doc, View activeView)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");

            if (activeView == null)
                throw new ArgumentNullException("activeView");

            // [RU] Получение всех загруженных связей видимых в текущем виде.
            // [EN] Get all loaded links visible in current view.
            // [UZ] Joriy ko'rinishda ko'rinadigan barcha yuklangan havolalarni olish.
            var linkInstances = new FilteredElementCollector(doc, activeView.Id)
                .OfClass(typeof(RevitLinkInstance))
                .Cast<RevitLinkInstance>()
                .ToList();

            // With no visible links the result is an empty list, never null.
            if (linkInstances.Count == 0)
                return new List<LinkedWallInfo>();

            var result = new List<LinkedWallInfo>();

            // [RU] Для каждой связи собрать видимые стены.
            // [EN] For each link collect visible walls.
            // [UZ] Har bir havola uchun ko'rinadigan devorlarni yig'ish.
            foreach (var linkInstance in linkInstances)
            {
                // The total transform maps this instance's link coordinates into host coordinates.
                // It is taken per instance, so two placements of the same link give different
                // boxes for the same wall.
                Transform transform = linkInstance.GetTotalTransform();

                // This overload collects elements of the linked document visible in the host view
                // through this link instance; their geometry is still in link coordinates.
                var walls = new FilteredElementCollector(doc, activeView.Id, linkInstance.Id)
                    .OfCategory(BuiltInCategory.OST_Walls)
                    .WhereElementIsNotElementType()
                    .OfType<Wall>();

                foreach (var wall in walls)
                {
                    // [RU] Получение BoundingBox в координатах хоста.
                    // [EN] Get BoundingBox in host coordinates.
                    // [UZ] Bosh koordinatalarida BoundingBox olish.
                    var bb = GetWallBoundingBoxInHostCoordinates(wall, transform);

                    // [RU] Создать LinkedWallInfo.
                    // [EN] Create LinkedWallInfo.
                    // [UZ] LinkedWallInfo yaratish.
                    var wallInfo = new LinkedWallInfo(wall, linkInstance, transform, bb);
                    // The wall is added even when its box is null, so consumers of LinkedWallInfo
                    // must allow a null box.
                    result.Add(wallInfo);
                }
            }

            return result;
        }

        /// <summary>
        /// [RU] Получить BoundingBox стены в координатах хоста.
        /// 
        /// [EN] Get wall BoundingBox in host coordinates.
        /// 
        /// [UZ] Bosh koordinatalarida devorning BoundingBox olish.
        /// </summary>
        /// <param name="wall">
        /// [RU] Стена из связи.
        /// 
        /// [EN] Wall from link.
        /// 
        /// [UZ] Havoladan devor.
        /// </param>
        /// <param name="transform">
        /// [RU] Трансформация из системы связи в систему хоста.
        /// 
        /// [EN] Transformation from link system to host system.
        /// 
        /// [UZ] Havola tizimidan bosh tizimga o'zgartirish.
        /// </param>
        /// <returns>
        /// [RU] BoundingBoxXYZ в координатах хоста.
        /// 
        /// [EN] BoundingBoxXYZ in host coordinates.
        /// 
        /// [UZ] Bosh koordinatalarida BoundingBoxXYZ.
        /// </returns>
        private static BoundingBoxXYZ GetWallBoundingBoxInHostCoordinates(Element wall, Transform transform)
        {
            // A null view asks for the model extent rather than a view-cropped one; at this point
            // the box is still in the link's coordinates.
            BoundingBoxXYZ bb = wall.get_BoundingBox(null);
            if (bb == null)
                return null;

            // [RU] Получение всех вершин BoundingBox в локальных координатах.
            // [EN] Get all BoundingBox vertices in local coordinates.
            // [UZ] Mahalliy koordinatalarida BoundingBox barcha cho'qqilarini olish.
            var points = GetBoundingBoxPoints(bb)
                .Select(transform.OfPoint)
                .ToList();

            // [RU] Вычисление минимальной и максимальной точек.
            // [EN] Calculate min and max points.
            // [UZ] Minimal va maksimal nuqtalarni hisoblash.
            var min = new XYZ(
                points.Min(p => p.X),
                points.Min(p => p.Y),
                points.Min(p => p.Z));

            var max = new XYZ(
                points.Max(p => p.X),
                points.Max(p => p.Y),
                points.Max(p => p.Z));

            // Rotating the eight corners and taking min and max gives an axis-aligned box in host
            // coordinates that encloses the wall but can be larger than it: a 10 x 1 plan box
            // rotated by 45 degrees becomes about 7.78 x 7.78. No Transform is set on the new box,
            // so its Min and Max hold the host coordinates computed above.
            return new BoundingBoxXYZ
            {
                Min = min,
                Max = max,
                Enabled = true
            };
        }

        /// <summary>
        /// [RU] Получить 8 углов BoundingBoxXYZ.
        /// 
        /// [EN] Get 8 corners of BoundingBoxXYZ.
        /// 
        /// [UZ] BoundingBoxXYZ 8 cho'qqilarini olish.
        /// </summary>
        /// <param name="bb">
        /// [RU] BoundingBox для обработки.
        /// 
        /// [EN] BoundingBox to process.
        /// 
        /// [UZ] Ishlov berish uchun BoundingBox.
        /// </param>
        /// <returns>
        /// [RU] Коллекция из 8 углов BoundingBox.
        /// 
        /// [EN] Collection of 8 corners of BoundingBox.
        /// 
        /// [UZ] BoundingBox 8 cho'qqilarining to'plami.
        /// </returns>
        private static IEnumerable<XYZ> GetBoundingBoxPoints(BoundingBoxXYZ bb)
        {
            // Min and Max are in the box's own frame, and bb.Transform places them in the link's
            // model space. The caller applies the link transform afterwards, so this transform has
            // to be applied first.
            Transform t = bb.Transform;
            XYZ min = bb.Min;
            XYZ max = bb.Max;

            // [RU] Перебор всех вариантов 0/1 по X, Y, Z.
            // [EN] Iterate all variants 0/1 by X, Y, Z.
            // [UZ] X, Y, Z bo'yicha 0/1 barcha variantlarni takrorlash.
            yield return t.OfPoint(new XYZ(min.X, min.Y, min.Z));
            // All eight corners are needed, because after a rotation any corner can become the
            // extreme in X, Y or Z.
            yield return t.OfPoint(new XYZ(max.X, min.Y, min.Z));
            yield return t.OfPoint(new XYZ(min.X, max.Y, min.Z));
            yield return t.OfPoint(new XYZ(max.X, max.Y, min.Z));
            yield return t.OfPoint(new XYZ(min.X, min.Y, max.Z));
            yield return t.OfPoint(new XYZ(max.X, min.Y, max.Z));
            yield return t.OfPoint(new XYZ(min.X, max.Y, max.Z));
            yield return t.OfPoint(new XYZ(max.X, max.Y, max.Z));
        }

        /// <summary>
        /// [RU] Получить толщину стены.
        /// 
        /// [EN] Get wall thickness.
        /// 
        /// [UZ] Devorning qalinligini olish.
        /// </summary>
        /// <param name="wall">
        /// [RU] Стена для получения толщины.
        /// 
        /// [EN] Wall to get thickness.
        /// 
        /// [UZ] Qalinlikni olish uchun devor.
        /// </param>
        /// <returns>
        /// [RU] Толщина стены в футах.
        /// 
        /// [EN] Wall thickness in feet.
        /// 
        /// [UZ] Futlarda devorning qalinligi.
        /// </returns>
        public static double GetWallThickness(Wall wall)
        {
            if (wall == null)
                throw new ArgumentNullException("wall");

            // Any API exception is reported as 0.0, the same value returned when no positive width
            // exists, so 0 covers both failure and no width.
            try
            {
                // [RU] Попытка получить толщину из параметра инстанса.
                // [EN] Try to get thickness from instance parameter.
                // [UZ] Instans parametridan qalinlikni olishga urinish.
                Parameter p = wall.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM);
                // The storage type is checked before AsDouble so a parameter stored another way is
                // not read as a length. Widths are in Revit internal units (feet).
                if (p != null && p.StorageType == StorageType.Double)
                {
                    double width = p.AsDouble();
                    // A zero or negative instance width falls through to the type rather than
                    // being returned.
                    if (width > 0)
                        return width;
                }

                // [RU] Если конкретной толщины нет, взять толщину типа стены.
                // [EN] If specific thickness not available, get wall type thickness.
                // [UZ] Agar aniq qalinlik bo'lmasa, devor turining qalinligini olish.
                ElementId typeId = wall.GetTypeId();
                // Fallback order is instance parameter, then WallType.Width, then the type's width
                // parameter; the first positive value wins.
                if (typeId != null && !typeId.Equals(ElementId.InvalidElementId))
                {
                    var wallType = wall.Document.GetElement(typeId) as WallType;
                    if (wallType != null)
                    {
                        // [RU] Проверка ширины типа стены.
                        // [EN] Check wall type width.
                        // [UZ] Devor turining kengligini tekshirish.
                        if (wallType.Width > 0)
                            return wallType.Width;

                        // [RU] Для простых стен - параметр типа толщины.
                        // [EN] For simple walls - type thickness parameter.
                        // [UZ] Oddiy devorlar uchun - tur qalinlik parametri.
                        Parameter pt = wallType.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM);
                        if (pt != null && pt.StorageType == StorageType.Double)
                        {
                            double ttWidth = pt.AsDouble();
                            if (ttWidth > 0)
                                return ttWidth;
                        }
                    }
                }

                return 0.0;
            }
            catch (Exception)
            {
                return 0.0;
            }
        }

        /// <summary>
        /// [RU] Автоматически определить направление перпендикулярное стене.
        /// 
        /// [EN] Automatically determine the direction perpendicular to a wall.
        /// 
        /// [UZ] Deyorga perpendicular yo'nalishni avtomatik aniqlash.
        /// </summary>
        /// <param name="wall">
        /// [RU] Стена для определения направления.
        /// 
        /// [EN] Wall to determine direction.
        /// 
        /// [UZ] Yo'nalishni aniqlash uchun deyor.
        /// </param>
        /// <param name="side">
        /// [RU] Сторона стены (Exterior или Interior).
        /// 
        /// [EN] Wall side (Exterior or Interior).
        /// 
        /// [UZ] Deyorning tomoni (Exterior yoki Interior).
        /// </param>
        /// <param name="normalizedParam">
        /// [RU] Нормализованный параметр вдоль стены (от 0 до 1) для выборочных стен. По умолчанию 0.5.
        /// 
        /// [EN] Normalized parameter along wall (0 to 1) for sampled walls. Default is 0.5.
        /// 
        /// [UZ] Tanlanmish devorlar uchun deyor bo'ylab normalized parametr (0 dan 1 gacha). Sukut bo'yicha 0.5.
        /// </param>
        /// <returns>
        /// [RU] Единичный вектор перпендикулярный стене.
        /// 
        /// [EN] Unit vector perpendicular to wall.
        /// 
        /// [UZ] Deyorga perpendicular birlik vektori.
        /// </returns>
        public static XYZ GetPerpendicularDirectionToSide(Wall wall, ShellLayerType side, double normalizedParam = 0.5)
        {
            if (wall == null)
                throw new ArgumentNullException("wall");

            // Walls without a location curve fall back to Wall.Orientation, which ignores
            // normalizedParam.
            var locationCurve = wall.Location as LocationCurve;
            if (locationCurve == null)
                return GetPerpendicularDirectionFromWallOrientation(wall, side);

            var curve = locationCurve.Curve;
            if (curve == null)
                return GetPerpendicularDirectionFromWallOrientation(wall, side);

            // [RU] Оптимизация для линейных стен: направление не зависит от параметра, возвращаем сразу.
            // [EN] Optimization for linear walls: direction doesn't depend on parameter, return immediately.
            // [UZ] Chiziqli devorlar uchun optimallash: yo'nalish parametrga bog'liq emas, darhol qaytarish.
            if (curve is Line)
            {
                // For a straight wall, Wall.Orientation points to the exterior side. It is
                // returned for Exterior and negated for any other side, and normalizedParam and
                // the side faces are not consulted.
                XYZ orientation = wall.Orientation;
                if (Near_zero_square(orientation, 1e-9))
                    orientation = XYZ.BasisX;

                return ((side == ShellLayerType.Exterior) ? orientation : -orientation).Normalize();
            }

            // [RU] Ограничиваем параметр диапазоном [0, 1].
            normalizedParam = ClampNormalizedParam(normalizedParam);

            // [RU] Шаг 1: Получение точки и направления стены.
            // [EN] Step 1: Get wall point and direction.
            // [UZ] 1-qadam: Deyor nuqtasi va yo'nalishini olish.
            XYZ midWallPoint = curve.Evaluate(normalizedParam, normalized: true);
            // With normalized: true the parameter runs 0..1 over the curve. BasisX of the
            // derivatives is the tangent at that point; a null result becomes zero and triggers
            // the fallback below.
            XYZ wallDir = curve.ComputeDerivatives(normalizedParam, normalized: true)?.BasisX ?? XYZ.Zero;

            if (Near_zero_square(wallDir, 1e-9))
                return GetPerpendicularDirectionFromWallOrientation(wall, side);

            wallDir = wallDir.Normalize();

            // [RU] Шаг 2: Создание вертикальной плоскости через стену.
            // [EN] Step 2: Create vertical plane through wall.
            // [UZ] 2-qadam: Deyor orqali vertikal tekislik yaratish.
            XYZ planeNormal = wallDir.CrossProduct(XYZ.BasisZ);

            if (Near_zero_square(planeNormal, 1e-9))
                planeNormal = XYZ.BasisZ.CrossProduct(wallDir);

            // Both cross products vanish only for a vertical tangent, which has no horizontal
            // perpendicular, so the orientation fallback is used.
            if (Near_zero_square(planeNormal, 1e-9))
                return GetPerpendicularDirectionFromWallOrientation(wall, side);

            // planeNormal = tangent x Z lies to the right of the curve direction: tangent (1,0,0)
            // gives (0,-1,0).
            planeNormal = planeNormal.Normalize();

            // [RU] Шаг 3: Определение стороны относительно стены (внутренняя/внешняя).
            // [EN] Step 3: Determine side relative to wall (interior/exterior).
            // [UZ] 3-qadam: Deyorga nisbatan tomonni aniqlash (ichki/tashqi).
            IList<Reference> sideFaces = HostObjectUtils.GetSideFaces(wall, side);

            // [RU] Защита от пустых коллекций: используем Count вместо Any().
            // [EN] Protection against empty collections: use Count instead of Any().
            // [UZ] Bo'sh kolleksiyalardan himoya: Any() o'rniga Count dan foydalanish.
            if (sideFaces == null || sideFaces.Count == 0)
                return GetPerpendicularDirectionFromWallOrientation(wall, side);

            // GetSideFaces can return several faces; the loop keeps the one whose projection of
            // the sample point lies nearest.
            Face sideFace = null;
            IntersectionResult bestIntersection = null;
            double bestDistance = double.PositiveInfinity;

            foreach (Reference faceRef in sideFaces)
            {
                // [RU] Выбираем ближайшую спроецированную грань.
                Face candidateFace = wall.GetGeometryObjectFromReference(faceRef) as Face;
                if (candidateFace == null)
                    continue;

                // Project returns null when the point has no projection on the face; such faces
                // are skipped.
                IntersectionResult candidateIntersection = candidateFace.Project(midWallPoint);
                if (candidateIntersection == null)
                    continue;

                // Squared distances keep the same ordering as distances and avoid a square root.
                double projectionDistance = GetVectorSquaredLength(candidateIntersection.XYZPoint - midWallPoint);
                if (projectionDistance < bestDistance)
                {
                    bestDistance = projectionDistance;
                    sideFace = candidateFace;
                    bestIntersection = candidateIntersection;
                }
            }

            if (sideFace == null || bestIntersection == null)
                return GetPerpendicularDirectionFromWallOrientation(wall, side);

            XYZ directionToSide = bestIntersection.XYZPoint - midWallPoint;
            // A zero vector means the sample point lies on the chosen face itself, so the face
            // normal at the projected UV decides the side instead.
            if (Near_zero_square(directionToSide, 1e-9))
            {
                XYZ faceNormalAtIntersection = sideFace.ComputeNormal(bestIntersection.UVPoint);
                if (!Near_zero_square(faceNormalAtIntersection, 1e-9))
                    return PickPerpendicularDirection(wallDir, faceNormalAtIntersection, neutralTolerance: 1e-9).Normalize();

                return GetPerpendicularDirectionFromWallOrientation(wall, side);
            }

            // [RU] Определение, находится ли сторона в плоскости, направленной к перпендикуляру.
            double dotProduct = planeNormal.DotProduct(directionToSide);

            // [RU] При почти касательной проекции используем нормаль грани.
            if (Math.Abs(dotProduct) < 1e-9)
            {
                // A projection almost along the wall gives no usable sign, so the face normal
                // decides. If that normal is zero as well, the sign test below sees a dot under
                // 1e-9 and returns -planeNormal.
                XYZ faceNormalAtIntersection = sideFace.ComputeNormal(bestIntersection.UVPoint);
                if (!Near_zero_square(faceNormalAtIntersection, 1e-9))
                    return PickPerpendicularDirection(wallDir, faceNormalAtIntersection, neutralTolerance: 1e-9).Normalize();
            }

            // [RU] Если dotProduct > 0, сторона в направлении перпендикуляра; иначе противоположно.
            return ((dotProduct >= 1e-9) ? planeNormal : -planeNormal).Normalize();
        }

        /// <summary>
        /// [RU] Получить направление перпендикулярное стене (запасной метод).
        /// 
        /// [EN] Get direction perpendicular to wall (fallback method).
        /// 
        /// [UZ] Deyorga perpendicular yo'nalishni olish (zaxira usul).
        /// </summary>
        /// <param name="wall">
        /// [RU] Стена.
        /// 
        /// [EN] Wall.
        /// 
        /// [UZ] Deyor.
        /// </param>
        /// <param name="side">
        /// [RU] Сторона стены.
        /// 
        /// [EN] Wall side.
        /// 
        /// [UZ] Deyor tomoni.
        /// </param>
        /// <returns>
        /// [RU] Единичный вектор.
        /// 
        /// [EN] Unit vector.
        /// 
        /// [UZ] Birlik vektori.
        /// </returns>
        private static XYZ GetPerpendicularDirectionFromWallOrientation(Wall wall, ShellLayerType side)
        {
            // Same rule as the straight-wall branch: Orientation for Exterior, its negation
            // otherwise, and BasisX when it is zero.
            XYZ orientation = wall.Orientation;
            if (Near_zero_square(orientation, 1e-9))
                orientation = XYZ.BasisX;

            return ((side == ShellLayerType.Exterior) ? orientation : -orientation).Normalize();
        }

        /// <summary>
        /// Returns the horizontal perpendicular to wallDir that points the same way as
        /// referenceDirection. When the dot product is within neutralTolerance of zero,
        /// +planeNormal is returned; for a vertical wallDir the normalized reference itself is
        /// returned. Example: wallDir (1,0,0) and reference (0,0.3,0.9) give planeNormal (0,-1,0),
        /// dot -0.3, result (0,1,0).
        /// </summary>
        private static XYZ PickPerpendicularDirection(XYZ wallDir, XYZ referenceDirection, double neutralTolerance)
        {
            XYZ planeNormal = wallDir.CrossProduct(XYZ.BasisZ);
            if (Near_zero_square(planeNormal, neutralTolerance))
                planeNormal = XYZ.BasisZ.CrossProduct(wallDir);

            if (Near_zero_square(planeNormal, neutralTolerance))
                return referenceDirection.Normalize();

            XYZ normalizedPlaneNormal = planeNormal.Normalize();
            double dotProduct = normalizedPlaneNormal.DotProduct(referenceDirection);
            if (dotProduct >= neutralTolerance)
                return normalizedPlaneNormal;

            if (dotProduct <= -neutralTolerance)
                return -normalizedPlaneNormal;

            return normalizedPlaneNormal;
        }

        /// <summary>
        /// Squared length is compared with tolerance squared to avoid a square root; a tolerance of
        /// 1e-9 means a threshold of 1e-18.
        /// </summary>
        private static bool Near_zero_square(XYZ value, double tolerance)
        {
            return GetVectorSquaredLength(value) <= tolerance * tolerance;
        }

        private static double GetVectorSquaredLength(XYZ value)
        {
            return value.DotProduct(value);
        }

        /// <summary>
        /// NaN passes through unchanged, because both comparisons are false for it.
        /// </summary>
        private static double ClampNormalizedParam(double normalizedParam)
        {
            if (normalizedParam < 0.0)
                return 0.0;

            if (normalizedParam > 1.0)
                return 1.0;

            return normalizedParam;
        }

        /// <summary>
        /// [RU] Создать смещенную кривую по направлению.
        /// 
        /// [EN] Create offset curve by direction.
        /// 
        /// [UZ] Yo'nalish bo'yicha ofsetli egri chiziq yaratish.
        /// </summary>
        /// <param name="source">
        /// [RU] Исходная кривая.
        /// 
        /// [EN] Source curve.
        /// 
        /// [UZ] Manba egri chiziq.
        /// </param>
        /// <param name="direction">
        /// [RU] Единичный вектор направления смещения.
        /// 
        /// [EN] Unit direction vector for offset.
        /// 
        /// [UZ] Ofset uchun birlik yo'nalish vektori.
        /// </param>
        /// <param name="offset">
        /// [RU] Расстояние смещения.
        /// 
        /// [EN] Offset distance.
        /// 
        /// [UZ] Ofset masofasi.
        /// </param>
        /// <param name="eps">
        /// [RU] Порог минимального вектора.
        /// 
        /// [EN] Minimum vector threshold.
        /// 
        /// [UZ] Minimal vektor chegarasi.
        /// </param>
        /// <returns>
        /// [RU] Смещенная кривая.
        /// 
        /// [EN] Offset curve.
        /// 
        /// [UZ] Ofsetli egri chiziq.
        /// </returns>
        public static Curve CurveOffsetByDirection(Curve source, XYZ direction, double offset, double eps = 1e-9)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (direction == null)
                throw new ArgumentNullException("direction");

            // [RU] Защита от нулевого вектора.
            // [EN] Protection against zero vector.
            // [UZ] Nol vektordan himoya.
            if (direction.GetLength() < eps)
            {
                // Every return goes through CreateTransformed, so the caller gets a curve built by
                // the API rather than the source object, even when nothing moves.
                return source.CreateTransformed(Transform.Identity);
            }

            // [RU] Оптимизация для нулевого смещения.
            // [EN] Optimization for zero offset.
            // [UZ] Nol ofset uchun optimallashtirish.
            if (Math.Abs(offset) < eps)
            {
                // Offsets below eps in magnitude, small negative ones included, are treated as no
                // move.
                return source.CreateTransformed(Transform.Identity);
            }

            // [RU] Создание трансформации смещения.
            // [EN] Create offset transformation.
            // [UZ] Ofset o'zgartirilishini yaratish.
            Transform shift = Transform.CreateTranslation(direction.Normalize() * offset);
            // The curve is translated rigidly, so an arc keeps its radius. direction is normalized
            // first, so only its direction counts: (0,2,0) with offset 0.5 shifts by (0,0.5,0),
            // and a negative offset moves the other way.
            return source.CreateTransformed(shift);
        }

        /// <summary>
        /// [RU] Создать смещенную кривую в плоскости с заданной нормалью.
        /// 
        /// [EN] Create offset curve in plane with specified normal.
        /// 
        /// [UZ] Belgilangan normal bo'lgan tekislikda ofsetli egri chiziq yaratish.
        /// </summary>
        /// <param name="source">
        /// [RU] Исходная кривая.
        /// 
        /// [EN] Source curve.
        /// 
        /// [UZ] Manba egri chiziq.
        /// </param>
        /// <param name="planeNormal">
        /// [RU] Нормаль плоскости для смещения.
        /// 
        /// [EN] Plane normal for offset.
        /// 
        /// [UZ] Ofset uchun tekislik normal.
        /// </param>
        /// <param name="offset">
        /// [RU] Расстояние смещения.
        /// 
        /// [EN] Offset distance.
        /// 
        /// [UZ] Ofset masofasi.
        /// </param>
        /// <returns>
        /// [RU] Смещенная кривая.
        /// 
        /// [EN] Offset curve.
        /// 
        /// [UZ] Ofsetli egri chiziq.
        /// 
        /// NOTE:
        /// [RU] Создает 2D смещение в плоскости, перпендикулярной заданной нормали.
        /// 
        /// [EN] Creates 2D offset in plane perpendicular to specified normal.
        /// 
        /// [UZ] Belgilangan normalga perpendicular tekislikda 2D ofset yaratadi.
        /// </returns>
        public static Curve CurveOffsetInPlane(Curve source, XYZ planeNormal, double offset)
        {
            // Unlike CurveOffsetByDirection, CreateOffset moves each point along the curve's
            // in-plane normal, so an arc changes radius. Which side a positive offset goes to
            // depends on planeNormal together with the curve direction.
            if (source == null)
                throw new ArgumentNullException("source");

            if (planeNormal == null)
                throw new ArgumentNullException("planeNormal");

            // [RU] Использование встроенного метода Revit для 2D смещения.
            // [EN] Use Revit built-in method for 2D offset.
            // [UZ] 2D ofset uchun Revit o'rnatgan usuldan foydalanish.
            return source.CreateOffset(offset, planeNormal);
        }
    }
}
