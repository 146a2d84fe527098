/*
 * Adds nothing to CommonAreaPlanDataDM; it is a separate type with the same JSON shape.
 */
using Newtonsoft.Json;

namespace FENLARIA.DL.Models
{
    public class Common2AreaPlanDataDM : CommonAreaPlanDataDM
    {
    }
}
