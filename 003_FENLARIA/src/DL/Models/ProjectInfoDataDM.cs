/*
 * Stores the active area schema id, read and written through IntToStringConverter.
 */
using Newtonsoft.Json;
using FENLARIA.SL;

namespace FENLARIA.DL.Models
{
    public class ProjectInfoDataDM : BaseDataDM
    {
        [JsonProperty("area_schema_id"), JsonConverter(typeof(IntToStringConverter))] 
        public string ActiveAreaSchemaId { get; set; }
    }
}
