using Newtonsoft.Json;

namespace ObriRel.MindBox.DTOs
{
    /// <summary>
    /// A promotion of the loyalty service, identified through EntityIdContainer.
    /// </summary>
    public class Promotion : EntityIdContainer
    {
        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
