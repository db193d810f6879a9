/*
 * Body of an access-token request: the API login under "apiLogin". There is no parameterless
 * constructor.
 */
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.Requests
{
    public class AccessTokenRequest
    {
        public AccessTokenRequest(string apiLogin)
        {
            ApiLogin = apiLogin;
        }

        [JsonProperty(PropertyName = "apiLogin")]
        public string ApiLogin { get; set; }
    }
}
