/*
 * Builds the request that replaces a delivery order's comment. The organization and order ids go
 * to the base constructor.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.Delivery.CreateAndUpdate
{
    public class ChangeDeliveryCommentRequest : RequestSinglOrgAndOrder
    {
        [JsonProperty("comment")]
        public string Comment;

        public ChangeDeliveryCommentRequest(Guid organizationId, Guid orderId, string comment) : base(organizationId, orderId)
        {
            Comment = comment;
        }
    }
}
