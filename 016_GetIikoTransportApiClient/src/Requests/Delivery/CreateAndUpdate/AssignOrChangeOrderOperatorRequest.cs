/*
 * Builds the JSON body that names the operator to set on an order, adding operatorId to the
 * organization and order IDs passed to the base.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.Delivery.CreateAndUpdate
{
    public class AssignOrChangeOrderOperatorRequest : RequestSinglOrgAndOrder
    {
        [JsonProperty("operatorId")]
        public Guid OperatorId;
        
        public AssignOrChangeOrderOperatorRequest(Guid organizationId, Guid orderId, Guid operatorId) : base(organizationId, orderId)
        {
            OperatorId = operatorId;
        }
    }
}
