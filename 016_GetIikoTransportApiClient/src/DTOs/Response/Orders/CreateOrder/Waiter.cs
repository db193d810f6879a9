/*
 * Holds a waiter's Guid id, name and optional phone, with the phone left out when null.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Orders.CreateOrder
{
    public class Waiter
    {
        [JsonProperty("id")]
        public Guid Id;
        [JsonProperty("name")]
        public string Name;
        [JsonProperty("phone", NullValueHandling = NullValueHandling.Ignore)]
        public string Phone;
    }
}
