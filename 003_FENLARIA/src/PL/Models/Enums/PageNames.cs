/*
 * Names eight pages, numbered 0 through 7 in declaration order.
 */
namespace FENLARIA.PL.Models.Enums;

public enum PageNames
{
    TREE_VIEW_PAGE,
    
    NOTIFICATION_PAGE,
    
    AREA_SCHEDULE_PAGE,
    
    WELCOME_PAGE,
    
    AREA_SCHEMA_WARNING,
    
    AREA_SCHEMA_SETTINGS,
    
    AREA_SCHEMA_CREATE,
    
    MUNI_TYPE_SETTINGS
}
