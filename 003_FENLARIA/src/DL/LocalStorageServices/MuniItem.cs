/*
 * Describes one JSON entry that holds a name and a version string.
 */
using Newtonsoft.Json;
using System;

namespace FENLARIA.DL.LocalStorageServices
{
    public class MuniItem
    {
		[JsonProperty("name")]
		public string Name { get; set; }
		[JsonProperty("version")]
		public string Version { get; set; }
	}
}
