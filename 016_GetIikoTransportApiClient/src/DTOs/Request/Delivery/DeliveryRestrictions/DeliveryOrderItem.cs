/*
 * Order line for delivery restriction checks: item id, product, amount and modifiers, all always
 * written, so nulls appear as JSON null.
 */
using System;
using System.Collections.Generic;
using Get.IikoTransportApiClient.DTOs.Request.Generals;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Delivery.DeliveryRestrictions;

public class DeliveryOrderItem
{
    [JsonProperty("id")] public Guid Id;

    [JsonProperty("product")] public string Product;

    [JsonProperty("amount")] public decimal Amount;

    [JsonProperty("modifiers")] public List<Modifier> Modifiers;
}
