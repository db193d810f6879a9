/*
 * Builds the request that changes a delivery order's service type together with its delivery
 * point.
 */
using System;
using Get.IikoTransportApiClient.DTOs.Request.Delivery.CreateAndUpdate;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.Delivery.CreateAndUpdate
{
    public class ChangeOrdersDeliveryTypeRequest : RequestSinglOrgAndOrder
    {
        [JsonProperty("deliveryPoint")]
        public DeliveryPoint DeliveryPoint;
        [JsonProperty("newServiceType")]
        public string NewServiceType;

        /// <summary>
        /// The constructor takes the service type before the point, the reverse of the field order,
        /// so positional calls must follow this signature.
        /// </summary>
        public ChangeOrdersDeliveryTypeRequest(Guid organizationId, Guid orderId, string newServiceType, DeliveryPoint deliveryPoint) : base(organizationId, orderId)
        {
            DeliveryPoint = deliveryPoint;
            NewServiceType = newServiceType;
        }
    }
}
