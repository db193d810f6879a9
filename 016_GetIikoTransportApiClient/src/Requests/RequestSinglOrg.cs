/*
 * Base for single-organization request bodies. Derived types, such as the customer info request,
 * pass the organization id through this constructor.
 */
using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Requests
{
    public class RequestSinglOrg
    {
        public RequestSinglOrg(Guid organizationId)
        {
            OrganizationId = organizationId;
        }
        /// <summary>
        /// Идентификатор организации - источника данных
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId { get; set; }
    }

}
