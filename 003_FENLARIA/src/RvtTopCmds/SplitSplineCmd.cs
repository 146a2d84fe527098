/*
 * Replaces picked model NURBS splines in an area plan with area boundary arcs and lines. Execute
 * checks the license and lets the user pick splines through SplineSelectionFilter. Inside a
 * transaction group, SplitSplineByArcs tessellates each spline and creates boundary segments
 * before DeleteOldSpline removes it, and assimilating the group leaves a single undo step. A
 * cancelled pick returns Cancelled and other pick errors return Failed. IsCommandAvailable enables
 * the command only in area plan views.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FENLARIA.DL.Helpers;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.RvtTopCmds
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class SplitSplineCmd : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!Protect.HasLicense())
            {
                return Result.Cancelled;
            }
            IApplicationDialogsService dialogsService = HostApp.GetSrv<IApplicationDialogsService>();
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            Document doc = uiDoc.Document;
            List<ElementId> idList = [];
            try
            {
                var references = uiDoc.Selection.PickObjects(ObjectType.Element, new SplineSelectionFilter(), ResourceEmbeddedSrv.Instance.GetResource("Выберите линии Сплайн для создания по ним контура помещения"));
                idList = references.Select(x => x.ElementId).ToList();
            }
            catch (OperationCanceledException)
            {
                return Result.Cancelled;
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Error(nameof(SplitSplineCmd) + ": " + ExceptionMsg.GetMsg(ex));
                return Result.Failed;
            }

            try
            {
                // OfType drops elements that are not ModelNurbSpline; with none left, the group
                // starts and assimilates with nothing inside and the success message is still
                // shown.
                var itemList = idList.Select(id => doc.GetElement(id)).OfType<ModelNurbSpline>().ToList();
                {
                    using (TransactionGroup transGroupStack = new TransactionGroup(doc, ResourceEmbeddedSrv.Instance.GetResource("Разделение контуров Сплайн на части")))
                    {
                        transGroupStack.Start();
                        foreach (var item in itemList)
                        {
                            var geo = item.GeometryCurve;
                            // Segments are created before deletion because SplitSplineByArcs reads
                            // the spline's geometry, which is gone once the element is deleted.
                            this.SplitSplineByArcs(doc, item);
                            this.DeleteOldSpline(doc, item);
                        }

                        transGroupStack.Assimilate();
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = ResourceEmbeddedSrv.Instance.GetResource("Ошибка при разделении контуров на части") + ":" + ExceptionMsg.GetMsg(ex);
                LogSrv.Instance.Error(msg);
                dialogsService.Error(msg);
                return Result.Failed;
            }

            dialogsService.Info(ResourceEmbeddedSrv.Instance.GetResource("Контуры выбранных элементов Сплайн разделены на части"));

            return Result.Succeeded;
        }

        private void DeleteOldSpline(Document doc, ModelNurbSpline item)
        {
            // Each deletion commits in its own transaction inside the caller's group, with
            // failures routed through SupressWarningsHelper.
            using (Transaction t = new Transaction(doc, ResourceEmbeddedSrv.Instance.GetResource("Удаление выбранных объектов Сплайн")))
            {
                t.Start();
                doc.Delete(item.Id);
                FailureHandlingOptions failOpt = t.GetFailureHandlingOptions();
                failOpt.SetFailuresPreprocessor(new SupressWarningsHelper());
                t.SetFailureHandlingOptions(failOpt);
                t.Commit();
            }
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

                // Any other view, a missing active document or an exception leaves the command
                // disabled.
                if (uiDoc.Document.ActiveView is ViewPlan plan)
                {
                    if (plan.ViewType == ViewType.AreaPlan)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Error(nameof(SplitSplineCmd) + ": " + ExceptionMsg.GetMsg(ex));
                return false;
            }
        }

        /// <summary>
        /// Разбивает NurbSpline на дуги по трём соседним точкам тесселяции; если дугу построить нельзя, добавляет два отрезка
        /// </summary>
        private void SplitSplineByArcs(Document doc, ModelNurbSpline spline)
        {
            NurbSpline nurbSpline = spline.GeometryCurve as NurbSpline;
            // Tessellate returns points along the curve including both ends, and the loop groups
            // them into overlapping triples.
            IList<XYZ> curvePoints = nurbSpline.Tessellate();


            List<Curve> segments = new();

            // Проходим по точкам с шагом 2 (каждые три точки — одна дуга из трёх точек)
            for (int i = 0; i < curvePoints.Count - 2; i += 2)
            {
                // Consecutive triples share an endpoint, (0,1,2), (2,3,4) and so on, so the
                // segments join end to end. Example: 7 points give triples at i = 0, 2 and 4 and
                // use every point.
                XYZ start = curvePoints[i];
                XYZ mid = curvePoints[i + 1];
                XYZ end = curvePoints[i + 2];

                try
                {
                    // Arc.Create takes the two ends first and the point on the arc last. If it
                    // throws for points it cannot fit an arc through, the catch substitutes two
                    // straight lines.
                    Arc arc = Arc.Create(start, end, mid);
                    segments.Add(arc);
                }
                catch
                {
                    segments.Add(Line.CreateBound(start, mid));
                    segments.Add(Line.CreateBound(mid, end));
                }
            }

            // With an even point count the loop stops one point short. For example, 6 points give
            // triples at i = 0 and 2, covering points 0 to 4, so a line joins points 4 and 5; 2
            // points skip the loop and give a single line.
            if (curvePoints.Count % 2 == 0)
            {
                XYZ finish = curvePoints[curvePoints.Count - 1];
                XYZ before = curvePoints[curvePoints.Count - 2];
                segments.Add(Line.CreateBound(before, finish));
            }

            // The availability check only enables the command in area plan views, so the active
            // view is expected to be a plan here.
            ViewPlan pln = doc.ActiveView as ViewPlan;
            var sketchPlane = pln?.SketchPlane;

            using (Transaction t = new Transaction(doc, ResourceEmbeddedSrv.Instance.GetResource("Создание элементов контуров")))
            {
                t.Start();
                foreach (var segment in segments)
                {
                    doc.Create.NewAreaBoundaryLine(sketchPlane, segment, pln);
                }
                // The preprocessor is attached before Commit so failures posted while committing
                // the new boundary lines pass through SupressWarningsHelper.
                FailureHandlingOptions failOpt = t.GetFailureHandlingOptions();
                failOpt.SetFailuresPreprocessor(new SupressWarningsHelper());
                t.SetFailureHandlingOptions(failOpt);
                t.Commit();
            }
        }
    }
}
