/*
 * Holds one usage code entry, read from JSON, with its numeric code, display color, name and
 * description. GetDefault supplies a fallback entry for when no matching code is available.
 */
using Newtonsoft.Json;
using FENLARIA.PL.Models;

namespace FENLARIA.DL.Models
{
    /// <summary>
    ///     Data Model - Area Base
    /// </summary>
    public class MuniCodeDM : BaseDataDM
    {
        /// <summary>
        ///     Code
        /// </summary>
        [JsonProperty(PropertyName = "code")]
        public int Code { get; set; }

        /// <summary>
        ///     色
        /// </summary>
        [JsonProperty(PropertyName = "color")]
        public string Color { get; set; }

        /// <summary>
        ///     名称
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        ///     説明
        /// </summary>
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Builds a fresh instance on every call, so a caller may change the result without
        /// affecting any other holder of the default.
        /// </summary>
        public static MuniCodeDM GetDefault()
        {
            // Code 0, hex color FFFFFF, a fixed placeholder name and an empty description.
            return new MuniCodeDM
            {
                Code = 0,
                Name = "デフォルト値",
                Color = "FFFFFF",
                Description = string.Empty
            };
        }
    }
}
