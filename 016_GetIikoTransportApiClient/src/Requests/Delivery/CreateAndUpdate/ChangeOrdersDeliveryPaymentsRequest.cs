/*
 * Builds the request that replaces a delivery order's payments.
 */
using System;
using System.Collections.Generic;
using Get.IikoTransportApiClient.DTOs.Request.Generals;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.Delivery.CreateAndUpdate
{
    public class ChangeOrdersDeliveryPaymentsRequest : RequestSinglOrgAndOrder
    {
        [JsonProperty("payments")]
        public List<Payment> Payments;
        /// <summary>
        /// Tips default to null and are marked Ignore, so a call without tips writes only the
        /// payments key.
        /// </summary>
        [JsonProperty("tips", NullValueHandling = NullValueHandling.Ignore)]
        public List<Tip> Tips;
        public ChangeOrdersDeliveryPaymentsRequest(Guid organizationId, Guid orderId, List<Payment> payments, List<Tip> tips = null) : base(organizationId, orderId)
        {
            Payments = payments;
            Tips = tips;
        }
    }
}
