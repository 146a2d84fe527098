namespace FENLARIA.Properties
{
    /// <summary>
    /// Texts of the PL screens. It stands in FENLARIA.Properties, next to ApplicationText and
    /// ExceptionText: a namespace FENLARIA.PL.Properties would hide FENLARIA.Properties from the
    /// PL files that write Properties.ExceptionText.
    /// </summary>
    public static class Resources
    {
        public static string SaveFileDialogFilter => "Excel (*.xlsx)|*.xlsx|CSV (*.csv)|*.csv";

        public static string ExportTableSaveFileDialogTitle => "Export warnings";

        public static string Hyphen => "-";
    }
}
