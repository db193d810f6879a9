/*
 * Builds the request body for city lookups across several organizations. It adds an includeDeleted
 * flag that defaults to false.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.Delivery.Addresses
{
    public class CititesRequest : RequestMultiOrg
    {
        [JsonProperty("includeDeleted")]
        public bool IncludeDeleted;

        /// <summary>
        /// The organization ids go to the base constructor, and only the flag is stored here.
        /// </summary>
        public CititesRequest(List<Guid> organizationIds, bool includeDeleted = false) : base(organizationIds)
        {
            IncludeDeleted = includeDeleted;
        }
    }
}
