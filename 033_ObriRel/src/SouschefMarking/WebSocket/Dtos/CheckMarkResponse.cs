/*
 * JSON reply stating whether the checked mark is allowed.
 */
using System.Text.Json.Serialization;

namespace ObriRel.SouschefMarking.WebSocket.Dtos
{
    public class CheckMarkResponse
    {
        [JsonPropertyName("isAllowed")]
        public bool IsAllowed { get; set; }
    }
}
