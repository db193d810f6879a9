/*
 * Named pool entry identified through the inherited ids map.
 */
using Newtonsoft.Json;

namespace ObriRel.MindBox.DTOs
{
    public class Pool : EntityIdContainer
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
