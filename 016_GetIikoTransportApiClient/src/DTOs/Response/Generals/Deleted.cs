/*
 * Wraps the deletion method of a removed order item or modifier.
 */
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    public class Deleted
    {
        [JsonProperty("deletionMethod")]
        public DeletionMethod DeletionMethod;
    }
}
