/*
 * Adds a building number, an underground flag and a building id to the base plan fields. These
 * default to TraduccionBL._(Language.AUTOMATIC), false and empty.
 */
using Newtonsoft.Json;
using FENLARIA.SL;

namespace FENLARIA.DL.Models
{
    public class CommonAreaPlanDataDM: BaseAreaPlanDataDM
    {
        [JsonProperty("building_num")]
        public string BuildingNum { get; set; } = TraduccionBL._(Language.AUTOMATIC);


        [JsonProperty("is_underground")]
        public bool IsUnderGround { get; set; } = false;

        [JsonProperty("building_id")]
        public string BuildingId { get; set; } = string.Empty;
   

    }
}
