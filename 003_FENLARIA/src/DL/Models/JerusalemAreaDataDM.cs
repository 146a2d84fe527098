using Newtonsoft.Json;

namespace FENLARIA.DL.Models
{
    /// <summary>
    ///     数据模型_地域  耶路撒冷-编辑属性
    /// </summary>
    public class JerusalemAreaDataDM : BaseAreaDataDM
    {
        /// <summary>
        ///     area_by_user 本部门面积
        /// </summary>
        [JsonProperty(PropertyName = "area_by_user")]
        public double AreaByUser { get; set; }

        /// <summary>
        ///     height_1
        /// </summary>
        [JsonProperty(PropertyName = "height_1")]
        public double Height_1 { get; set; }

        /// <summary>
        ///     height_2
        /// </summary>
        [JsonProperty(PropertyName = "height_2")]
        public double Height_2 { get; set; }

        /// <summary>
        ///     apartment_num
        /// </summary>
        [JsonProperty(PropertyName = "apartment_num")]
        public string ApartmentNum { get; set; } = string.Empty;
        
    }
}
