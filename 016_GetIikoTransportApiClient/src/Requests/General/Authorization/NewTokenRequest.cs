/*
 * Holds three credential strings for a token request. The ApiKey property is written under the
 * JSON name apiLogin, while AppId and ClientSecret keep their own names.
 */
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.General.Authorization
{
    public class NewTokenRequest
    {
        public NewTokenRequest(string apiKey, string appId, string clientSecret)
        {
            ApiKey = apiKey;
            AppId = appId;
            ClientSecret = clientSecret;
        }

        [JsonProperty("apiLogin")]
        public string ApiKey { get; set; }
        [JsonProperty("appId")]
        public string AppId { get; set; }
        [JsonProperty("clientSecret")]
        public string ClientSecret { get; set; }
    }
}
