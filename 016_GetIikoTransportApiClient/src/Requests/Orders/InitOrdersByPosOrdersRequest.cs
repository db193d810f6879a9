/*
 * Sends a list of POS order ids together with the organization and terminal group from the
 * RequestSinglOrgAndTerminal base. The caller's list is stored by reference, so later changes to
 * it show up in the body.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Requests.Orders
{
	internal class InitOrdersByPosOrdersRequest : RequestSinglOrgAndTerminal
	{
		public InitOrdersByPosOrdersRequest(Guid organizationId, Guid terminalGroupId,
			List<Guid> posOrderIds)
			: base(organizationId, terminalGroupId)
		{
			PosOrderIds = posOrderIds;
		}

		/// <summary>
		/// Id заказов в POS системе
		/// </summary>
		[JsonProperty("posOrderIds")]
		public List<Guid> PosOrderIds;
	}
}
