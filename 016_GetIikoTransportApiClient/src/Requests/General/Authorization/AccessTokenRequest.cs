/*
 * Carries the API login, under the JSON name apiLogin, as the body of an access-token request.
 */
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.General.Authorization
{
    public class AccessTokenRequest
    {
        [JsonProperty("apiLogin")]
        public string ApiLogin;

        public AccessTokenRequest(string apiLogin)
        {
            ApiLogin = apiLogin;
        }
    }
}
