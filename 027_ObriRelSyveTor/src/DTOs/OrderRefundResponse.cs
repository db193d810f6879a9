/*
 * Holds a JSON reply made of an acceptance flag, a numeric error code and an error text.
 */
using Newtonsoft.Json;

namespace ObriRel.SyveTor.DTOs
{
    internal class OrderRefundResponse
    {
        [JsonProperty("accepted")]
        public bool Accepted { get; set; }

        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; }

        [JsonProperty("errorText")]
        public string ErrorText { get; set; }
    }
}
