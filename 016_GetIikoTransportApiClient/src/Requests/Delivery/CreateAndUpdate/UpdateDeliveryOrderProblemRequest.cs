/*
 * Builds the request that flags or clears a problem on a delivery order.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.Delivery.CreateAndUpdate
{
    public class UpdateDeliveryOrderProblemRequest : RequestSinglOrgAndOrder
    {
        [JsonProperty("hasProblem")]
        public bool HasProblem;
        [JsonProperty("problem", NullValueHandling = NullValueHandling.Ignore)]
        public string Problem;

        /// <summary>
        /// hasProblem defaults to true, and a null problem text is dropped, so calling with only
        /// the two ids sends hasProblem true and no problem key.
        /// </summary>
        public UpdateDeliveryOrderProblemRequest(Guid organizationId, Guid orderId, bool hasProblem = true, string problem = null) : base(organizationId, orderId)
        {
            HasProblem = hasProblem;
            Problem = problem;
        }
    }
}
