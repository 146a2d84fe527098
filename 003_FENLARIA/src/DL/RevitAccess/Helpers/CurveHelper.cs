/*
 * Gives the midpoint of a Line or Arc boundary curve and throws for any other curve type.
 */
using Autodesk.Revit.DB;
using System;

namespace FENLARIA.DL.RevitAccess.Helpers
{
    public static class CurveHelper
    {
        public static XYZ GetCurveCenter(this Curve curve)
        {
            switch (curve)
            {
                case Line line:
                    return (line.GetEndPoint(0) + line.GetEndPoint(1)) / 2.0;

                case Arc arc:
                    // Normalized parameter 0.5 is halfway along the arc, not the midpoint of its
                    // chord.
                    return arc.Evaluate(0.5, true);

                default:
                    throw new Exception("Кривая не поддерживается!");
            }
        }
    }
}
