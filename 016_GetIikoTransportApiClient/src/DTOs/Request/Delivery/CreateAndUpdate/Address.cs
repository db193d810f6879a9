/*
 * Delivery address body for order create and update requests; every field except the street is
 * left out of the JSON when null.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Delivery.CreateAndUpdate;

public class Address
{
    /// <summary>
    /// Street has no null handling, so a null street is still written as "street": null.
    /// </summary>
    [JsonProperty("street")] public Street Street;

    [JsonProperty("index", NullValueHandling = NullValueHandling.Ignore)]
    public string Index;

    [JsonProperty("house", NullValueHandling = NullValueHandling.Ignore)]
    public string House;

    [JsonProperty("building", NullValueHandling = NullValueHandling.Ignore)]
    public string Building;

    [JsonProperty("flat", NullValueHandling = NullValueHandling.Ignore)]
    public string Flat;

    [JsonProperty("entrance", NullValueHandling = NullValueHandling.Ignore)]
    public string Entrance;

    [JsonProperty("floor", NullValueHandling = NullValueHandling.Ignore)]
    public string Floor;

    [JsonProperty("doorphone", NullValueHandling = NullValueHandling.Ignore)]
    public string Doorphone;

    /// <summary>
    /// Nullable so an unset region is omitted rather than sent as an empty Guid.
    /// </summary>
    [JsonProperty("regionId", NullValueHandling = NullValueHandling.Ignore)]
    public Guid? RegionId;
}
