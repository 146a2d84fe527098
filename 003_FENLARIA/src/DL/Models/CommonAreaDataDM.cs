using Newtonsoft.Json;
using FENLARIA.PL.Models;

namespace FENLARIA.DL.Models
{
    /// <summary>
    ///     Data Model - Area Edit Common
    /// </summary>
    public class CommonAreaDataDM : BaseAreaDataDM
    {
        /// <summary>
        ///     area_by_user - Area By User
        /// </summary>
        [JsonProperty(PropertyName = "area_by_user")]
        public double AreaByUser { get; set; }

        /// <summary>
        ///     asset
        /// </summary>
        [JsonProperty(PropertyName = "asset")]
        public string Asset { get; set; } = string.Empty;
    }
}
