/*
 * Request naming one order. [JsonConstructor] lets Json.NET fill the private-setter OrderId by
 * passing orderId to the constructor.
 */
using System;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Common.Requests
{
    public class GetImageRequest
    {
        [JsonConstructor]
        public GetImageRequest(Guid orderId)
        {
            OrderId = orderId;
        }

        [JsonProperty("orderId")]
        public Guid OrderId { get; private set; }
    }
}
