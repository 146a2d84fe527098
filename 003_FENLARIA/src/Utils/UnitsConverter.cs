namespace FENLARIA.Utils;
/// <summary>
/// Extension methods on double; the factors are fixed constants.
/// </summary>
public static class UnitsConverter
{
    /// <summary>
    /// 0.3048 m per foot is exact: 10 ft → 3.048 m.
    /// </summary>
    public static double FeetsToMeters(this double value) { return value * 0.3048; }
    public static double FeetsToCentimeters(this double value) { return value * 30.48; }
    public static double CentimetersToFeets(this double value) { return value / 30.48; }
    /// <summary>
    /// The factor is rounded, so 1 m² → 10.76391 ft².
    /// </summary>
    public static double MetersSquareToFeetsSquare(this double value) { return value * 10.76391; }//square meters and square feet
    /// <summary>Revit's internal square feet to square meters: 10.76391 ft² → 1 m².</summary>
    public static double ConvertFromInternalArea(this double value) { return value * 0.09290304; }
}
