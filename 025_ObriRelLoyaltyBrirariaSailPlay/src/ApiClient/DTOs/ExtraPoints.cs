/*
 * Pairs an integer points delta with the list of ActionsApplied entries read from the same JSON
 * object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    public class ExtraPoints
    {
        [JsonProperty("points_delta")]
        public int PointsDelta { get; set; }
        [JsonProperty("actions_applied")]
        public List<ActionsApplied> ActionsApplied { get; set; }
    }
}
