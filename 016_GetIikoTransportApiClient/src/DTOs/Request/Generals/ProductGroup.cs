/*
 * Product group reference, an id and a name, exposed as properties rather than fields.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Generals;

public class ProductGroup
{
    [JsonProperty("id")]
    public Guid Id { get; set; }
    
    [JsonProperty("name")]
    public string Name { get; set; }
}
