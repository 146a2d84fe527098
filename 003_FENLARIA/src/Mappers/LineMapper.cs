/*
 * Turns a Revit Line into a LineBM by keeping the X and Y of its two endpoints and dropping the Z
 * coordinate.
 */
using FENLARIA.BL.Models;
using FENLARIA.PL.Models;

namespace FENLARIA.Mappers
{
    public static class LineMapper
    {
        public static LineBM ToBusiness(this Autodesk.Revit.DB.Line obj)
        {
            // GetEndPoint(0) is the start of the line and GetEndPoint(1) the end.
            return new LineBM()
            {
                StartPoint = new BasePoint
                (
                    obj.GetEndPoint(0).X,
                    obj.GetEndPoint(0).Y
                ),
                EndPoint = new BasePoint
                (
                    obj.GetEndPoint(1).X,
                    obj.GetEndPoint(1).Y
                ),
            };
        }
    }
}
