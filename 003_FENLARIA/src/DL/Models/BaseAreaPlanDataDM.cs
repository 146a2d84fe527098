/*
 * Fields shared by the area plan models: a parent plan id and a list of virtual plan ids that
 * starts empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace FENLARIA.DL.Models
{
    public class BaseAreaPlanDataDM : BaseDataDM
    {
        [JsonProperty("parent_paln_id")]
        public string ParentPlanId { get; set; }

        [JsonProperty("virtual_plan_ids")]
        public List<string> VirtualPlanIds { get; set; } = new List<string>();

    }
}
