/*
 * Wraps a token string as a JSON object under the token key.
 */
using Newtonsoft.Json;

namespace SymeVo.Sydafen.DTOs;

class SydafenTokenRequest
{
    [JsonProperty("token")]
    public string Token { get; set; }

    public SydafenTokenRequest(string token)
    {
        Token = token;
    }
}
