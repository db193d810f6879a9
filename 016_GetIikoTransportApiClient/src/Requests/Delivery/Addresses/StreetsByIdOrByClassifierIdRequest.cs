/*
 * Builds a street request for one organization that filters by street ids or by classifier ids.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.Delivery.Addresses
{
    public class StreetsByIdOrByClassifierIdRequest : RequestSinglOrg
    {
        [JsonProperty("ids", NullValueHandling = NullValueHandling.Ignore)]
        public List<Guid> Ids;
        [JsonProperty("classifierIds", NullValueHandling = NullValueHandling.Ignore)]
        public List<Guid> ClassifierIds;

        /// <summary>
        /// Both lists default to null and are marked Ignore, so passing only ids writes an ids key
        /// and no classifierIds key.
        /// </summary>
        public StreetsByIdOrByClassifierIdRequest(Guid organizationId, List<Guid> ids = null, List<Guid> classifierIds = null) : base(organizationId)
        {
            Ids = ids;
            ClassifierIds = classifierIds;
        }
    }
}
