/*
 * Area plan data with a floor number, an underground flag, and a building name and id. Every added
 * field has a default, so absent keys leave empty text or false.
 */
using Newtonsoft.Json;

namespace FENLARIA.DL.Models
{
    public class JerusalemAreaPlanDataDM: BaseAreaPlanDataDM
    {
        [JsonProperty("floor_num")]
        public string FloorNum { get; set; } = string.Empty;


        [JsonProperty("is_underground")]
        public bool IsUnderGround { get; set; } = false;

        [JsonProperty("building_name")]
        public string BuildingName { get; set; } = "";
        [JsonProperty("building_id")]
        public string BuildingId { get; set; } = string.Empty;


    }
}
