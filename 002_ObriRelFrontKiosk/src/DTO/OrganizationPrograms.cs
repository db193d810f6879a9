/*
 * Top-level JSON wrapper whose Programs key holds the list of programs.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObriRel.Front.Kiosk.DTO
{
    public class OrganizationPrograms
    {
        [JsonProperty("Programs")]
        public List<Program> Programs { get; set; }
    }
}
