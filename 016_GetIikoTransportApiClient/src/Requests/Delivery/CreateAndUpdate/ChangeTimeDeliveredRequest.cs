/*
 * Builds the request that sets a new complete-before time for a delivery order.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.Delivery.CreateAndUpdate
{
    public class ChangeTimeDeliveredRequest : RequestSinglOrgAndOrder
    {
        /// <summary>
        /// Desired delivery time in UTC (not shipping time)
        /// </summary>
        [JsonProperty("newCompleteBefore")]
        public DateTime NewCompleteBefore;

        /// <summary>
        /// Under Newtonsoft's default date settings, the DateTime is written as given: Kind Utc
        /// gets a trailing Z, and Unspecified gets no offset.
        /// </summary>
        public ChangeTimeDeliveredRequest(Guid organizationId, Guid orderId, DateTime newCompleteBefore) : base(organizationId, orderId)
        {
            NewCompleteBefore = newCompleteBefore;
        }
    }
}
