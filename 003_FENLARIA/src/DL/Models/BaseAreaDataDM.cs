using System;
using Newtonsoft.Json;
using FENLARIA.PL.Models;

namespace FENLARIA.DL.Models
{
    /// <summary>
    ///     Data Model - Area Base
    /// </summary>
    public class BaseAreaDataDM : BaseDataDM
    {
        /// <summary>
        ///     muni_type - Municipal Type Name
        /// </summary>
        [JsonProperty(PropertyName = "muni_type")]
        public MUNI_TYPE MuniTypeName { get; set; }

        /// <summary>
        ///     usage_type_new - Normalized usage type name
        /// </summary>
        [JsonProperty(PropertyName = "usage_type_new")]
        public MuniCodeDM UsageTypeNew { get; set; }

        /// <summary>
        ///     usage_type_prev - Previous usage type name
        /// </summary>
        [JsonProperty(PropertyName = "usage_type_prev")]
        public MuniCodeDM UsageTypePrev { get; set; }
    }
}
