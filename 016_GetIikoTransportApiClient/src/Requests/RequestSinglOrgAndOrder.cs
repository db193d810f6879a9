/*
 * Base for request bodies that act on one order of one organization. The item, payment, customer
 * and close requests derive from it and forward both ids here.
 */
using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Requests
{
    public class RequestSinglOrgAndOrder
    {
        public RequestSinglOrgAndOrder(Guid organizationId, Guid orderId)
        {
            OrganizationId = organizationId;
            OrderId = orderId;
        }
        /// <summary>
        /// Идентификатор организации - источника данных
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId { get; set; }

        /// <summary>
        /// Идентификатор заказа - источника данных
        /// </summary>
        [JsonProperty("orderId")]
        public Guid OrderId { get; set; }
    }
}
