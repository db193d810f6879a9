/*
 * Base reply shape shared by every response type: a status code, plus an error message that
 * serialization leaves out when it is null.
 */
using SymeVo.FensaRix.Enums;
using Newtonsoft.Json;

namespace SymeVo.FensaRix.DTOs
{
    class Response
    {
        [JsonProperty("Status")]
        public StatusCode Status { get; set; }

        [JsonProperty("ErrorMessage", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorMessage { get; set; }
    }
}
