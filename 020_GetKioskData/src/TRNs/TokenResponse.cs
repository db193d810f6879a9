/*
 * Reads a token and its correlation id from a JSON token reply.
 */
using Newtonsoft.Json;
using System;

namespace Get.KioskData.TRNs
{
    public class TokenResponse
    {
        [JsonProperty("correlationId")]
        public Guid CorrelationId { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
