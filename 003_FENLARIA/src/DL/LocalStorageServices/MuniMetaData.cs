/*
 * Holds JSON metadata: a top-level "version" string plus a "data" list of name-and-version
 * entries.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENLARIA.DL.LocalStorageServices
{
    public class MuniMetaData
    {
        /// <summary>
        /// Version from muni location
        /// </summary>
		[JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("data")]
        public List<MuniItem> Data { get; set; }
    }
}
