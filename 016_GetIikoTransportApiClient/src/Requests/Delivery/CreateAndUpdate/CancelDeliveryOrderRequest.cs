/*
 * Builds the cancel request for one delivery order. It takes four optional Guids for the moved
 * order, the cancel cause, the removal type and the user for write-off.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.Delivery.CreateAndUpdate
{
    public class CancelDeliveryOrderRequest : RequestSinglOrgAndOrder
    {
        /// <summary>
        /// These nullable Guids have no NullValueHandling of their own, so whether a null is
        /// written as JSON null or skipped depends on the serializer's settings.
        /// </summary>
        [JsonProperty("movedOrderId")]
        public Guid? MovedOrderId;
        [JsonProperty("cancelCauseId")]
        public Guid? CancelCauseId;
        [JsonProperty("removalTypeId")]
        public Guid? RemovalTypeId;
        [JsonProperty("userIdForWriteoff")]
        public Guid? UserIdForWriteoff;

        public CancelDeliveryOrderRequest(Guid organizationId, Guid orderId, Guid? movedOrderId = null, Guid? cancelCauseId = null, Guid? removalTypeId = null, Guid? userIdForWriteoff = null) : base(organizationId, orderId)
        {
            MovedOrderId = movedOrderId;
            CancelCauseId = cancelCauseId;
            RemovalTypeId = removalTypeId;
            UserIdForWriteoff = userIdForWriteoff;
        }
    }
}
