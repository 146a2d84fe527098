/*
 * Area plan data with a building number and id, two heights and integer coordinates under
 * snake_case keys. The building number defaults to TraduccionBL._(Language.AUTOMATIC).
 */
using Newtonsoft.Json;
using FENLARIA.SL;

namespace FENLARIA.DL.Models
{
    public class TelAvivAreaPlanDataDM: BaseAreaPlanDataDM
    {
        [JsonProperty("building_num")]
        public string BuildingNum { get; set; } = TraduccionBL._(Language.AUTOMATIC);

        [JsonProperty("building_id")]
        public string BuildingId { get; set; } = string.Empty;

        /// <summary>
        /// Height and HeightABS have no initializer, so both are 0 when their keys are absent.
        /// </summary>
        [JsonProperty("height")]
        public double Height { get; set; }

        [JsonProperty("height_abs")]
        public double HeightABS { get; set; }

        [JsonProperty("coord_x")]
        public int CoordinateX { get; set; } = 0;

        [JsonProperty("coord_y")]
        public int CoordinateY { get; set; } = 0;
   

    }
}
