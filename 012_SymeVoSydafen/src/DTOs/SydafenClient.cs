/*
 * Result of the client phone lookup: numeric client id and phone string.
 */
using Newtonsoft.Json;

namespace SymeVo.Sydafen.DTOs
{
    public class SydafenClient
    {
        [JsonProperty("client_id")] public int ClientId { get; set; }

        [JsonProperty("phone")] public string Phone { get; set; }
    }
}
