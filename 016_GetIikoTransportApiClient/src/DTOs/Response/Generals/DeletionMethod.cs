/*
 * Describes a deletion: string id, optional comment dropped from output when null, and the removal
 * type's id and name.
 */
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    public class DeletionMethod
    {
        [JsonProperty("id")]
        public string Id;
        [JsonProperty("comment", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string Comment;
        [JsonProperty("removalType")]
        public RemovalType RemovalType;
    }
}
