using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace FENLARIA.DL.Models
{
    /// <summary>
    ///Municipal_Area Linkage File
    /// </summary>
    public class MuniDataDM : BaseDataDM
    {
        /// <summary>
        ///File_Path
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// バージョン情報
        /// </summary>
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        /// <summary>
        /// 用途情報Array
        /// </summary>
        [JsonProperty(PropertyName = "codes")]
        public List<MuniCodeDM> Codes { get; set; }

        /// <summary>
        /// プロジェクト枠のレイヤー名
        /// </summary>
        [JsonProperty(PropertyName = "layer_name_project_frame")]
        public string LayerNameProjectFrame { get; set; }

        /// <summary>
        /// プロジェクト棟のレイヤー名
        /// </summary>
        [JsonProperty(PropertyName = "layer_name_project_block")]
        public string LayerNameProjectBlock { get; set; }

        /// <summary>
        /// 階枠のレイヤー名
        /// </summary>
        [JsonProperty(PropertyName = "layer_name_floor_frame")]
        public string LayerNameFloorFrame { get; set; }

        /// <summary>
        /// 階棟のレイヤー名
        /// </summary>
        [JsonProperty(PropertyName = "layer_name_floor_block")]
        public string LayerNameFloorBlock { get; set; }

        /// <summary>
        /// 地域枠のレイヤー名
        /// </summary>
        [JsonProperty(PropertyName = "layer_name_area_frame")]
        public string LayerNameAreaFrame { get; set; }

        /// <summary>
        /// 地域棟のレイヤー名
        /// </summary>
        [JsonProperty(PropertyName = "layer_name_area_block")]
        public string LayerNameAreaBlock { get; set; }

        /// <summary>
        /// 土地被覆のレイヤー名
        /// </summary>
        [JsonProperty(PropertyName = "layer_name_land_cover")]
        public string LayerNameLandCover { get; set; }
    }
}
