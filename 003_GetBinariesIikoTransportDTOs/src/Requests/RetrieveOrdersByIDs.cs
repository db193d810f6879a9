/*
 * Fetches orders by POS order ids across several organizations. The organization list goes to
 * RequestMultiOrg and the ids to posOrderIds.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.Requests
{
    public class RetrieveOrdersByIDs : RequestMultiOrg
    {
        public RetrieveOrdersByIDs(List<Guid> organizations, List<Guid> posOrderIds) : base(organizations)
        {
            PosOrderIds = posOrderIds;
        }

        [JsonProperty(PropertyName = "posOrderIds")]
        public List<Guid> PosOrderIds { get; set; }
    }
}
