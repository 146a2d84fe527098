/*
 * Subclass adding no members; serializes exactly as CommonAreaDataDM.
 */
using Newtonsoft.Json;

namespace FENLARIA.DL.Models
{
    public class Common2AreaDataDM : CommonAreaDataDM
    {
    }
}
