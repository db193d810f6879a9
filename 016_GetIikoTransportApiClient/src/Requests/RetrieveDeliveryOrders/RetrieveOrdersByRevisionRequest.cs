/*
 * Builds the JSON body that fetches orders across several organizations from a start revision,
 * optionally limited to given source keys.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Requests.RetrieveDeliveryOrders
{
    public class RetrieveOrdersByRevisionRequest : RequestMultiOrg
    {
        /// <summary>
        /// Non-nullable and required by the constructor, so a revision of 0 is still sent as 0.
        /// SourceKeys is left out when null.
        /// </summary>
        [JsonProperty("startRevision")]
        public long StartRevision;
        [JsonProperty("sourceKeys", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> SourceKeys;

        public RetrieveOrdersByRevisionRequest(List<Guid> organizationIds, long startRevision,
                List<string> sourceKeys = null)
            : base(organizationIds)
        {
            StartRevision = startRevision;
            SourceKeys = sourceKeys;
        }

    }
}
