/*
 * Point location for restriction checks; both decimals are always sent and are zero by default.
 */
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Delivery.DeliveryRestrictions;

public class DeliveryOrderLocation
{
    [JsonProperty("latitude")] public decimal Latitude;

    [JsonProperty("longitude")] public decimal Longitude;
}
