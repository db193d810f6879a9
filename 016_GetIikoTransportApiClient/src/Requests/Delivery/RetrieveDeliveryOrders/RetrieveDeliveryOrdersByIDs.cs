/*
 * Builds the JSON body that fetches specific delivery orders of one organization by their IDs,
 * passing the organization to the base constructor.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Requests.Delivery.RetrieveDeliveryOrders
{
    public class RetrieveDeliveryOrdersByIDs : RequestSinglOrg
    {
        [JsonProperty("orderIds")]
        public List<Guid> OrderIds { get; set; }

        public RetrieveDeliveryOrdersByIDs(Guid organization, List<Guid> orderIds) : base(organization)
        {
            OrderIds = orderIds;
        }
    }
}
