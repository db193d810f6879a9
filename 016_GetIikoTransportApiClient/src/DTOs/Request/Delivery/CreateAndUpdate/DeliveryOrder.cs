/*
 * Delivery order request body that extends Order with timing, destination, comment, guests and
 * source fields; each added field is dropped from the JSON when null.
 */
using System;
using Get.IikoTransportApiClient.DTOs.Request.Generals;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Delivery.CreateAndUpdate;

public class DeliveryOrder : Order
{
    /// <summary>
    /// Nullable so an order without a deadline omits completeBefore entirely.
    /// </summary>
    [JsonProperty("completeBefore", NullValueHandling = NullValueHandling.Ignore)]
    public DateTime? CompleteBefore;

    [JsonProperty("orderServiceType", NullValueHandling = NullValueHandling.Ignore)]
    public string OrderServiceType;


    [JsonProperty("deliveryPoint", NullValueHandling = NullValueHandling.Ignore)]
    public DeliveryPoint DeliveryPoint;

    [JsonProperty("comment", NullValueHandling = NullValueHandling.Ignore)]
    public string Comment;

    /// <summary>
    /// Serialized under the JSON name guests, and carries the delivery split flag.
    /// </summary>
    [JsonProperty("guests", NullValueHandling = NullValueHandling.Ignore)]
    public DeliveryGuests DeliveryGuests;

    [JsonProperty("marketingSourceId", NullValueHandling = NullValueHandling.Ignore)]
    public Guid? MarketingSourceId;

    [JsonProperty("operatorId", NullValueHandling = NullValueHandling.Ignore)]
    public Guid? OperatorId;
}
