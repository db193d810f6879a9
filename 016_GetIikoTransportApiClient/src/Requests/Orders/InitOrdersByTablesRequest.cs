/*
 * Sends a list of table ids with the organization and terminal group supplied to the
 * RequestSinglOrgAndTerminal base, and stores the caller's list by reference.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Requests.Orders
{
	internal class InitOrdersByTablesRequest : RequestSinglOrgAndTerminal
	{
		public InitOrdersByTablesRequest(Guid organizationId, Guid terminalGroupId,
			List<Guid> tableIds)
			: base(organizationId, terminalGroupId)
		{
			TableIds = tableIds;
		}

		/// <summary>
		/// Id столов
		/// </summary>
		[JsonProperty("tableIds")]
		public List<Guid> TableIds;
	}
}
