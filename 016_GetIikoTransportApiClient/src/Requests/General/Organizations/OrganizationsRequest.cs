/*
 * Builds the JSON body for an organizations query. It has no base class and carries its own
 * organization list and flags.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Requests.General.Organizations
{
    public class OrganizationsRequest
    {
        [JsonProperty("organizations")]
        public List<Guid> Organizations;

        [JsonProperty("returnAdditionalInfo")]
        public bool ReturnAdditionalInfo;

        [JsonProperty("includeDisabled")]
        public bool IncludeDisabled;

        [JsonProperty("returnExternalData")]
        public List<string> ReturnExternalData;

        public OrganizationsRequest(List<Guid> organizations = default, bool returnAdditionalInfo = true, bool includeDisabled = default, List<string> returnExternalData = default)
        {
            // A null list becomes an empty one, so organizations is sent as an empty array rather
            // than null. ReturnAdditionalInfo defaults to true.
            Organizations = organizations ?? new List<Guid>();
            ReturnAdditionalInfo = returnAdditionalInfo;
            IncludeDisabled = includeDisabled;
            // There is no null-ignoring attribute, so the default null follows the serializer's
            // null settings.
            ReturnExternalData = returnExternalData;
        }
    }
}
