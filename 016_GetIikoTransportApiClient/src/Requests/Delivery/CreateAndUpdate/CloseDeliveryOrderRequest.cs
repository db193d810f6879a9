/*
 * Builds the request that closes a delivery order, with an optional delivery date.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.Delivery.CreateAndUpdate
{
    public class CloseDeliveryOrderRequest : RequestSinglOrgAndOrder
    {
        /// <summary>
        /// A null date is left out of the JSON because of Ignore.
        /// </summary>
        [JsonProperty("deliveryDate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DeliveryDate;

        public CloseDeliveryOrderRequest(Guid organizationId, Guid orderId, DateTime? deliveryDate = null) : base(organizationId, orderId)
        {
            DeliveryDate = deliveryDate;
        }
    }
}
