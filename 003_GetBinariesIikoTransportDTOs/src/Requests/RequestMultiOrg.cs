/*
 * Base for requests that span several organizations. Derived constructors pass the id list, which
 * is serialized as organizationIds.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.Binaries.IikoTransportDTOs.Requests
{
	public class RequestMultiOrg
	{
		[JsonProperty(PropertyName = "organizationIds")]
		public List<Guid> OrganizationIds { get; set; }

		public RequestMultiOrg(List<Guid> organizationIds)
		{
			OrganizationIds = organizationIds;
		}
	}
}
