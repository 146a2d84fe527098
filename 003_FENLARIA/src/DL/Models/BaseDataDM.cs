/*
 * Empty base type that the area schema, area plan and project info models derive from.
 */
using Newtonsoft.Json;

namespace FENLARIA.DL.Models
{
    public class BaseDataDM
    {
        public BaseDataDM()
        {
        }
    }
}
