/*
 * Maps an error reply whose JSON names mix capitalised and camel-case keys.
 */
using Newtonsoft.Json;

namespace ObriRel.Front.IIkoCard5.DTOs
{
    public class PosErrorResponse
    {
        [JsonProperty("FaultReason")]
        public int FaultReason { get; set; }
        [JsonProperty("FrontMessage")]
        public string FrontMessage { get; set; }
        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }
}
