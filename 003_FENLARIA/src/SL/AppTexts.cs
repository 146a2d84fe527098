/*
 * Holds the program's fixed display texts as string constants, grouped by the feature they label.
 * They are const rather than static readonly because several enums pass them to Description
 * attributes, and attribute arguments must be compile-time constants. A const value is copied into
 * each compiled use site, so changing one needs a rebuild of every assembly that reads it.
 */
namespace FENLARIA.SL;

public static class AppTexts
{
    /// <summary>
    /// These four are the descriptions of MUNI_TYPE's COMMON, COMMON_2, JERUSALEM and TEL_AVIV
    /// members.
    /// </summary>
    public const string MINHAL_HA_TIHNUN = "רישוי זמין - עיקרי ושירות";
    public const string COMMON_2 = "רישוי זמין - שטח כולל";
    public const string JERUSALEM = "ירושלים";
    public const string TELAVIV = "תל אביב";
    
    // Export image quality
    public const string IMG_QUALITY_LOW = "Low";
    /// <summary>
    /// Together with IMG_QUALITY_LOW, these describe the IMAGE_QUALITY members in the same order.
    /// </summary>
    public const string IMG_QUALITY_MEDIUM = "Medium";
    public const string IMG_QUALITY_HIGH = "High";
    public const string IMG_QUALITY_PRESENTATION = "Presentation";
    
    // Validate data
    public const string ACTIVE_PROJ = "Active Project";
    /// <summary>
    /// ACTIVE_PROJ describes ValidateOption.PROJECT, and this one describes PLAN.
    /// </summary>
    public const string SELECTED_PLAN = "Selected Plan";
    
    // Color Scheme
    public const string COLOR_FILL_SCHM_COMMON= "Common";
    /// <summary>
    /// With COLOR_FILL_SCHM_COMMON, these describe the three COLOR_FILL_SCHEME members in order.
    /// </summary>
    public const string COLOR_FILL_SCHM_JERUSALEM= "Jerusalem";
    public const string COLOR_FILL_SCHM_TEL_AVIV= "Tel-Aviv";
    
    // Base Point 
    public const string BASE_PROJ_BASE_POINT = "Project Base Point";
    /// <summary>
    /// The project base point text describes ElevationBaseEnum.PROJECT, this one ABSOLUTE, and the
    /// next RELATIVE. ZERO has no text.
    /// </summary>
    public const string BASE_PROJ_SURVEY_POINT = "Survey Point";
    public const string BASE_PROJ_RELATIVE_LEVEL = "Relative";
    
    
    /// <summary>
    /// Labels for area naming parts, paired as proposed and existing versions of the same field.
    /// </summary>
    public const string NAME_STRUCT_AREA_USAGE_CODE_NEW = "Proposed Area Code";
    public const string NAME_STRUCT_AREA_USAGE_CODE_PREV = "Existing Area Code";
    public const string NAME_STRUCT_AREA_REVIT_NAME = "Revit Area Name";
    public const string NAME_STRUCT_AREA_USAGE_NEW = "Proposed Area";
    public const string NAME_STRUCT_AREA_USAGE_PREV = "Existing Area";

    public const string NAME_STRUCT_AREA_REVIT_NUM = "Revit Area Number"; 
    
    
    /// <summary>
    /// Tree view node kinds, followed by the two node actions.
    /// </summary>
    public const string TREE_VIEW_NODE_AREA_PLAN = "Area Plan";
    public const string TREE_VIEW_NODE_AREA = "Area";

    public const string TREE_VIEW_NODE_EVENT_SHOW = "Show";
    public const string TREE_VIEW_NODE_EVENT_OPEN_SETTINGS = "Open Settings";
    
    //Check 
    public const string APP_SETTINGS_INTERNAL_ORIGIN= "Internal Origin";
    public const string APP_SETTINGS_SHARED_POSITION= "Shared Position";
    
    //Settings
    public const string APP_SETTINGS_PLAN_SORTING_NAME= "Name";
    public const string APP_SETTINGS_PLAN_SORTING_ELEVATION= "Elevation";
    public const string APP_SETTINGS_TEXT_DIR_RTL = "Right To Left";
    public const string APP_SETTINGS_TEXT_DIR_LTR = "Left To Right";
    public const string APP_SETTINGS_VALIDATE_ITEMS_DATA = "Enable Item Data Check";
    public const string APP_SETTINGS_VALIDATE_IS_AREA_DEFINED = "Check for Undefined Areas";
    public const string APP_SETTINGS_VALIDATE_THE_ACTUAL_AREA_BOUNDARY= "Validate the actual area boundary";
    public const string APP_SETTINGS_VALIDATE_AREA_BOUNDARY_SEGMENTS_BY_SPLINE= "Ensure Area Boundary Segments Defined by Spline Are Valid";
    public const string APP_SETTINGS_VALIDATE_AREA_BOUNDARY_SEGMENTS_BY_ELLIPSE= "Ensure Area Boundary Segments Defined by Ellipses Are Valid";
    public const string APP_SETTINGS_VALIDATE_DUPLICATED_AREA_ON_VIEWS= "Duplicated area on views";
    public const string APP_SETTINGS_VIEW_CROP_BOX_INTERSECTION_ON_SHEET = "View crop box intersections on the sheet";
    public const string APP_SETTINGS_IMAGE_ON_SHEET = "Is Image on the sheet";

}
