/*
 * Lists the kinds of rules used to build area boundaries, each with a Description used as display
 * text. BASE_RULE is first, so it is the default value. Several labels, such as Boundary Rules and
 * Area Rules, read as group names rather than the member name.
 */
using System.ComponentModel;

namespace FENLARIA.BL.AutoBoundary
{
    public enum RuleType
    {
        [Description("Base Rule")]
        BASE_RULE,

        [Description("Boundary Rules")]
        WALL_GAP_ACCURACY,

        [Description("Area Rules")]
        MINIMAL_AREA_AREA,

        [Description("External Line Position")]
        EXTERNAL_LINE_POSITION,

        [Description("Include Inner Walls")]
        INCLUDE_INNER_WALLS,

        [Description("Include Links")]
        INCLUDE_LINKS,

        [Description("Add area tags")]
        ADD_AREA_TAGS,
        [Description("Create Areas")]
        CREATE_AREAS,
        [Description("Walls To Include By Visibility")]
        INCLUDE_WALLS_BY_VISIBILITY
    }

}
