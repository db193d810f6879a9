/*
 * Names a balance type, with id fields inherited from EntityIdContainer.
 */
using Newtonsoft.Json;

namespace ObriRel.MindBox.DTOs
{
    public class BalanceType : EntityIdContainer
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
