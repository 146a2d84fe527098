/*
 * Enumerations shared by the data layer; each member carries a Description used as display text,
 * and the first member of each is its default value.
 */
using System.ComponentModel;

namespace FENLARIA.DL.Models
{
    /// <summary>
    /// INTERNAL is the default. SHARED is shown as Survey Point and PROJECT as Project Base Point,
    /// so the display text differs from the names.
    /// </summary>
    public enum COORD_SYSTEM
    {
        [Description("Internal Origin")]
        INTERNAL,
        [Description("Survey Point")]
        SHARED,
        [Description("Project Base Point")]
        PROJECT
    }

    public enum NODE_EVENTS
    {
        [Description("Show")]
        SHOW,
        [Description("Open Settings")]
        SETTINGS
    }

    public enum NODE_NAME
    {
        [Description("Area Plan")]
        AREA_PLAN,

        [Description("Area")]
        AREA
    }

    /// <summary>
    /// RTL is first, so it is the default text direction.
    /// </summary>
    public enum TEXT_DIRECTION
    {
        [Description("Right To Left")]
        RTL,
        [Description("Left To Right")]
        LTR
    }

    /// <summary>
    /// The parts an area name can be built from: proposed and existing codes and types, the Revit
    /// name and number, and the body.
    /// </summary>
    public enum AREA_NAME_STRUCTURE
    {
        [Description("Proposed Area Code")]
        CODE_NEW,
        [Description("Existing Area Code")]
        CODE_OLD,
        [Description("Revit Area Name")]
        NAME,
        [Description("Proposed Area")]
        TYPE_NEW,
        [Description("Existing Area")]
        TYPE_OLD,
        [Description("Revit Area Number")]
        NUMBER,
        [Description("Area Body")]
        BODY
    }

    /// <summary>
    /// Each member names a separate validation check, shown to the user by its Description.
    /// </summary>
    public enum VALIDATION_OPTION
    {
        [Description("Enable Item Data Check")]
        DATA_VALIDATION,
        [Description("Check for Undefined Areas")]
        AREA_DEFINED_VALIDATION,
        [Description("Validate the actual area boundary")]
        AREA_BOUNDARY_VALIDATION,
        [Description("Ensure Area Boundary Segments Defined by Spline Are Valid")]
        SPLINE_VALIDATION,
        [Description("Ensure Area Boundary Segments Defined by Ellipses Are Valid")]
        ELLIPSE_VALIDATION,
        [Description("Duplicated area on views")]
        DUPLICATED_AREA_ON_VIEWS,
        [Description("View crop box intersections on the sheet")]
        VIEW_CROP_BOX_INTERSECTION_ON_SHEET,
        [Description("Is Image on the sheet")]
        IMAGE_ON_SHEET
    }

    /// <summary>
    /// NAME is first, so plans sort by name unless ELEVATION is chosen.
    /// </summary>
    public enum PLAN_SORT_ORDER_BY
    {
        [Description("Name")]
        NAME,
        [Description("Elevation")]
        ELEVATION
    }

}
