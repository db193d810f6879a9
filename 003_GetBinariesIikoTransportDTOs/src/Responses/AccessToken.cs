/*
 * Access-token reply: the token string plus the inherited correlation id.
 */
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.Responses
{
    public class AccessToken : Response
    {
        [JsonProperty(PropertyName = "token")]
        public string Token { get; set; }
    }
}
