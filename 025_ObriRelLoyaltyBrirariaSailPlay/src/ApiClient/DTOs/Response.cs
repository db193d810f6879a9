using Newtonsoft.Json;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    /// <summary>
    /// Common status envelope; every response type inherits it and is checked through
    /// IsSuccessfulResponse.
    /// </summary>
    public class Response
    {
        [JsonProperty("status")]
        public string Status { get; set; }
        /// <summary>
        /// Nullable and left out of serialization when null, so an absent code stays distinct from
        /// zero.
        /// </summary>
        [JsonProperty("status_code", NullValueHandling = NullValueHandling.Ignore)]
        public int? StatusCode { get; set; }
        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }
    }
}
