using Newtonsoft.Json;

namespace FENLARIA.DL.Models
{
    /// <summary>
    ///     Data Model - Area Edit TelAviv
    /// </summary>
    public class TelAvivAreaDataDM : BaseAreaDataDM
    {
        /// <summary>
        ///     area_id_num
        /// </summary>
        [JsonProperty(PropertyName = "area_id_num")]
        public double AreaIdNum { get; set; }

        /// <summary>
        ///     apartment
        /// </summary>
        [JsonProperty(PropertyName = "apartment")]
        public string Apartment { get; set; } = string.Empty;

        /// <summary>
        ///     height
        /// </summary>
        [JsonProperty(PropertyName = "height")]
        public double Height { get; set; }

        /// <summary>
        ///     heter
        /// </summary>
        [JsonProperty(PropertyName = "heter")]
        public string Heter { get; set; } = string.Empty;
    }
}
