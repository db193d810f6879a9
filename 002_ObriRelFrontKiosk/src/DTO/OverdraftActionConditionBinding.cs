/*
 * JSON shape of one binding in a campaign's overdraft list: its actions, its conditions and the
 * stopFurtherExecution flag.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObriRel.Front.Kiosk.DTO
{
    public class OverdraftActionConditionBinding
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("stopFurtherExecution")]
        public bool StopFurtherExecution { get; set; }
        [JsonProperty("actions")]
        public List<Action> Actions { get; set; }
        [JsonProperty("conditions")]
        public List<Condition> Conditions { get; set; }
    }
}
