/*
 * Turns Revit curves into 2D DXF polyline vertices. Each Line or Arc becomes one vertex at its
 * tessellated start point, passed through DxfPointTransform.TranslatePoint1 with the given
 * Transform and cut down to X and Y. An arc's vertex also gets a bulge of tan(sweep/4), signed by
 * a cross-product test on its center, start, end or middle tessellated points. The list overloads
 * keep the curve order, so a curve's end is supplied by the next vertex's start.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using WDxf;
using WDxf.Entities;
namespace FENLARIA.SL.ExportDXF
{
    public static class RvtCurveUtils
    {
        //CONVERT VERTEX
        public static List<Polyline2DVertex> ConvertToVertex(this CurveArray curveArray, Transform transform)
        {
            List<Polyline2DVertex> res = new List<Polyline2DVertex>();
            // One vertex per curve, in input order, so the curves are expected to follow one
            // another end to start.
            foreach (Curve item in curveArray)
            {
                res.Add(ConvertToVertex(item, transform));
            }
            return res;
        }
        public static List<Polyline2DVertex> ConvertToVertex(this List<Curve> curveArray, Transform transform)
        {
            List<Polyline2DVertex> res = new List<Polyline2DVertex>();
            foreach (Curve item in curveArray)
            {
                res.Add(ConvertToVertex(item, transform));
            }
            return res;
        }


        public static Polyline2DVertex ConvertToVertex(this Curve curve, Transform transform)
        {
            Polyline2DVertex res;
            // The exact runtime type is compared, so only Line and Arc are handled and any other
            // curve kind throws below.
            if (curve.GetType() == typeof(Line))
            {
                res = ConvertToVertex((Line)curve, transform);
            }
            else if (curve.GetType() == typeof(Arc))
            {
                res = ConvertToVertex((Arc)curve, transform);
            }
            else
            {
                // The message text is a resource looked up by key, followed by the unsupported
                // curve type.
                throw new Exception($"{ResourceEmbeddedSrv.Instance.GetResource("45101401")}: {curve.GetType()}");
            }
            return res;
        }
        public static Polyline2DVertex ConvertToVertex(this Line line, Transform transform)
        {
            IList<XYZ> pnts = line.Tessellate();
            XYZ start = pnts.First();
            XYZ end = pnts.Last();
            // Only the start point is emitted, and no bulge is set, so the segment runs straight
            // to the next vertex.
            Vector3 pnt1 = DxfPointTransform.TranslatePoint1(start, transform, null);
            return new Polyline2DVertex(new Vector2(pnt1.X, pnt1.Y));
        }
        public static Polyline2DVertex ConvertToVertex(this Arc arc, Transform transform)
        {
            IList<XYZ> pnts = arc.Tessellate();
            XYZ start = pnts.First();
            XYZ end = pnts.Last();
            XYZ center = arc.Center;
            Vector3 pnt1 = DxfPointTransform.TranslatePoint1(start, transform, null);
            Vector3 pnt2 = DxfPointTransform.TranslatePoint1(center, transform, null);
            Vector3 pnt3 = DxfPointTransform.TranslatePoint1(end, transform, null);
            Polyline2DVertex res = new Polyline2DVertex(new Vector2(pnt1.X, pnt1.Y));
            float r = (float)arc.Radius;
            float arclength = (float)arc.Length;
            // The sweep angle in radians is arc length over radius, e.g. length 15.708 and radius
            // 10 give about 1.5708, a quarter turn.
            float radian = arclength / r;
            // Bulge is tan(sweep/4): a quarter turn gives tan(π/8) ≈ 0.414 and a half turn gives
            // tan(π/4) = 1.
            float bulge = (float)Math.Tan(radian / 4);
            var flag = GetDirectionOfPolarlineArcVertex(arc, pnts, r, arclength);
            // Below a half turn the sign comes from the side of the start-to-end chord on which
            // the center lies.
            if (flag != 0 && radian < Math.PI)
            {
                res.Bulge = bulge * flag;
            }
            else if (flag != 0 && radian >= Math.PI)
            {
                // From a half turn on, the sign is taken again from the start, center and middle
                // point test instead of the chord test.
                var flag2 = GetDirectionOfPolarlineArcVertex1(arc, pnts);
                if (flag2 != 0)
                {
                    res.Bulge = bulge * flag2;
                }
                else
                {
                    res.Bulge = bulge;
                }
            }
            else
            {
                // If the start, end and center are collinear, the direction comes from the start,
                // center and a middle point on the arc, as past a half turn.
                var flag2 = GetDirectionOfPolarlineArcVertex1(arc, pnts);
                res.Bulge = flag2 != 0 ? bulge * flag2 : bulge;
            }
            return res;
        }

        //CALCULATE DIRECTION OF POLYLINE
        private static int GetDirectionOfPolarlineArcVertex1(Arc a, IList<XYZ> b)
        {
            int res = 1;
            XYZ B = b.First();
            XYZ C = a.Center;
            // With five tessellated points the index is 2, a point inside the arc.
            var index = b.Count / 2;
            XYZ A = b.ElementAt(index);
            // Sign of the z part of (center − start) × (middle − start); positive maps to -1,
            // negative to 1, zero to 0.
            var sign = Math.Sign((C.X - B.X) * (A.Y - B.Y) - (C.Y - B.Y) * (A.X - B.X));

            if (sign == 1)
            {
                res = -1; //counter clock wised
            }
            else if (sign == -1)
            {
                res = 1; //clock wised
            }
            else
            {
                //sign = 0 // 3 diem thang hang
                res = 0;
            }
            return res;
        }
        private static int GetDirectionOfPolarlineArcVertex(Arc a, IList<XYZ> b, float c, float d)
        {
            int res = 1;
            XYZ C = b.First();
            XYZ B = b.Last();
            XYZ A = a.Center;
            float linggth2 = (float)(2 * Math.PI * c);
            float value = d / linggth2;
            var radian = DxfGeometryUtils.CalculateAngleBy2Points(A, C);
            var degree = DxfGeometryUtils.CalculateAngleBy2Points(A, B);
            // Sign of the z part of (end − start) × (center − start); positive maps to 1, negative
            // to -1, and 0 when the three points are collinear.
            var sgin = Math.Sign((B.X - C.X) * (A.Y - C.Y) - (B.Y - C.Y) * (A.X - C.X));
            if (sgin == 1)
            {
                res = 1; //counter clock wised
            }
            else if (sgin == -1)
            {
                res = -1; //clock wised
            }
            else
            {
                //sign = 0 // 3 diem thang hang
                res = 0;
            }

            return res;
        }


    }
}
