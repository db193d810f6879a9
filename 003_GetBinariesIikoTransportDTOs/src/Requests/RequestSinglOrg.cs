/*
 * Base for requests on one organization. Each derived constructor must pass its organizationId.
 */
using Newtonsoft.Json;
using System;

namespace Get.Binaries.IikoTransportDTOs.Requests
{
	public class RequestSinglOrg
	{
		[JsonProperty(PropertyName = "organizationId")]
		public Guid OrganizationId { get; set; }

		public RequestSinglOrg(Guid organizationId)
		{
			OrganizationId = organizationId;
		}
	}
}
