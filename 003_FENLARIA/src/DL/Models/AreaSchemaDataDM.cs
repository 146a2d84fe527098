/*
 * Holds the settings of one area schema as a Newtonsoft JSON model. Each property is bound to a
 * fixed key by JsonProperty, and a key missing from the input leaves the property at its
 * initializer. So scale falls back to 100, counts and coordinates to 0, and text to empty or to a
 * value from TraduccionBL._. Buildings nest BuildingDM entries under the same object.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using System.Collections.Generic;
using FENLARIA.PL.Models;
using FENLARIA.SL;

namespace FENLARIA.DL.Models
{
    public class AreaSchemaDataDM : BaseDataDM
    {
        [JsonProperty("type")]
        public MUNI_TYPE MuniType { get; set; }

        [JsonProperty("scale")]
        public int Scale { get; set; } = 100;

        [JsonProperty("project-name")]
        public string ProjectName { get; set; } = string.Empty;


        [JsonProperty("lot-area")]
        public int LotArea { get; set; } = 0;

        [JsonProperty("assign-building-num")]
        public bool AssignBuildingNumber { get; set; } = true;

        [JsonProperty("building-num")]
        public string BuildingNumber { get; set; } = TraduccionBL._(Language.AUTOMATIC);

        [JsonProperty("building-height")]
        public int BuildingHeght { get; set; } = 0;

        [JsonProperty("coord-x")]
        public int CoordX { get; set; } = 0;

        [JsonProperty("coord-y")]
        public int CoordY { get; set; } = 0;

        [JsonProperty("description")]
        public string Description { get; set; } = string.Empty;

        [JsonProperty("elevation-base")]
        public ElevationBaseEnum ElevationBase { get; set; } = ElevationBaseEnum.ZERO;

        /// <summary>
        /// Has no initializer, so it stays null when the key is absent.
        /// </summary>
        [JsonProperty("relative_level_id")]
        public string RelativeLevelId { get; set; }

        [JsonProperty("default_view_template_id")]
        public string DefaultViewTemplateId { get; set; } = TraduccionBL._(Language.NONE);

        /// <summary>
        /// Read and written through DictionaryStringStringConverter instead of the default
        /// dictionary handling.
        /// </summary>
        [JsonProperty("sheets_set"), JsonConverter(typeof(DictionaryStringStringConverter))]
        public Dictionary<string, string> SheetSet { get; set; } = new Dictionary<string, string>(); 

        [JsonProperty("buildings")]
        public List<BuildingDM> Buildings {get; set; } = new List<BuildingDM>();




    }
}
