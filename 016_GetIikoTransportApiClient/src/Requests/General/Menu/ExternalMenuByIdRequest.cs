/*
 * Builds the JSON body that fetches an external menu by its string ID across the given
 * organizations. Only externalMenuId is required. Price category, version, language and start
 * revision default to null, and are then left out of the JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Requests.General.Menu
{
    public class ExternalMenuByIdRequest : RequestMultiOrg
    {
        [JsonProperty("externalMenuId")]
        public string ExternalMenuId;
        [JsonProperty("priceCategoryId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? PriceCategoryId;
        [JsonProperty("version", NullValueHandling = NullValueHandling.Ignore)]
        public int? Version;
        [JsonProperty("language", NullValueHandling = NullValueHandling.Ignore)]
        public string Language;
        [JsonProperty("startRevision", NullValueHandling = NullValueHandling.Ignore)]
        public long? StartRevision;

        /// <summary>
        /// Example: new ExternalMenuByIdRequest(orgs, "m1", version: 2) puts externalMenuId and
        /// version in the JSON, with no priceCategoryId, language or startRevision keys.
        /// </summary>
        public ExternalMenuByIdRequest(List<Guid> organizationIds, string externalMenuId, Guid? priceCategoryId = default, int? version = default, string language = default, long? startRevision = default) : base(organizationIds)
        {
            ExternalMenuId = externalMenuId;
            PriceCategoryId = priceCategoryId;
            Version = version;
            Language = language;
            StartRevision = startRevision;
        }
    }
}
