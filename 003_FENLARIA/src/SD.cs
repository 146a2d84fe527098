/*
 * Shared constants for the add-in: ribbon labels and command ids, geometry and sheet limits,
 * extensible storage schema ids, local and remote data file paths, translation keys and municipal
 * DXF attribute tags. Const members are fixed at compile time. The static readonly and plain
 * static fields are set in the order they appear when SD is first used, so a field built from
 * another must stay below it. Fields that read HostApp, JO_Munis or the environment take those
 * values at that moment.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace FENLARIA
{
    public static class SD
    {
        /// <summary>
        /// application uid
        /// </summary>
        public static string APP_UID = "fb9bcb13-0a06-43e1-926f-ae6eae660f96";
        public static string RIBBON_NAME = "Auto-Area";
        public static string RIBBON_PANEL_NAME = "Data-Store";

        public static string RIBBON_CMD_AAREA_PANEL_DATA_STORE_TEXT = "Canvas";
        public static string RIBBON_CMD_AAREA_SHARED_PARAM_TEXT = "Add Shared Parameter";

        public static string RIBBON_CMD_AAREA_PANEL_SHOW = "Hide/Show";

        public static string RIBBON_PANEL_NAME_AUTO_AREA = "Split-Island by Area";
        public static string RIBBON_CMD_AAREA_PANEL_SPLIT_AREA = "Split-Island by Area";
        public static string RIBBON_CMD_AAREA_PANEL_AREA_BOUNDARY_TEXT = "Area boundary";
        static public string RIBBON_CMD_AAREA_PANEL_ELLIPSE_TEXT = "Area Ellipse Creator";
        static public string RIBBON_CMD_AAREA_PANEL_SPLINE_TEXT = "Area Spline Creator";
        static public string RIBBON_LIST_BUTTON_1_ID = "Area Boundaries Export"; //Export
        static public string RIBBON_LIST_BUTTON_1_ID_AREA_TAG = "Area Tag Data Export"; //Export
        public static string RIBBON_CMD_AAREA_PANEL_AREA_ADD_TEXT = "Generate Area Tags";
        public static string RIBBON_CMD_AAREA_PANEL_AREA_TAG_TEXT = "Update Area Value";
        public static string RIBBON_CMD_AAREA_PANEL_MULTIAREA_SET = "Create Multi-Area";
        public static string SERVICE_RIBBON_PANEL_NAME = "Service"; //Service

        public static string CMD_AAREA_PANEL_SHOW_HIDE_ID = "CMD_AAREA_PANEL_SHOW_HIDE";
        public static string CMD_AAREA_PANEL_AREA_BOUNDARY_ID = "CMD_AAREA_PANEL_AREA_BOUNDARY";
        public static string CMD_AAREA_PANEL_AREA_ADD_ID = "CMD_AAREA_PANEL_AREA_ADD";
        public static string CMD_AAREA_PANEL_AREA_TAG_ID = "CMD_AAREA_PANEL_AREA_TAG";
        public static string CMD_AAREA_PANEL_ISLAND_SPLIT_ID = "CMD_AAREA_PANEL_ISLAND_SPLIT";
        public static string CMD_AAREA_PANEL_MULTI_AREA_SET_ID = "CMD_AAREA_PANEL_MULTI_AREA_SET";

        //===========================
        // Statuses Definitions
        //===========================
        public static string STATUS_MANAGER_MSG_READY = "Ready &gt; &gt;";
        //===========================
        // Dialog Messages
        //===========================
        public static string DIALOG_MSG_WRN_MODEL_IS_FAMILY = "The opened model is a family file.\r\nThe Auto-Area API works only for Project Files.";
        //===========================
        // Exception Messages
        //===========================
        /// <summary>
        /// Failed to retrieve Dock Pane with message number OA-00001.
        /// </summary>
        public static string EXCEPTION_FAIL_RETRIEVE_DOCK_PANE = "Failed to retrieve Dock Pane\nwith message number OA-00001.";

        //TEST
        public static string CMD_AAREA_PANEL_TEST_ID = "CMD_AAREA_PANEL_TEST";
        public static string CMD_AAREA_PANEL_TEST_TEXT = "Test";
        public static string CMD_AAREA_PANEL_DATA_STORE_ID = "CMD_AAREA_PANEL_DATA_STORE";

        public static string CMD_AAREA_SHARED_PARAM_ID = "CMD_AAREA_SHARED_PARAM";
        static public string CMD_AAREA_PANEL_ELLIPSE_ID = "CMD_AAREA_PANEL_ELLIPSE";
        static public string CMD_AAREA_PANEL_SPLINE_ID = "CMD_AAREA_PANEL_SPLINE";

        static public string CMD_AAREA_PANEL_AREA_PLAN_ID = "CMD_AAREA_PANEL_AREA_PLAN";
        public static string CMD_AAREA_PANEL_AREA_PLAN_TEXT = "Area Plan";
        
        public const double MIN_LINE_LENGTH = 0.002604166667;
        public const double SLOPE_TOLERANCE = 1E-10;
        public const double PARALLEL_CHECK_TOLERANCE = 0.001;
        public const double POINT_EQUALS_TOLERANCE = 0.02;
        public const double POINT_TOLERANCE = 0.01;
        public const double GAP_TOLERANCE = 0.05;
        /// <summary>
        /// 0.5 is the cosine of 60 degrees, so a cosine compared against it separates angles at 60
        /// degrees.
        /// </summary>
        public const double COS_ANGLE_THR = 0.5;
        public const double ARC_CHORD_ERR = 0.01;
        public const double MIN_AREA_SIZE = 2.15278;
        public const double DOUBLE_TOLERANCE = 1E-06;
        public const double ALGORITHM_LENTH_BRAKE = 0.5;
        public const int ALGORITHM_COUNT_BRAKE = 5;

        /// <summary>
        /// 32.8084 feet is 10 m.
        /// </summary>
        public const double SHEET_MAX_LENGTH_FT = 32.8084;
        /// <summary>
        /// 2.95276 feet equals 90 cm, the same height as SHEET_MAX_HEIGHT_CM, so the two values
        /// have to be changed together.
        /// </summary>
        public const double SHEET_MAX_HEIGHT_FT = 2.95276;
        public const double SHEET_MAX_HEIGHT_CM = 90;
        /// <summary>
        /// The _JER_ length is 1500 cm; the _COM_, _COM2_ and _TEL_ lengths are all 1400 cm.
        /// </summary>
        public const double SHEET_MAX_LENGTH_COM_CM = 1400;
        public const double SHEET_MAX_LENGTH_COM2_CM = 1400;
        public const double SHEET_MAX_LENGTH_JER_CM = 1500;
        public const double SHEET_MAX_LENGTH_TEL_CM = 1400;
        public const double SHEET_HOR_OFFSET_CM = 2;
        public const double SHEET_VER_OFFSET_CM = 2;
        public const double JERUSALEM_PLAN_FRAME_X_OFFSET_CM = 12;
        public const double JERUSALEM_PLAN_X_OFFSET_CM = 6;
        public const int TEXT_TRIMMING_MAX_CHAR_NUMBER = 12;

        /// <summary>
        /// Revit's extensible storage finds a schema by its GUID. If one of these values changes,
        /// data already stored under it is no longer found.
        /// </summary>
        public static readonly Guid BOUNDARIES_LINE_SCHEMA_GUID = new Guid("BBCEB134-1126-453b-A168-BCC77F013A19");
        public const string BOUNDARIES_LINE_SCHEMA_NAME = "AreaBoundaryCreator";

        /// <summary>
        /// ELLERIA_REV_ARea: A60821BA-0DD1-47B0-8370-F5F87F10A34A
        /// </summary>
        public static readonly Guid OLD_SCHEMA_GUID = new Guid("A60821BA-0DD1-47B0-8370-F5F87F10A34A");
        public const string OLD_SCHEMA_NAME = "ELLERIA_REV_AArea";

        /// <summary>
        /// ELLERIA_REV_AArea_V2: A70B1872-301A-4881-9724-D4A2E21E7BCB
        /// </summary>
        public static readonly Guid NEW_SCHEMA_GUID = new Guid("A70B1872-301A-4881-9724-D4A2E21E7BCB");
        public const string NEW_SCHEMA_NAME = "ELLERIA_REV_AArea_V2";

        //------------------------------------------
        // Area Plan Settings & ExtData Schema Constants
        //------------------------------------------
        /// <summary>
        /// Window identifier for schema conflict dialog
        /// </summary>
        public const string SCHEMA_CONFLICT_DIALOG_ID = "TaskDialog_Schema_Conflict_Load";

        /// <summary>
        /// url desctination
        /// </summary>
        public const string HELP_URL = "https://autoarea-help.example";
       
        /// <summary>
        /// Built once when SD is initialized, as HELP_URL + "/" + HostName + "-" + Year +
        /// "-api-auto-area/". HostApp must be able to give these values before SD is first touched.
        /// </summary>
        public static readonly string HTML_HELP_URL = $"{HELP_URL}/{HostApp.HostName}-{HostApp.Year}-api-auto-area/";

        public static string BASE_FAMILY_TEMPLITE_PATH = "//files-server.example/Applications/Revit/2021/RISHUMLIM/FAMILIES";

        /// <summary>
        /// Both template paths are combined from BASE_FAMILY_TEMPLITE_PATH during type
        /// initialization, so assigning a new base later doesn't change them.
        /// </summary>
        public static string TITLE_BLOCK_TEMPLATE_IMPERIAL_PATH = Path.Combine(BASE_FAMILY_TEMPLITE_PATH, "ELLERIA_REVIT_TITLE_BLOCK_TEMPLATE_IMPERIAL.rfa");
        public static string TITLE_BLOCK_TEMPLATE_METRIC_PATH = Path.Combine(BASE_FAMILY_TEMPLITE_PATH, "ELLERIA_REVIT_TITLE_BLOCK_TEMPLATE_METRIC.rfa");

        public const string DEFAULT_TITLEBLOCK_FAMILY_NAME = "area_sheet.rfa";
        public const string DEFAULT_BACKUP_TITLEBLOCK_FAMILY_NAME = "area_sheet.0001.rfa";

        public const string TITLEBLOCK_LENGTH_PARAM_NAME = "Length";
        public const string TITLEBLOCK_HEIGHT_PARAM_NAME = "Height";

        public const string AREA_COLOR_FILL_SCHEMA_NAME = "LorriTo Area";
        /// <summary>
        /// Matches the integer value of Revit's ElementId.InvalidElementId, written as text.
        /// </summary>
        public const string INVALID_ID_VALUE = "-1";
        public const string REVIT_TEMP_LEVEL_NAME = "Temp. Level 1";
        public const string REVIT_VEIW_TEMPLANE_PARAM_NAME = "View Template";
        
        public const string REVIT_MODEL_DISPLAY_PARAM_NAME = "Model Display";

        /// <summary>
        /// Holds only the Areas category.
        /// </summary>
        public static readonly List<BuiltInCategory> SELECTION_CATEGORY_COLLECTION = new List<BuiltInCategory>() { 
            BuiltInCategory.OST_Areas,
        };
        
        public const double ZOOM_BOX_HALF_WIDTH = 8.2021;
        
        /// <summary>
        /// Revit identifies a dockable pane by a GUID, so this value must stay the same wherever
        /// the pane is registered or looked up.
        /// </summary>
        public static readonly Guid MAIN_DOC_PANE_GUID = new Guid("DEAAAC97-102F-4417-B2DD-DB0F99484270");
            
        public const double STATUS_REFRESH_TIME = 20000;

        private const string APP_DATA_FOLDER_NAME = "APP_DATA";
        private const string AREA_PLAN_SETTINGS_FILE_NAME = "area-plan-settings.json";
        private const string APP_CONFIG_FILE_NAME = "app-conf.json";
        public const string APP_CONFIG_FILE_VERSION = "1.0.0";

        /// <summary>
        /// Directory for application data and area plan settings
        /// </summary>
        public static readonly string APP_DATA_FOLDER_PATH = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), 
            APP_DATA_FOLDER_NAME);

        /// <summary>
        /// Must stay below APP_DATA_FOLDER_PATH. If it is moved above, static initialization passes
        /// null to Path.Combine, which throws and leaves SD unusable. The config path and the local
        /// data paths below follow the same rule.
        /// </summary>
        public static readonly string AREA_PLAN_SETTINGS_FILE_PATH = Path.Combine( 
            APP_DATA_FOLDER_PATH,
            AREA_PLAN_SETTINGS_FILE_NAME);

        public static readonly string APP_CONFIG_FILE_PATH = Path.Combine(
            APP_DATA_FOLDER_PATH,
            APP_CONFIG_FILE_NAME);

        /// <summary>
        /// Default export folder:  <see cref="AppConfig"/> class needed
        /// </summary>
        public static readonly string DEFAULT_EXPORT_PATH = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        /// <summary>
        /// Remote base for the municipal data files; the three MINI_*_DATA_PATH fields append file
        /// names to it.
        /// </summary>
        public const string MINI_BASE_URL = "https://data-store.example/apps/revit_autoarea/data";

        private const string COMMON_DATA_FILE_NAME = "common.json";
        private const string JERUS_DATA_FILE_NAME = "jerusalem.json";
        private const string TEL_AVIV_DATA_FILE_NAME = "telaviv.json";

        public static readonly string MINI_COMMON_DATA_PATH = Path.Combine(MINI_BASE_URL, COMMON_DATA_FILE_NAME);
        public static readonly string MINI_JERUS_DATA_PATH = Path.Combine(MINI_BASE_URL, JERUS_DATA_FILE_NAME);
        public static readonly string MINI_TEL_AVIV_DATA_PATH = Path.Combine(MINI_BASE_URL, TEL_AVIV_DATA_FILE_NAME);

        /// <summary>
        /// Local copies of the same three files inside APP_DATA, with the same file names as the
        /// remote ones.
        /// </summary>
        public static readonly string MINI_COMMON_DATA_PATH_LOCAL = Path.Combine(APP_DATA_FOLDER_PATH, COMMON_DATA_FILE_NAME);
        public static readonly string MINI_JERUS_DATA_PATH_LOCAL = Path.Combine(APP_DATA_FOLDER_PATH, JERUS_DATA_FILE_NAME);
        public static readonly string MINI_TEL_AVIV_DATA_PATH_LOCAL = Path.Combine(APP_DATA_FOLDER_PATH, TEL_AVIV_DATA_FILE_NAME);

        public const string MUNI_COMMON_NAME = "Common";
        public const string MUNI_JERUS__NAME = "Jerusalem";
        public const string MUNI_TEL_AVIV_NAME = "Tel-Aviv";


        /// <summary>
        /// Keyed by bare file name, not by full path: "telaviv.json" gives "Tel-Aviv" and
        /// "common.json" gives "Common".
        /// </summary>
        public static readonly Dictionary<string, string> MUNI_NAME_DICT =
            new Dictionary<string, string>
            {
                { COMMON_DATA_FILE_NAME, MUNI_COMMON_NAME },
                { JERUS_DATA_FILE_NAME, MUNI_JERUS__NAME },
                { TEL_AVIV_DATA_FILE_NAME, MUNI_TEL_AVIV_NAME }
            };

        
        //===========================
        // Mini Studio Calculation Settings
        //===========================
        // Scheme
        public const string AREA_SCHEME_RENTABLE_NAME = "Rentable";
        public const string AREA_SCHEME_GROSS_BUILD_NAME = "Gross Building";

        /// <summary>
        /// Taken from JO_Munis when SD is initialized, like the other *_BLOCK_NAME fields below.
        /// </summary>
        public static readonly string COMMON_AREA_BLOCK_NAME = JO_Munis.COMMON_AREA_BLOCK_NAME;
        public static readonly string COMMON_PROJECT_BLOCK_NAME = JO_Munis.COMMON_PROJECT_BLOCK_NAME;
        public static readonly string COMMON_FLOOR_BLOCK_NAME = JO_Munis.COMMON_FLOOR_BLOCK_NAME;
        
        public static readonly string JERUSALEM_AREA_BLOCK_NAME = JO_Munis.JERUSALEM_AREA_BLOCK_NAME;
        public static readonly string JERUSALEM_PROJECT_BLOCK_NAME = JO_Munis.JERUSALEM_PROJECT_BLOCK_NAME;
        public static readonly string JERUSALEM_FLOOR_BLOCK_NAME = JO_Munis.JERUSALEM_FLOOR_BLOCK_NAME;
        
        public static readonly string TELAVIV_AREA_BLOCK_NAME = JO_Munis.TELAVIV_AREA_BLOCK_NAME;
        public static readonly string TELAVIV_FLOOR_BLOCK_NAME = JO_Munis.TELAVIV_FLOOR_BLOCK_NAME;
        
        public static string PARAMETER_SEPARATOR = ";$$$";
        public static string VALUE_SEPARATOR = "=";

        // Building for Gross Building List
        public const string BUILDING_AUTOGENERATE_NAME = "Autogenerated Building";
        /// <summary>
        /// Ends in ": " so the failure detail can be appended directly.
        /// </summary>
        public static string CREATE_RIBBON_EXCEPTION = "Failed to create the Auto-Area ribbon: ";
        /// <summary>Automation name of the host's area tag button, whose icons the ribbon may borrow.</summary>
        public static string RIBBON_LIST_BUTTON_1_AUTOMATION_NAME = "Tag Area";
        /// <summary>
        /// Folder the municipal data files are downloaded from (file names are appended). The
        /// AUTOAREA_DATA_URL environment variable points it at another server.
        /// </summary>
        public static string GITHUB_DATA_FOLDER_URL = Environment.GetEnvironmentVariable("AUTOAREA_DATA_URL") ?? MINI_BASE_URL + "/";

        // Keys of translated texts (lang/res-tr.json).
        public const string EXCEPTION_MSG_APP_ERR = nameof(EXCEPTION_MSG_APP_ERR);
        /// <summary>
        /// Each key's value is its own identifier through nameof; for example, WINDOW_TITLE holds
        /// "WINDOW_TITLE". Renaming one of these constants changes the key that is looked up.
        /// </summary>
        public const string MAIN_PANEL_TITLE = nameof(MAIN_PANEL_TITLE);
        public const string MSG_PROJ_MNGR_ERR_UNDEFINED = nameof(MSG_PROJ_MNGR_ERR_UNDEFINED);
        public const string MSG_UNABLE_READ_APP_SETTINGS = nameof(MSG_UNABLE_READ_APP_SETTINGS);
        public const string MSG_UNABLE_WRITE_APP_SETTINGS = nameof(MSG_UNABLE_WRITE_APP_SETTINGS);
        public const string WINDOW_TITLE = nameof(WINDOW_TITLE);
        public const string WRN_MODEL_IS_FAMIL = nameof(WRN_MODEL_IS_FAMIL);
        public const string TELAVIV_BM_HEIGHT_ALIAS = nameof(TELAVIV_BM_HEIGHT_ALIAS);
        /// <summary>
        /// Semicolon followed by a space.
        /// </summary>
        public const string SEMICOLON = "; ";

        // Attribute tags of the municipal DXF blocks, filled from the plans' and areas' data.
        public const string BUILDING_NAME = nameof(BUILDING_NAME);
        /// <summary>
        /// Through nameof each tag equals its identifier; for example, FLOOR_NUM is "FLOOR_NUM".
        /// The tags must match the DXF blocks' attribute tags exactly, so renaming a constant
        /// renames its tag.
        /// </summary>
        public const string BUILDING_NUM = nameof(BUILDING_NUM);
        public const string BUILDING_NUM_REAL = nameof(BUILDING_NUM_REAL);
        public const string COORDINATE_X = nameof(COORDINATE_X);
        public const string COORDINATE_Y = nameof(COORDINATE_Y);
        public const string ELEVATION = nameof(ELEVATION);
        public const string FLOOR_NUM = nameof(FLOOR_NUM);
        public const string HEIGHT = nameof(HEIGHT);
        public const string HEIGHT_ABS = nameof(HEIGHT_ABS);
        public const string IS_UNDERGROUND = nameof(IS_UNDERGROUND);
        public const string ROOM_NAME = nameof(ROOM_NAME);
        public const string SUBTABLE_ELEVATION = nameof(SUBTABLE_ELEVATION);
        public const string SUBTABLE_FLOOR_NAME = nameof(SUBTABLE_FLOOR_NAME);
        public const string TELAVIV_BM_APARTMENT = nameof(TELAVIV_BM_APARTMENT);
        public const string TELAVIV_BM_AREA_ID = nameof(TELAVIV_BM_AREA_ID);
        public const string TELAVIV_BM_HEIGHT = nameof(TELAVIV_BM_HEIGHT);
        public const string TELAVIV_BM_HETER = nameof(TELAVIV_BM_HETER);
        public const string TELAVIV_BM_USAGE_TYPE_NEW = nameof(TELAVIV_BM_USAGE_TYPE_NEW);
        public const string TELAVIV_BM_USAGE_TYPE_PREV = nameof(TELAVIV_BM_USAGE_TYPE_PREV);
        /// <summary>Joins the virtual floors' lines in one attribute value.</summary>
        public const string NEW_LINE = "\n";
        /// <summary>
        /// The same "\n" as NEW_LINE.
        /// </summary>
        public const string SPLIT_MESSAGE = NEW_LINE;
        /// <summary>
        /// Fixed-point with two decimals: 3.14159 formats as "3.14" and 5 as "5.00".
        /// </summary>
        public const string NUMBER_TEXT_FORMATTER_FOR_ELEVATION = "F2";
        public static readonly string TABABULI_FLOOR_BLOCK_NAME = JO_Munis.TABABULI_FLOOR_BLOCK_NAME;

        // Revit parameters the data is written to.
        public const string PARAMETER_AREA_NUMBER = "Number";
        public const string PARAMETER_AREA_TYPE = "Area Type";
        public const string PARAMETER_FOR_NAMING_PLAN = "View Name";

        /// <summary>Level id of plans measured from the project base point; no element has it.</summary>
        public const string BASE_POINT_ID = "BASE_POINT";
        // Extensible storage names.
        public const string WARNING_MARK_EXCEED = nameof(WARNING_MARK_EXCEED);
        public const string SCHEMA_AREA_PLAN_EXTENSION_DATA_NAME = nameof(SCHEMA_AREA_PLAN_EXTENSION_DATA_NAME);
    }
}
