/*
 * Has the user pick a point in the active Revit view and returns its X and Y in whole centimeters,
 * in the internal, project or shared coordinate system.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FENLARIA.DL.Models;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.DL.RevitAccess.Helpers;

public static class RevitCoordinationHelper
{
    public static async Task<double[]?> PickPoint(COORD_SYSTEM coordSystem)
    {
        IRevitDataProvider revitDataProvider = HostApp.GetSrv<IRevitDataProvider>();
        IRevitElementRepository revitElementRepository = HostApp.GetSrv<IRevitElementRepository>();
        double[] result = new double[2];
        XYZ point = new XYZ();
        try
        {
            // The pick runs inside the runner's callback, which supplies the UIApplication. Any
            // exception that reaches this method is logged and returns null instead of
            // coordinates.
            await revitDataProvider.ExternalEventRunner.Run((uiapp) =>
            {
                UIDocument uiDoc = uiapp.ActiveUIDocument;
                point = uiDoc.Selection.PickPoint();
            });
        }
        catch (Exception ex)
        {
            LogSrv.Instance.Error(ex.Message ?? "");
            return null;
        }
        BasePoint bp = revitElementRepository.GetProjectBasePoint(null);
        XYZ move = XYZ.Zero;
        switch (coordSystem)
        {
            case COORD_SYSTEM.SHARED:
                // For shared coordinates, the inverse of the active location's total transform
                // maps the internal point into the shared system.
                Transform trans = revitDataProvider.ActiveDocument.ActiveProjectLocation.GetTotalTransform();
                point = trans.Inverse.OfPoint(point);
                break;
            case COORD_SYSTEM.PROJECT:
                // For project coordinates, the base point's position is subtracted. For example, a
                // point at X 10 with the base point at X 4 gives X 6.
                move = bp.Position.Negate();
                break;
            case COORD_SYSTEM.INTERNAL:
                break;
        }
        point += move;
        // Feet become centimeters rounded to whole numbers, and Z is dropped.
        result[0] = Math.Round(point.X.FeetsToCentimeters(), 0);
        result[1] = Math.Round(point.Y.FeetsToCentimeters(), 0);
        return result;
    }
    
    public static XYZ GetRotated(this XYZ dir, double angle)
    {
        double cos = Math.Cos(angle);
        double sin = Math.Sin(angle);
        // Rotates the vector counterclockwise about Z by angle radians, so (1,0,0) at π/2 gives
        // about (0,1,0).
        return new XYZ(dir.X * cos - dir.Y * sin, dir.X * sin + dir.Y * cos, dir.Z);
    }
}
