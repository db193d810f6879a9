/*
 * Holds payments and optional tips for an order, with the order and organization ids taken from
 * the RequestSinglOrgAndOrder base.
 */
using Get.IikoTransportApiClient.DTOs.Request.Generals;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Requests.Orders
{
	public class ChangeTableOrdersPaymentsRequest : RequestSinglOrgAndOrder
	{
		/// <summary>
		/// Tips defaults to null, and its field ignores nulls, so leaving it out drops the tips
		/// key. The payments field has no such rule.
		/// </summary>
		public ChangeTableOrdersPaymentsRequest(Guid organizationId, Guid orderId,
			List<Payment> payments, List<Tip> tips = null) : base(organizationId, orderId)
		{
			Payments = payments;

			Tips = tips;
		}

		/// <summary>
		/// Оплаты
		/// </summary>
		[JsonProperty("payments")]
		public List<Payment> Payments;

		/// <summary>
		/// Чаевые
		/// </summary>
		[JsonProperty("tips", NullValueHandling = NullValueHandling.Ignore)]
		public List<Tip> Tips;
	}
}
