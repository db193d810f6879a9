/*
 * Delivery destination given as coordinates, a structured address, an external cartography id and
 * a comment; any of them left null is not written to the JSON.
 */
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Delivery.CreateAndUpdate;

public class DeliveryPoint
{
    [JsonProperty("coordinates", NullValueHandling = NullValueHandling.Ignore)]
    public Coordinates Coordinates;

    [JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
    public Address Address;

    [JsonProperty("externalCartographyId", NullValueHandling = NullValueHandling.Ignore)]
    public string ExternalCartographyId;

    [JsonProperty("comment", NullValueHandling = NullValueHandling.Ignore)]
    public string Comment;
}
