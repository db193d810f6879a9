/*
 * Builds the request that sets a delivery order's status, given as text, and, for delivered
 * orders, its UTC moment of delivery.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.Delivery.CreateAndUpdate
{
    public class UpdateDeliveryStatusRequest : RequestSinglOrgAndOrder
    {
        [JsonProperty("deliveryStatus")]
        public string DeliveryStatus;
        /// <summary>
        /// When transferring in Delivered status, the moment of delivery in UTC
        /// </summary>
        [JsonProperty("deliveryDate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DeliveryDate;

        /// <summary>
        /// deliveryDate has no default, so callers must pass it even when it is null. A null date
        /// is omitted from the JSON.
        /// </summary>
        public UpdateDeliveryStatusRequest(Guid organizationId, Guid orderId, string deliveryStatus, DateTime? deliveryDate) : base(organizationId, orderId)
        {
            DeliveryStatus = deliveryStatus;
            DeliveryDate = deliveryDate;
        }
    }
}
