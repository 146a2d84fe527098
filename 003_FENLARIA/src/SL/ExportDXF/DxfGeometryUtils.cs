/*
 * Provides geometry helpers for DXF export that work on Revit XYZ points and bounding boxes. They
 * pick or average a middle point, convert a direction into a positive angle in degrees, and
 * average two numbers. They also turn a bounding box into a closed loop of four lines moved by an
 * offset and a scale transform, and find a box centre on the Z = 0 plane. Each method works only
 * from its arguments and keeps no state.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace FENLARIA.SL.ExportDXF {
    public static class DxfGeometryUtils {
        /// <summary>
        /// With an odd count this returns the middle element; with an even count it averages the
        /// two middle ones. For example, 5 points return points[2], and 4 points average points[1]
        /// and points[2]. A null or empty list throws ArgumentException with a localized message.
        /// </summary>
        public static XYZ GetCenterPointOnTheArc(IList<XYZ> points) {
            if (points == null || points.Count == 0) {
                throw new ArgumentException(ResourceEmbeddedSrv.Instance.GetResource("DxfGeometryUtilsException1"),
                    nameof(points));
            }

            if (points.Count % 2 == 0) {
                var index = points.Count / 2;
                var p1 = points[index - 1];
                var p2 = points[index];
                return new XYZ((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2, (p1.Z + p2.Z) / 2);
            }

            return points[points.Count / 2];
        }

        public static float CalculateAngleBy2Points(XYZ p1, XYZ p2) {
            var num = 0.0f;
            // Both coordinate differences are narrowed to float before Atan2, so the angle carries
            // float precision only.
            var num2 = (float)(p2.X - p1.X);
            num = (float)(Math.Atan2((float)(p2.Y - p1.Y), num2) * 180.0 / Math.PI);
            // Atan2 returns degrees in (-180, 180], and adding 360 to negatives maps the result
            // into [0, 360). For example, p2 straight below p1 gives -90, which becomes 270.
            if (num < 0.0f) {
                num += 360.0f;
            }

            return num;
        }

        public static double GetMidPointHelper(double num1, double num2) {
            var numSum = num1 + num2;
            // 0 / 2 is already 0, so this branch returns the same value the division would, and
            // the result is always the plain average.
            if (numSum == 0) {
                return 0;
            }
            return numSum / 2;
        }

        /// <summary>
        /// Offsets X and Y of the box corners, takes Z from Min (Max.Z is used only for the corner
        /// built from Max), and chains four lines back to the start to close the loop. Each line is
        /// then passed through a transform built from a translation by the un-offset Min point with
        /// its basis scaled by scale.
        /// </summary>
        public static CurveArray GetScaledCurveArrayFromBoundingBox(this BoundingBoxXYZ boundingBox, double scale, double offsetX, double offsetY) {
            var pointMin = new XYZ(boundingBox.Min.X, boundingBox.Min.Y, boundingBox.Min.Z);
            var pointMax = new XYZ(boundingBox.Max.X, boundingBox.Max.Y, boundingBox.Max.Z);
            var topLeftPoint = new XYZ(pointMin.X + offsetX, pointMin.Y + offsetY, pointMin.Z);
            var bottomRightPoint = new XYZ(pointMax.X + offsetX, pointMax.Y + offsetY, pointMax.Z);
            var bottomLeftPoint = new XYZ(pointMin.X + offsetX, pointMax.Y + offsetY, pointMin.Z);
            var topRightPoint = new XYZ(pointMax.X + offsetX, pointMin.Y + offsetY, pointMin.Z);
            // The translation uses pointMin without the offset, so the offset and this translation
            // are separate steps in the result.
            var translation = Transform.CreateTranslation(pointMin);
            var transform = translation.ScaleBasis(scale);

            var cArray = new CurveArray();
            var curve1 = Line.CreateBound(topLeftPoint, bottomLeftPoint).CreateTransformed(transform);
            var curve2 = Line.CreateBound(bottomLeftPoint, bottomRightPoint).CreateTransformed(transform);
            var curve3 = Line.CreateBound(bottomRightPoint, topRightPoint).CreateTransformed(transform);
            var curve4 = Line.CreateBound(topRightPoint, topLeftPoint).CreateTransformed(transform);
            cArray.Append(curve1);
            cArray.Append(curve2);
            cArray.Append(curve3);
            cArray.Append(curve4);
            return cArray;
        }

        /// <summary>
        /// Return bounding box'es center
        /// </summary>
        public static XYZ GetBoundingBoxCenter(this BoundingBoxXYZ newViewPortBB) {
            var modelCenterX = (newViewPortBB.Min.X + newViewPortBB.Max.X) / 2;
            var modelCenterY = (newViewPortBB.Min.Y + newViewPortBB.Max.Y) / 2;
            // Z is forced to 0 whatever the box's Z range, so the centre lies on the XY plane.
            var modelCenterZ = 0;

            return new XYZ(modelCenterX, modelCenterY, modelCenterZ);
        }
    }
}
