using Autodesk.Revit.DB;
using FENLARIA.DL.RevitAccess;

namespace FENLARIA.DL.Helpers
{
    /// <summary>
    /// Converts internal values (square feet, feet) into the active document's display units. It
    /// reads the format options afresh on every call, so unit changes are picked up.
    /// </summary>
    public static class UnitsHelper
    {
        /// <summary>
        /// Converte un valore dall'unità interna di Revit all'unità attiva del progetto.
        /// </summary>
        /// <param name="value">Valore in unità interne (ft²)</param>
        /// <returns>Valore convertito nell'unità visualizzata</returns>
        public static double ConvertFromInternalArea(double value)
        {
            try
            {
                // Needs an active document. If this or any later step throws, the catch returns
                // the input unchanged, still in internal units.
                Document doc = HostApp.GetSrv<IRevitDataProvider>().ActiveDocument;
                Units projectUnits = doc.GetUnits();

                FormatOptions formatOptions = projectUnits.GetFormatOptions(SpecTypeId.Area);
                // Example for square meters: 10 ft² gives 0.9290304, rounded to 0.93. Math.Round
                // rounds midpoints to even by default.
                ForgeTypeId currentUnit = formatOptions.GetUnitTypeId();

                // Conversione dal valore interno all'unità corrente
                double convertedValue = UnitUtils.ConvertFromInternalUnits(value, currentUnit);

                // Arrotonda a 2 decimali per una migliore leggibilità
                return Math.Round(convertedValue, 2);
            }
            catch (Exception ex)
            {
                // Log dell'errore per debugging
                SL.LogSrv.Instance.Error($"Errore durante conversione area: {ex.Message}");

                // In caso di errore, restituisci il valore originale
                return value;
            }
        }

        /// <summary>
        /// Ottiene il simbolo dell'unità di misura corrente in Revit.
        /// </summary>
        public static string GetAreaSymbol()
        {
            try
            {
                Document doc = HostApp.GetSrv<IRevitDataProvider>().ActiveDocument;
                Units projectUnits = doc.GetUnits();

                FormatOptions formatOptions = projectUnits.GetFormatOptions(SpecTypeId.Area);
                ForgeTypeId symbolId = formatOptions.GetSymbolTypeId();


                // A format without a unit symbol yields an empty string, not the fallback.
                return symbolId.Empty() ? string.Empty : LabelUtils.GetLabelForSymbol(symbolId);
            }
            catch (Exception ex)
            {
                // Log dell'errore per debugging
                SL.LogSrv.Instance.Error($"Errore durante conversione area: {ex.Message}");
                // Used only when reading the units throws. It is "m" followed by a resource text,
                // in brackets.
                return $"(m{SL.ResourceEmbeddedSrv.Instance.GetResource("Supercript_2")})";
            }
        }

        /// <summary>
        /// Converte un valore dall'unità interna di Revit all'unità attiva del progetto.
        /// </summary>
        /// <param name="value">Valore in unità interne (ft)</param>
        /// <returns>Valore convertito nell'unità visualizzata</returns>
        public static double ConvertFromInternalLength(double value)
        {
            try
            {
                Document doc = HostApp.GetSrv<IRevitDataProvider>().ActiveDocument;
                Units projectUnits = doc.GetUnits();

                FormatOptions formatOptions = projectUnits.GetFormatOptions(SpecTypeId.Length);
                // Example for meters: 10 ft gives 3.048, rounded to 3.05.
                ForgeTypeId currentUnit = formatOptions.GetUnitTypeId();

                // Conversione dal valore interno all'unità corrente
                double convertedValue = UnitUtils.ConvertFromInternalUnits(value, currentUnit);

                // Arrotonda a 2 decimali per una migliore leggibilità
                return Math.Round(convertedValue, 2);
            }
            catch (Exception ex)
            {
                // Log dell'errore per debugging
                SL.LogSrv.Instance.Error($"Errore durante conversione area: {ex.Message}");

                // In caso di errore, restituisci il valore originale
                return value;
            }
        }

        /// <summary>
        /// Ottiene il simbolo dell'unità di misura corrente in Revit.
        /// </summary>
        public static string GetLengthSymbol()
        {
            // There is no try/catch here, so errors from the document or the unit lookup reach the
            // caller.
            Document doc = HostApp.GetSrv<IRevitDataProvider>().ActiveDocument;
            Units projectUnits = doc.GetUnits();

            FormatOptions formatOptions = projectUnits.GetFormatOptions(SpecTypeId.Length);
            ForgeTypeId symbolId = formatOptions.GetSymbolTypeId();

            if (!symbolId.Empty())
            {
                return LabelUtils.GetLabelForSymbol(symbolId);
            }

            // Returned when the length format has no symbol.
            return "(m)";
        }
    }
}
