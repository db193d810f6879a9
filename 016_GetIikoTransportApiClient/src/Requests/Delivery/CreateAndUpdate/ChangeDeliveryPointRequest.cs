/*
 * Builds the request that moves a delivery order to a new DeliveryPoint. The point is written
 * under the newDeliveryPoint key.
 */
using System;
using Get.IikoTransportApiClient.DTOs.Request.Delivery.CreateAndUpdate;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.Delivery.CreateAndUpdate
{
    public class ChangeDeliveryPointRequest : RequestSinglOrgAndOrder
    {
        [JsonProperty("newDeliveryPoint")]
        public DeliveryPoint NewDeliveryPoint;

        public ChangeDeliveryPointRequest(Guid organizationId, Guid orderId, DeliveryPoint newDeliveryPoint) : base(organizationId, orderId)
        {
            NewDeliveryPoint = newDeliveryPoint;
        }
    }
}
