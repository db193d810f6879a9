/*
 * Holds the status and error details of an API response, mapped to and from JSON by
 * Newtonsoft.Json under the names in each attribute.
 */
using Newtonsoft.Json;

namespace ObriRel.MindBox.DTOs
{
    public class ApiResponseStatus
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonProperty("errorId")]
        public string ErrorId { get; set; }

        /// <summary>
        /// A missing httpStatusCode field leaves this at 0.
        /// </summary>
        [JsonProperty("httpStatusCode")]
        public int HttpStatusCode { get; set; }
    }
}
