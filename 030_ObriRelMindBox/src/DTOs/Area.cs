/*
 * JSON shape of a named area, with id fields inherited from EntityIdContainer.
 */
using Newtonsoft.Json;

namespace ObriRel.MindBox.DTOs
{
    public class Area : EntityIdContainer
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
