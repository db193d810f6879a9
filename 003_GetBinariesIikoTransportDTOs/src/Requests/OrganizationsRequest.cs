/*
 * Wraps Organization entries under "organizations". The parameterless constructor starts with an
 * empty list; the other stores the caller's list as given, even null.
 */
using System.Collections.Generic;
using Get.Binaries.IikoTransportDTOs.Responses;
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.Requests
{
    public class OrganizationsRequest
    {
        public OrganizationsRequest(List<Organization> organizations)
        {
            Organizations = organizations;
        }

        public OrganizationsRequest()
        {
            Organizations = new List<Organization>();
        }


		[JsonProperty(PropertyName = "organizations")]
		public List<Organization> Organizations { get; set; }

	}
}
