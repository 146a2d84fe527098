/*
 * Holds small helpers for DXF export from a Revit model: a wrapper around a sheet, a
 * source-to-target scale ratio, and conversion of a Revit point into a DXF coordinate.
 */
using Autodesk.Revit.DB;
using WDxf;

namespace FENLARIA.SL.ExportDXF;

public class SheetBoundary
{
    private ViewSheet sheet;

    private Vector2 position;

    private ViewSheet Sheet
    {
        get
        {
            ViewSheet result = default(ViewSheet);
            result = sheet;
            return result;
        }
        set
        {
            sheet = value;
        }
    }

    private Vector2 Position
    {
        get
        {
            Vector2 result = default(Vector2);
            result = position;
            return result;
        }
        set
        {
            position = value;
        }
    }



    /// <summary>
    /// Stores the sheet, then reads its Outline and discards the result.
    /// </summary>
    public SheetBoundary(ViewSheet rvtSheet)
    {
        Sheet = rvtSheet;
        CreateBuilder();
    }

    private void CreateBuilder()
    {
        _ = ((View)Sheet).Outline;
    }
}
public class ExportScale
{
    private int mScaleSrc = 1;

    private int mScaleTrg = 1;

    public int ScaleSrc
    {
        get
        {
            int result = default(int);
            result = mScaleSrc;
            return result;
        }
        set
        {
            mScaleSrc = value;
        }
    }

    public int ScaleTrg
    {
        get
        {
            int result = default(int);
            result = mScaleTrg;
            return result;
        }
        set
        {
            mScaleTrg = value;
        }
    }

    /// <summary>
    /// Both parts of the ratio default to 1, so an instance built without arguments prints "1:1".
    /// </summary>
    public ExportScale(int scaleSrc = 1, int scaleTrg = 1)
    {
        ScaleSrc = scaleSrc;
        ScaleTrg = scaleTrg;
    }

    /// <summary>
    /// Prints the ratio as source, colon, target, so scales 1 and 100 give "1:100".
    /// </summary>
    public override string ToString()
    {
        _ = string.Empty;
        return $"{ScaleSrc}:{ScaleTrg}";
    }
}
public class DxfPointTransform
{
    /// <summary>
    /// Applies the inverse of t1 to the point, converts X and Y from Revit internal units to
    /// centimetres, and sets Z to 0 in the result.
    /// </summary>
    public static Vector3 TranslatePoint1(XYZ p1, Transform t1, DxfExportBuilder DxfExportBuilder = null)
    {
        double mX;
        double mY;
        Transform inverseTransform = t1.Inverse;
        XYZ point = ExportTransformUtils.TransformPoint(p1, inverseTransform);
        double num = UnitUtils.ConvertFromInternalUnits(point.X, UnitTypeId.Centimeters);
        double num2 = UnitUtils.ConvertFromInternalUnits(point.Y, UnitTypeId.Centimeters);
        mX = num;
        mY = num2;
        return new Vector3(mX, mY, 0.0);
    }
}
