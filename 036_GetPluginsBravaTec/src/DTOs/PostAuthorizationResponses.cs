/*
 * Authorization result nested in the wallet auth response: a token with its lifetime in seconds, a
 * batch id, and the locale and outlet details.
 */
namespace Get.Plugins.BravaTec.DTOs
{
    public class PostAuthorizationResponses
    {
        [Newtonsoft.Json.JsonProperty("authToken")]
        public string AuthToken { get; set; }

        [Newtonsoft.Json.JsonProperty("ttlSeconds")]
        public int TtlSeconds { get; set; }

        [Newtonsoft.Json.JsonProperty("batchId")]
        public int BatchId { get; set; }

        [Newtonsoft.Json.JsonProperty("localeInfo")]
        public LocaleInfo LocaleInfo { get; set; }

        [Newtonsoft.Json.JsonProperty("merchantOutletInfo")]
        public MerchantOutletInfo MerchantOutletInfo { get; set; }
    }
}
