/*
 * Builds the JSON body for the terminal groups of several organizations, with optional external
 * data keys and a flag for disabled groups.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.General.TerminalGroups
{
    public class TerminalGroupsRequest : RequestMultiOrg
    {
        /// <summary>
        /// Nullable and ignored when null, yet the constructor always stores a bool, so this key
        /// drops out only if the field is later set to null.
        /// </summary>
        [JsonProperty("includeDisabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IncludeDisabled;
        [JsonProperty("returnExternalData", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> ReturnExternalData;

        public TerminalGroupsRequest(List<Guid> organizationIds, List<string> returnExternalData = default, bool includeDisabled = default)
            : base(organizationIds)
        {
            ReturnExternalData = returnExternalData;
            IncludeDisabled = includeDisabled;
        }
    }
}
