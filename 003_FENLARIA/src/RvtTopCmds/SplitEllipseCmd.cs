/*
 * Replaces picked model ellipses in an area plan with chains of area boundary arcs. Execute checks
 * the license and lets the user pick ellipses through EllipseSelectionFilter. For each ellipse it
 * computes arcs with GenerateArcsFromEllipse, deletes the ellipse, and creates one boundary line
 * per arc, each step in its own transaction inside a transaction group. Assimilating the group
 * merges those transactions into a single undo step. GetOptimalSegments chooses the arc count,
 * while ComputeAngle and GetPointOnEllipse convert between points and parametric angles.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Shell;
using FENLARIA.DL.Helpers;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.RvtTopCmds
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class SplitEllipseCmd : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!Protect.HasLicense())
            {
                // Without a license the command ends as Cancelled before reading the document.
                return Result.Cancelled;
            }
            IApplicationDialogsService dialogsService = HostApp.GetSrv<IApplicationDialogsService>();
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            Document doc = uiDoc.Document;
            List<ElementId> idList = [];
            try
            {
                // PickObjects throws when the user cancels the pick; any exception here is logged
                // at info level and the command ends as Succeeded with nothing changed.
                var references = uiDoc.Selection.PickObjects(ObjectType.Element, new EllipseSelectionFilter(), ResourceEmbeddedSrv.Instance.GetResource("Выберите эллипсы для создания по ним контура помещения") + ":");
                idList = references.Select(x => x.ElementId).ToList();
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Info(nameof(SplitEllipseCmd) + ": " + ex.Message);
                return Result.Succeeded;
            }

            try
            {
                if (idList.Count == 0)
                {
                    return Result.Succeeded;
                }

                // Re-reading by id and filtering with OfType drops anything that is not a
                // ModelEllipse, so an empty result also ends as Succeeded.
                List<ModelEllipse> itemList = idList.Select(id => doc.GetElement(id)).OfType<ModelEllipse>().ToList();
                if (itemList.Count == 0)
                {
                    return Result.Succeeded;
                }

                // If an exception escapes the loop, the group is disposed without Assimilate and
                // the transactions already committed inside it are rolled back.
                using (TransactionGroup transGroupStack = new TransactionGroup(doc, ResourceEmbeddedSrv.Instance.GetResource("Разделение выбранный контуров на части")))
                {
                    transGroupStack.Start();
                    foreach (var item in itemList)
                    {
                        var geo = item.GeometryCurve as Ellipse;
                        if (geo == null)
                        {
                            // Elements whose geometry curve is not an Ellipse are left untouched.
                            continue;
                        }

                        // Arcs are computed before deletion because they are built from the
                        // geometry of the element that DeleteOldEllipse removes.
                        var arcs = GenerateArcsFromEllipse(geo);

                        this.DeleteOldEllipse(doc, item);
                        CreateArcs(doc, arcs);
                    }

                    transGroupStack.Assimilate();
                }
            }
            catch (Exception ex)
            {
                var msg = ResourceEmbeddedSrv.Instance.GetResource("Ошибка при разделении эллипсов на части") + ":" + ExceptionMsg.GetMsg(ex);
                LogSrv.Instance.Error(msg);
                dialogsService.Error(msg);
                return Result.Failed;
            }

            dialogsService.Info(ResourceEmbeddedSrv.Instance.GetResource("Контуры выбранных эллипсов разделены на части"));

            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                if (applicationData == null)
                {
                    return false;
                }

                UIDocument uiDoc = applicationData.ActiveUIDocument;

                if (uiDoc == null)
                {
                    return false;
                }

                // Enabled only when the active view is an area plan, the view in which CreateArcs
                // places boundary lines; any exception disables the command and is logged.
                return uiDoc.Document.ActiveView is ViewPlan plan && plan.ViewType == ViewType.AreaPlan;
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Error(nameof(SplitEllipseCmd) + ": " + ex.Message);
                return false;
            }
        }

        private void DeleteOldEllipse(Document doc, ModelEllipse item)
        {
            using (Transaction t = new Transaction(doc, ResourceEmbeddedSrv.Instance.GetResource("Удаление выбранных эллипсов")))
            {
                t.Start();
                doc.Delete(item.Id);
                // The failures preprocessor is attached before Commit so failures posted while
                // committing the deletion pass through SupressWarningsHelper.
                FailureHandlingOptions failOpt = t.GetFailureHandlingOptions();
                failOpt.SetFailuresPreprocessor(new SupressWarningsHelper());
                t.SetFailureHandlingOptions(failOpt);
                t.Commit();
            }
        }

        private static void CreateArcs(Document doc, List<Arc> arcs)
        {
            using (Transaction t = new Transaction(doc, ResourceEmbeddedSrv.Instance.GetResource("Создание элементов контуров")))
            {
                t.Start();

                foreach (var arc in arcs)
                {
                    // If the active view is not a plan, no lines are created but the empty
                    // transaction still commits.
                    if (doc.ActiveView is ViewPlan pln)
                    {
                        // Each arc becomes an area boundary line on the active plan's sketch
                        // plane.
                        doc.Create.NewAreaBoundaryLine(pln.SketchPlane, arc, pln);
                    }
                }
                FailureHandlingOptions failOpt = t.GetFailureHandlingOptions();
                failOpt.SetFailuresPreprocessor(new SupressWarningsHelper());
                t.SetFailureHandlingOptions(failOpt);
                t.Commit();
            }
        }

        /// <summary>
        /// Approximates the ellipse with a chain of three-point arcs, each passing through the
        /// ellipse at the start, middle and end of an equal parametric angle step, so consecutive
        /// arcs share endpoints. The arc count equals segments: one first arc, segments-2 inner
        /// arcs and one final arc.
        /// </summary>
        public List<Arc> GenerateArcsFromEllipse(Ellipse ellipse)
        {
            List<Arc> arcs = new();

            // Определяем начальную и конечную точки эллипса
            XYZ startPoint = ellipse.GetEndPoint(0);
            XYZ endPoint = ellipse.GetEndPoint(1);

            // Определяем центр и радиусы эллипса
            XYZ center = ellipse.Center;
            double xRadius = ellipse.RadiusX;
            double yRadius = ellipse.RadiusY;
            XYZ xAxis = ellipse.XDirection; // Ось X эллипса
            XYZ yAxis = ellipse.YDirection; // Ось Y эллипса

            // Вычисляем углы начальной и конечной точек относительно центра эллипса
            int segments = GetOptimalSegments(xRadius, yRadius, minArcLength: 5.0, maxAngleDeg: 10.0);

            double startAngle = ComputeAngle(center, xRadius, yRadius, xAxis, yAxis, startPoint);
            double endAngle = ComputeAngle(center, xRadius, yRadius, xAxis, yAxis, endPoint);

            // Корректируем углы для правильного направления
            if (endAngle < startAngle || startPoint.IsAlmostEqualTo(endPoint))
            {
                // Example: a start of 170 degrees and an end of -170 degrees (Atan2 wraps at ±180)
                // give an end of 190 degrees and a 20 degree sweep. Equal start and end points, as
                // on a closed ellipse, give a full 360 degree sweep.
                endAngle += 2 * Math.PI; // Переход через 360 градусов
            }

            // For a full turn split into 36 segments the step is 10 degrees.
            double angleStep = (endAngle - startAngle) / (double)segments;

            // Начальная дуга
            XYZ startDelta = GetPointOnEllipse(center, xRadius, yRadius, xAxis, yAxis, startAngle + angleStep / 2.0);
            XYZ tangentStartPoint = GetPointOnEllipse(center, xRadius, yRadius, xAxis, yAxis, startAngle + angleStep);

            // The first arc starts exactly at the ellipse's own start point and passes through the
            // point half a step further.
            arcs.Add(Arc.Create(startPoint, tangentStartPoint, startDelta));

            // Построение внутреннего количества дуг
            for (int i = 1; i < segments - 1; i++)
            {
                // Inner arcs run for i = 1 to segments-2, covering from startAngle + angleStep up
                // to endAngle - angleStep, where the final arc begins.
                double angle = startAngle + i * angleStep;
                double nextAngle = angle + angleStep;
                double midAngle = (angle + nextAngle) / 2.0;

                XYZ point = GetPointOnEllipse(center, xRadius, yRadius, xAxis, yAxis, angle);
                XYZ nextPoint = GetPointOnEllipse(center, xRadius, yRadius, xAxis, yAxis, nextAngle);
                XYZ midPoint = GetPointOnEllipse(center, xRadius, yRadius, xAxis, yAxis, midAngle);

                arcs.Add(Arc.Create(point, nextPoint, midPoint));
            }

            // Финальная дуга
            XYZ finalTangent = GetPointOnEllipse(center, xRadius, yRadius, xAxis, yAxis, endAngle - angleStep);

            XYZ finalPoint = GetPointOnEllipse(center, xRadius, yRadius, xAxis, yAxis, endAngle - angleStep / 2.0);

            // The final arc ends exactly at the ellipse's own end point and passes through the
            // point half a step before it.
            arcs.Add(Arc.Create(finalTangent, endPoint, finalPoint));

            return arcs;
        }

        // Метод для вычисления точки на эллипсе по углу
        static XYZ GetPointOnEllipse(XYZ center, double radiusX, double radiusY, XYZ xAxis, XYZ yAxis, double angle)
        {
            // Parametric form: angle 0 gives center + radiusX along xAxis, and π/2 gives center +
            // radiusY along yAxis.
            return center + (radiusX * Math.Cos(angle) * xAxis) + (radiusY * Math.Sin(angle) * yAxis);
        }

        // Метод для вычисления угла между точкой на эллипсе и центром
        double ComputeAngle(XYZ center, double radiusX, double radiusY, XYZ xAxis, XYZ yAxis, XYZ point)
        {
            // Projecting the offset onto each axis and dividing by that radius turns the point
            // back into the parametric angle used by GetPointOnEllipse; Atan2 returns it in the
            // range -π to π.
            XYZ diff = point - center;

            // Вычисляем углы относительно осей X и Y эллипса
            double normX = diff.DotProduct(xAxis) / radiusX;
            double angle = Math.Atan2(diff.DotProduct(yAxis) / radiusY, normX);
            return angle;
        }

        /// <summary>
        /// Расчёт числа сегментов с плавной формулой.
        /// </summary>
        /// <param name="radiusX">Большая полуось (RadiusX)</param>
        /// <param name="radiusY">Малая полуось (RadiusY)</param>
        /// <param name="minArcLength">Минимальная длина дуги (по умолчанию 5)</param>
        /// <param name="maxAngleDeg">Максимальный допустимый угол сегмента (в градусах по умолчанию 10)</param>
        /// <returns>Рекомендуемое число сегментов</returns>
        public static int GetOptimalSegments(double radiusX, double radiusY, double minArcLength = 5.0, double maxAngleDeg = 10.0)
        {
            // Вычисляем приближенный периметр по формуле Рамануджана с коэффициентом, адаптив от формы:
            double h = Math.Pow((radiusX - radiusY) / (radiusX + radiusY), 2);
            // Example: radii 100 and 50 give h = 1/9 and a perimeter of about 484.4, so 96
            // segments by length.
            double perimeter = Math.PI * (radiusX + radiusY) * (1 + 3 * h / (10 + Math.Sqrt(4 - 3 * h)));

            // Минимальное количество сегментов по длине дуги:
            int segmentsByLength = (int)(perimeter / minArcLength);

            // Минимальное количество сегментов по максимальному углу:
            int segmentsByAngle = (int)(360.0 / maxAngleDeg);

            // The result is never below 8, and with a 10 degree maximum the angle term alone
            // already yields 36. For radii 10 and 10, the perimeter of about 62.8 gives only 12 by
            // length, so 36 wins.
            return Math.Max(8, Math.Max(segmentsByLength, segmentsByAngle));
        }
    }
}
