/*
 * Body for the order update call: the order goes under the key order, with the token alongside.
 */
using Newtonsoft.Json;

namespace SymeVo.Sydafen.DTOs
{
    public class SydafenOrderRequest
    {
        /// <summary>
        /// A null token is left out of the JSON instead of being written as null.
        /// </summary>
        [JsonProperty("token", NullValueHandling = NullValueHandling.Ignore)]
        public string Token;

        [JsonProperty("order")]
        public SydafenOrder SydafenOrder;

        public SydafenOrderRequest()
        { }

        public SydafenOrderRequest(SydafenOrder sydafenOrder, string token)
        {
            SydafenOrder = sydafenOrder;
            Token = token;
        }
       
    }
}
