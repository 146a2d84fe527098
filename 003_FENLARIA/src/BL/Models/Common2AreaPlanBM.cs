/*
 * Declares a plan model that inherits everything from CommonAreaPlanBM and adds no members.
 */
namespace FENLARIA.BL.Models
{
    public class Common2AreaPlanBM : CommonAreaPlanBM
    {
    }
}
