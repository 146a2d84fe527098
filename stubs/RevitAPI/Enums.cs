// Stand-in for Revit's API (RevitAPI.dll): built-in parameter and category enumerations (values the add-ins use).
namespace Autodesk.Revit.DB
{
    public enum BuiltInParameter
    {
        INVALID = -1,
        AREA_SCHEME_NAME = -1006200,
        ELEM_PARTITION_PARAM = -1002107,
        ELEM_TYPE_PARAM = -1002052,
        VIS_GRAPHICS_EXT_REFS = -1005122,
        WALL_ATTR_WIDTH_PARAM = -1001000,
        ROOM_NAME = -1001008,
        ROOM_NUMBER = -1001009,
        ROOM_AREA = -1001011,
        VIEW_NAME = -1005112,
        VIEWER_SHEET_NUMBER = -1005200,
        AREA_TYPE = -1012801,
    }

    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_AreaSchemeLines = -2000079,
        OST_AreaSchemes = -2000510,
        OST_AreaTags = -2005020,
        OST_Areas = -2003200,
        OST_ColorFillSchema = -2000541,
        OST_Dimensions = -2000260,
        OST_DuctCurves = -2008000,
        OST_DuctSystem = -2008015,
        OST_FlexDuctCurves = -2008020,
        OST_Levels = -2000240,
        OST_Lines = -2000051,
        OST_ProjectBasePoint = -2001271,
        OST_ProjectInformation = -2003101,
        OST_RasterImages = -2000560,
        OST_Rooms = -2000160,
        OST_RvtLinks = -2001352,
        OST_Sheets = -2003100,
        OST_TitleBlocks = -2000280,
        OST_Viewports = -2000511,
        OST_Views = -2000279,
        OST_Walls = -2000011,
    }
}
