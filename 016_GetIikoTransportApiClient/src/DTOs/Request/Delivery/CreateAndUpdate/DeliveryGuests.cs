/*
 * Guest data inherited from Guests, plus a split flag that is written even when null.
 */
using Get.IikoTransportApiClient.DTOs.Request.Generals;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Delivery.CreateAndUpdate;

public class DeliveryGuests : Guests
{
    [JsonProperty("splitBetweenPersons")] public bool? SplitBetweenPersons;
}
