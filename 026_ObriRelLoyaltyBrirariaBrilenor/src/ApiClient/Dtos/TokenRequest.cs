/*
 * Body for the token request; both credentials are read from settings each time it is serialized.
 */
using ObriRel.Loyalty.Briraria.Brilenor.Properties;
using Newtonsoft.Json;

namespace ObriRel.Loyalty.Briraria.Brilenor.ApiClient.Dtos
{
    public class TokenRequest
    {
        [JsonProperty("ClientID")]
        public string ClientId => Settings.Default.ClientId;
        
        [JsonProperty]
        public string ClientSecret => Settings.Default.ClientSecret;
    }
}
