/*
 * Error body returned by the POS server. POSApiClient builds its exception text from Message,
 * falling back to ErrorMessage. Keys absent from the body leave strings null and the ints 0.
 */
using Newtonsoft.Json;

namespace ObriRel.BizLoyalty.DTOs
{
    public class PosErrorResponse
    {
        [JsonProperty("faultReason")]
        public int FaultReason { get; set; }

        /// <summary>
        /// Capitalized unlike the other keys; Newtonsoft falls back to a case-insensitive match, so
        /// frontMessage binds here too.
        /// </summary>
        [JsonProperty("FrontMessage")]
        public string FrontMessage { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("httpStatusCode")]
        public int HttpStatusCode { get; set; }

        [JsonProperty("uiMessage")]
        public string UiMessage { get; set; }

        [JsonProperty("isIntegrationError")]
        public string IsIntegrationError { get; set; }
    }
}
