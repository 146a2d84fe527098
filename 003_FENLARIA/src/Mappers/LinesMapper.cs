/*
 * Converts Revit curves into the plan-view boundary line models used for areas, keeping only X and
 * Y of each point. Map handles a BoundarySegment and tags the result with the UniqueId of the
 * element that bounds it, looked up in the active document. The MapLine, MapArc, MapEllipse and
 * MapSpline helpers each take a ModelCurve and succeed for one geometry type only, returning null
 * otherwise, so a caller can try them in turn. Their results carry the ModelCurve's own UniqueId.
 * MapCurve reduces any curve to its two endpoints.
 */
using Autodesk.Revit.DB;
using FENLARIA.BL.Models;
using FENLARIA.DL.RevitAccess;
using FENLARIA.Exceptions;
using FENLARIA.SL;
using BasePoint = FENLARIA.BL.Models.BasePoint;

namespace FENLARIA.Mappers
{
    public static class LinesMapper
    {
        // Метод расширения для преобразования BoundarySegment в BaseAreaBoundaryLine
        public static BaseAreaBoundaryLine Map(this Autodesk.Revit.DB.BoundarySegment obj)
        {
            // The provider comes from the host's service registry on every call, and its
            // ActiveDocument resolves the bounding element.
            IRevitDataProvider revitProvider = HostApp.GetSrv<IRevitDataProvider>();
            Curve curve = obj.GetCurve();
            // A segment with no bounding element, or one the active document cannot resolve, gets
            // an empty id rather than null.
            string idLink = revitProvider.ActiveDocument.GetElement(obj.ElementId)?.UniqueId ?? "";  // Получаем UniqueId ограничивающего элемента, если он есть

            // Each case copies only X and Y, so a segment that is not flat is projected onto the
            // XY plane.
            switch (curve)
            {
                case Autodesk.Revit.DB.Line line:
                    BasePoint startPoint = new BasePoint(line.GetEndPoint(0).X, line.GetEndPoint(0).Y);
                    BasePoint endPoint = new BasePoint(line.GetEndPoint(1).X, line.GetEndPoint(1).Y);

                    return new DirectAreaBoundaryLine(
                        idLink,
                        startPoint,
                        endPoint
                        );

                // An arc keeps its start, end and center. The radius is not passed and equals the
                // distance from the center to either endpoint: center (0,0) and start (3,4) give
                // 5.
                case Autodesk.Revit.DB.Arc arc:
                    BasePoint arcStartPoint = new BasePoint(arc.GetEndPoint(0).X, arc.GetEndPoint(0).Y);
                    BasePoint arcEndPoint = new BasePoint(arc.GetEndPoint(1).X, arc.GetEndPoint(1).Y);
                    BasePoint arcCenter = new BasePoint(arc.Center.X, arc.Center.Y);
                    return new ArcAreaBoundaryLine(
                        idLink,
                        arcStartPoint,
                        arcEndPoint,
                        arcCenter);

                // An ellipse also passes both radii and the X and Y of its XDirection and
                // YDirection vectors, which fix its orientation in the plane.
                case Autodesk.Revit.DB.Ellipse ellipse:
                    BasePoint ellipseStartPoint = new BasePoint(ellipse.GetEndPoint(0).X, ellipse.GetEndPoint(0).Y);
                    BasePoint ellipseEndPoint = new BasePoint(ellipse.GetEndPoint(1).X, ellipse.GetEndPoint(1).Y);
                    BasePoint ellipseCenter = new BasePoint(ellipse.Center.X, ellipse.Center.Y);
                    BasePoint ellipseDirectionX = new BasePoint(ellipse.XDirection.X, ellipse.XDirection.Y);
                    BasePoint ellipseDirectionY = new BasePoint(ellipse.YDirection.X, ellipse.YDirection.Y);
                    return new EllipseAreaBoundaryLine(
                        idLink,
                        ellipseStartPoint,
                        ellipseEndPoint,
                        ellipseCenter,
                        ellipse.RadiusX,
                        ellipse.RadiusY,
                        ellipseDirectionX,
                        ellipseDirectionY);

                // A NURBS spline keeps only its endpoints, so its shape between them is not
                // carried over.
                case Autodesk.Revit.DB.NurbSpline spline:
                    BasePoint splineStartPoint = new BasePoint(spline.GetEndPoint(0).X, spline.GetEndPoint(0).Y);
                    BasePoint splineEndPoint = new BasePoint(spline.GetEndPoint(1).X, spline.GetEndPoint(1).Y);
                    return new SplineAreaBoundaryLine(
                        idLink,
                        splineStartPoint,
                        splineEndPoint);

                // Any other curve type, such as a HermiteSpline, raises AAreaException with a
                // message read from embedded resources by key.
                default:
                    throw new AAreaException(ResourceEmbeddedSrv.Instance.GetResource("COMMON_EXCEPT_INCORRECT_LINE_AREA"));  // Неподдерживаемый тип кривой
            }
        }

        // Метод для преобразования прямой линии ModelCurve в DirectAreaBoundaryLine
        public static DirectAreaBoundaryLine MapLine(this ModelCurve ml)
        {
            // The pattern both tests the type and binds line. A ModelCurve holding any other
            // geometry returns null rather than throwing.
            if (!(ml.GeometryCurve is Autodesk.Revit.DB.Line line))
            {
                return null;
            }

            BasePoint startPoint = new BasePoint(line.GetEndPoint(0).X, line.GetEndPoint(0).Y);
            BasePoint endPoint = new BasePoint(line.GetEndPoint(1).X, line.GetEndPoint(1).Y);

            // Unlike Map, the id here is the ModelCurve's own UniqueId, not that of a bounding
            // element.
            return new DirectAreaBoundaryLine(
                ml.UniqueId,  // ID элемента линии
                startPoint,
                endPoint
            );
        }

        // Метод для преобразования дуги ModelCurve в ArcAreaBoundaryLine
        public static ArcAreaBoundaryLine MapArc(this ModelCurve ml)
        {
            // Returns null unless the geometry is an Arc.
            if (!(ml.GeometryCurve is Autodesk.Revit.DB.Arc arc))
            {
                return null;
            }

            BasePoint startPoint = new BasePoint(arc.GetEndPoint(0).X, arc.GetEndPoint(0).Y);
            BasePoint endPoint = new BasePoint(arc.GetEndPoint(1).X, arc.GetEndPoint(1).Y);
            BasePoint centerPoint = new BasePoint(arc.Center.X, arc.Center.Y);

            return new ArcAreaBoundaryLine(
                ml.UniqueId,
                startPoint,
                endPoint,
                centerPoint
            );
        }

        // Метод для преобразования эллипса ModelCurve в EllipseAreaBoundaryLine
        public static EllipseAreaBoundaryLine MapEllipse(this ModelCurve ml)
        {
            // Returns null unless the geometry is an Ellipse. Radii and axis vectors are copied as
            // in Map.
            if (!(ml.GeometryCurve is Autodesk.Revit.DB.Ellipse ellipse))
            {
                return null;
            }

            BasePoint startPoint = new BasePoint(ellipse.GetEndPoint(0).X, ellipse.GetEndPoint(0).Y);
            BasePoint endPoint = new BasePoint(ellipse.GetEndPoint(1).X, ellipse.GetEndPoint(1).Y);
            BasePoint centerPoint = new BasePoint(ellipse.Center.X, ellipse.Center.Y);
            BasePoint axisX = new BasePoint(ellipse.XDirection.X, ellipse.XDirection.Y);
            BasePoint axisY = new BasePoint(ellipse.YDirection.X, ellipse.YDirection.Y);

            return new EllipseAreaBoundaryLine(
                ml.UniqueId,
                startPoint,
                endPoint,
                centerPoint,
                ellipse.RadiusX,
                ellipse.RadiusY,
                axisX,
                axisY
            );
        }

        // Метод для преобразования сплайна ModelCurve в SplineAreaBoundaryLine
        public static SplineAreaBoundaryLine MapSpline(this ModelCurve ml)
        {
            // Returns null unless the geometry is a NurbSpline. As in Map, only the endpoints are
            // kept.
            if (!(ml.GeometryCurve is Autodesk.Revit.DB.NurbSpline spline))
            {
                return null;
            }

            BasePoint startPoint = new BasePoint(spline.GetEndPoint(0).X, spline.GetEndPoint(0).Y);
            BasePoint endPoint = new BasePoint(spline.GetEndPoint(1).X, spline.GetEndPoint(1).Y);

            return new SplineAreaBoundaryLine(
               ml.UniqueId,
               startPoint,
               endPoint
            );
        }
        // Метод для преобразования Curve в CurveBM
        public static CurveBM MapCurve(this Curve curve)
        {
            // Получаем начальную и конечную точки кривой
            BasePoint startPoint = new BasePoint(curve.GetEndPoint(0).X, curve.GetEndPoint(0).Y);
            // Only the endpoints are used, so any curve type is accepted, but an arc becomes its
            // straight chord. A half-circle from (0,0) to (2,0) becomes a segment of length 2.
            BasePoint endPoint = new BasePoint(curve.GetEndPoint(1).X, curve.GetEndPoint(1).Y);

            // Создаем объект CurveBM по начальной и конечной точкам
            var result = new CurveBM(startPoint, endPoint);

            return result;
        }
    }
}
