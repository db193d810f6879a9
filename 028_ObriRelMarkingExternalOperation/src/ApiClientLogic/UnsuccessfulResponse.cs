/*
 * Holds the code and message fields of a JSON error reply.
 */
using Newtonsoft.Json;

namespace ObriRel.MarkingExternalOperation.ApiClientLogic;

internal class UnsuccessfulResponse
{
    [JsonProperty("code")] public string Code { get; set; }
    
    [JsonProperty("message")] public string Message { get; set; }
}
