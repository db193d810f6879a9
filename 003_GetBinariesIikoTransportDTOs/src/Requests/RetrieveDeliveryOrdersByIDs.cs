/*
 * Fetches delivery orders of one organization by id. Unlike RetrieveOrdersByIDs, it takes a single
 * organization and plain orderIds.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.Requests
{
    public class RetrieveDeliveryOrdersByIDs : RequestSinglOrg
    {
        public RetrieveDeliveryOrdersByIDs(Guid organization, List<Guid> orderIds) : base(organization)
        {
            OrderIds = orderIds;
        }

        [JsonProperty(PropertyName = "orderIds")]
        public List<Guid> OrderIds { get; set; }

    }
}
