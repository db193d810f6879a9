/*
 * Builds the create-delivery request for one organization. It sends the order, an optional
 * terminal group id and optional creation settings.
 */
using System;
using Get.IikoTransportApiClient.DTOs.Request.Delivery.CreateAndUpdate;
using Get.IikoTransportApiClient.DTOs.Request.Generals;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.Delivery.CreateAndUpdate
{
    public class CreateDeliveryRequest : RequestSinglOrgAndTerminal
    {
        [JsonProperty("createOrderSettings", NullValueHandling = NullValueHandling.Ignore)]
        public CreateOrderSettings CreateOrderSettings;
        [JsonProperty("order")]
        public DeliveryOrder Order;

        /// <summary>
        /// terminalGroupId is optional and goes to the base constructor, and createOrderSettings
        /// defaults to null, which Ignore drops from the JSON.
        /// </summary>
        public CreateDeliveryRequest(Guid organizationId, DeliveryOrder order, Guid? terminalGroupId = null, CreateOrderSettings createOrderSettings = null) : base(organizationId, terminalGroupId)
        {
            CreateOrderSettings = createOrderSettings;
            Order = order;
        }
    }
}
