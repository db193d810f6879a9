/*
 * Plain-text address for delivery restriction requests; the street is given by name or string id,
 * and null fields are omitted.
 */
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Delivery.DeliveryRestrictions;

public class DeliveryAddress
{
    [JsonProperty("city", NullValueHandling = NullValueHandling.Ignore)]
    public string City;

    [JsonProperty("streetName", NullValueHandling = NullValueHandling.Ignore)]
    public string StreetName;

    /// <summary>
    /// A string here, unlike the Guid id on the create and update Street.
    /// </summary>
    [JsonProperty("streetId", NullValueHandling = NullValueHandling.Ignore)]
    public string StreetId;

    [JsonProperty("house", NullValueHandling = NullValueHandling.Ignore)]
    public string House;

    [JsonProperty("building", NullValueHandling = NullValueHandling.Ignore)]
    public string Building;

    [JsonProperty("index", NullValueHandling = NullValueHandling.Ignore)]
    public string Index;
}
