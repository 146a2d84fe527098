namespace FENLARIA.PL.Windows
{
    /// <summary>
    /// Keys of the texts the export and area-scheme window titles are made of, translated
    /// through ResourceEmbeddedSrv.
    /// </summary>
    public static class RESOURCE_NAME
    {
        public const string PluginName = nameof(PluginName);
        public const string Documents_ExportSchemas = nameof(Documents_ExportSchemas);
        public const string FileTypes_Schemas = nameof(FileTypes_Schemas);
    }
}

namespace FENLARIA.MISC.LOC
{
    /// <summary>
    /// Log lines of the welcome splash window, one for each way it closes.
    /// </summary>
    public static class ProstavitelTAKRemasterLoc
    {
        public const string Wellcome_3 = "Welcome window closed with Escape";
        public const string Wellcome_4 = "Welcome window closed by a click on the image";
        public const string Wellcome_5 = "Welcome window closed after its delay";
    }
}
