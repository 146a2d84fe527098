/*
 * One building entry, with id, name and number kept as strings under their own JSON keys.
 */
using Newtonsoft.Json;

namespace FENLARIA.DL.Models
{
    public class BuildingDM
    {
        [JsonProperty("building_id")]
        public string Id { get; set; }
        [JsonProperty("building_name")]
        public string Name { get; set; }
        [JsonProperty("building_nuumber")]
        public string Number { get; set; }

    }
}
