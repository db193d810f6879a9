/*
 * Status query for one organization by correlation id, the same key that Response carries.
 */
using Newtonsoft.Json;
using System;

namespace Get.Binaries.IikoTransportDTOs.Requests
{
    public class OrderStatusRequest : RequestSinglOrg
    {
        public OrderStatusRequest(Guid organizationId, Guid correlationId) : base(organizationId)
        {
            CorrelationId = correlationId;
        }

        [JsonProperty(PropertyName = "correlationId")]
        public Guid CorrelationId { get; set; }
    }
}
