/*
 * Builds the JSON body that adds payments, and optionally tips, to an existing order. The
 * organization and order IDs are passed to the base constructor.
 */
using System;
using System.Collections.Generic;
using Get.IikoTransportApiClient.DTOs.Request.Generals;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.Delivery.CreateAndUpdate
{
    public class AddDeliveryOrderPaymentsRequest : RequestSinglOrgAndOrder
    {
        /// <summary>
        /// Tips is left out of the JSON when null, which is what the constructor stores when no
        /// tips are given. Payments has no such attribute.
        /// </summary>
        [JsonProperty("tips", NullValueHandling = NullValueHandling.Ignore)]
        public List<Tip> Tips;
        [JsonProperty("payments")]
        public List<Payment> Payments;
        
        public AddDeliveryOrderPaymentsRequest(Guid organizationId, Guid orderId, List<Payment> payments, List<Tip> tips = null) : base(organizationId, orderId)
        {
            Tips = tips;
            Payments = payments;
        }
    }
}
