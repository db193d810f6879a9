/*
 * Street reference for an address, identified by classifier id, Guid id, or name plus city; each
 * field is omitted from the JSON when null.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Delivery.CreateAndUpdate;

public class Street
{
    [JsonProperty("classifierId", NullValueHandling = NullValueHandling.Ignore)]
    public string ClassifierId;

    [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
    public Guid? Id;

    [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
    public string Name;

    [JsonProperty("city", NullValueHandling = NullValueHandling.Ignore)]
    public string City;
}
