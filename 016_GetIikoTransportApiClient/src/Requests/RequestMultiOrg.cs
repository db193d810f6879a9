/*
 * Base for request bodies that target several organizations at once. It holds their ids as the
 * organizationIds list taken from the constructor.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Requests
{
    public class RequestMultiOrg
    {
        public RequestMultiOrg(List<Guid> organizationIds)
        {
            OrganizationIds = organizationIds;
        }
        /// <summary>
        /// Идентификаторы мест выполнения
        /// </summary>
        [JsonProperty("organizationIds")]
        public List<Guid> OrganizationIds { get; set; }
    }
}
