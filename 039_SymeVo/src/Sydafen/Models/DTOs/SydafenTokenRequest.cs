/*
 * Wraps a token string as the JSON body {"token": ...}.
 */
using Newtonsoft.Json;

namespace SymeVo.Sydafen.Models.DTOs
{
    internal class SydafenTokenRequest
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        public SydafenTokenRequest(string token)
        {
            Token = token;
        }
    }
}
