/*
 * Latitude and longitude pair; both are always written and default to zero.
 */
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Delivery.CreateAndUpdate;

public class Coordinates
{
    [JsonProperty("latitude")] public decimal Latitude;

    [JsonProperty("longitude")] public decimal Longitude;
}
