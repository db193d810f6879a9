/*
 * Organization list reply and its Organization entry type, which OrganizationsRequest also reuses.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.Binaries.IikoTransportDTOs.Responses
{
    public class Organizations : Response
    {
        /// <summary>
        /// A member cannot share its enclosing class's name, so the property is OrganizationsList
        /// while the JSON key stays "organizations".
        /// </summary>
        [JsonProperty(PropertyName = "organizations")]
        public List<Organization> OrganizationsList { get; set; }
    }
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Organization
    {
        [JsonProperty(PropertyName = "responseType")]
        public string ResponseType { get; set; }

        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        public Organization()
        {
        }

        /// <summary>
        /// Builds an id-only entry. With null-skipping on, it serializes as just its "id".
        /// </summary>
        public Organization(Guid organizationId)
        {
            Id = organizationId;
            Name = null;
            ResponseType = null;
        }
    }
}
