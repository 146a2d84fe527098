/*
 * Compile-time string constants: user-facing message texts, some of them composite format
 * templates with numbered placeholders, plus identifiers, names, remote addresses and paths for
 * the ribbon, dock pane, catalog storage and document data storage. Because every member is const,
 * its value is copied into each assembly that uses it at compile time, so a changed value only
 * takes effect in callers after they are rebuilt.
 */
namespace RENTERIX
{
    /// <summary>
    /// Entries containing {0}, {1} or {2} are composite format strings, and a formatter given fewer
    /// arguments than the highest placeholder index plus one throws FormatException.
    /// </summary>
    public static class MSG
    {
        public const string MSG_INFO_NEW_WEB_CATALOG_OK = "New web catalog updated successfully";
        public const string MSG_INFO_NEW_WEB_CATALOG_ERR = "Can not update current catalog!";
        /// <summary>
        /// Needs three arguments in the order name, version, created date, and the \n puts the
        /// question and the details on separate lines.
        /// </summary>
        public const string MSG_INFO_NEW_WEB_CATALOG = "You want to install a newer catalog\nName {0} Version {1} Created date {2}";
        public const string MSG_INFO_CAT_UPDATED_SUCCESSFULLY = "Catalog \"{0}\" updated successfully";
        public const string MSG_INFO_RVT_SELECTED_ITEMS = "Selcted {0} items";
        public const string MSG_INFO_REPORT_CALCULATED_SUCCESSFULLY = "Report calculated successfully";
        public const string MSG_INFO_CAT_SETTINGS_SAVED = "Application Settings saving succesfully";
        public const string MSG_INFO_DELETE_CAT = "Are you sure you want to delete {0}";

        public const string MSG_WRN_CATALOG_NOT_FOUND = "Catalog not found.";      
        public const string MSG_WRN_COMMON = "Sorry, we can't launch the app";       
        public const string MSG_WRN_CANT_SAVE_RVT_PARAMS_MAP = "Can't save parameter map";  
        /// <summary>
        /// Expects one argument, which is placed inside the sentence.
        /// </summary>
        public const string MSG_WRN_CANT_SHOW_ELEMENTS = "Pleas return to {0} progect";
        public const string MSG_WRN_CANT_ADD_COLUMN_TYPE = "Can not add {0}";      
        public const string MSG_WRN_NO_SELECTED_RVT_ELMNT = "You need select revit element(s)";          
        public const string MSG_WRN_NEED_ADD_COLUMN_TYPE = "Need to add {0}";      
        public const string MSG_WRN_DUPLICATE_VALUE = "Duplicate type {0}";


    }

    /// <summary>
    /// Identifiers and locations are kept apart from the message texts in MSG.
    /// </summary>
    public static class SD
    {
        /// <summary>
        /// Identifier strings in GUID form, used as given; changing one makes it a different
        /// identifier.
        /// </summary>
        public const string APP_UID = "c43d4df8-c373-47fc-914f-5cc65cb981b8";

        public const string APP_RIBBON_NAME = "Teken+";

        public const string DOCK_PANE_ID = "4fc2240c-906e-4502-96ec-a369d5464366";

        /// <summary>
        /// The catalog data file and its JSON metadata are kept as two separate addresses, so
        /// changing the catalog location means editing both together.
        /// </summary>
        public const string APP_UPDATE_CAT_URI_DATA = "https://catalog-storage.example/apps/revit_elvadex/catalogs/RVT_NOT_ELVADEX.tcat";
        public const string APP_UPDATE_CAT_URI_METADATA = "https://catalog-storage.example/apps/revit_elvadex/catalogs/RVT_NOT_ELVADEX_META.json";

        public const string APP_DATA_DIR_NAME = "APP_DATA";

        public const string APP_RIBBON_PANEL1_NAME = "Common";
        public const string APP_RIBBON_PANEL2_NAME = "Catalog";

        /// <summary>
        /// The verbatim absolute path ends with a backslash, so a file name can be appended
        /// directly without adding a separator.
        /// </summary>
        public const string HELP_CONTENT_PATH = @"C:\ProgramData\Autodesk\ApplicationPlugins\JALVORO.bundle\Contents\";

        /// <summary>
        /// Relative paths under the APP_DATA directory that only become usable once combined with a
        /// base directory.
        /// </summary>
        public const string APP_CATALOG_DIR_NAME = @"APP_DATA\catalogs";
        public const string MAIN_PANEL_TITLE = "LorriTo BIM CAT. MNGR.";
        /// <summary>
        /// These two constants hold the same text, one written as a verbatim string and one with
        /// escaped backslashes.
        /// </summary>
        public const string APP_UNITS_RVT_CATALOG_PATH = @"APP_DATA\umapper.json";
        public const string APP_UNITS_RVT_CATALOG_PATH_R = "APP_DATA\\umapper.json";

        /// <summary>
        ///  Date Storage Vendor ID
        /// </summary>
        public const string RVT_VENDOR_ID = "ELLERIA";
        /// <summary>
        /// Date Storage UID
        /// </summary>
        public const string RVT_DATA_STORE_UID = "47416513-1915-40A9-80CD-FA88F925B0E5";
        /// <summary>
        ///  Date Storage Name Schema
        /// </summary>
        public const string RVT_DATA_SCHEMA_NAME = "ELLERIA_SCHEME_NAME";
        /// <summary>
        /// Date Storage Name Field
        /// </summary>
        public const string RVT_DATA_FIELD_NAME = "ELLERIA_DATA_FIELD_NAME";
        /// <summary>
        /// Date Storage Doc Field
        /// </summary>
        public const string RVT_DATA_FIELD_DOC = "ELLERIA_DATA_FIELD_DOC";
        /// <summary>
        /// Date Storage Describes
        /// </summary>
        public const string RVT_DATA_SCEMA_DESC = "ELLERIA_CATALOG";
    }
}
