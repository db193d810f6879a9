/*
 * Request body listing payments, and optionally tips, for an order; the order and organization ids
 * come from the RequestSinglOrgAndOrder base.
 */
using Get.IikoTransportApiClient.DTOs.Request.Generals;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Requests.Orders
{
	public class AddOrderPaymentsRequest : RequestSinglOrgAndOrder
	{
		/// <summary>
		/// Tips defaults to null. Neither field ignores nulls, so whether a null list is written
		/// depends on the serializer settings.
		/// </summary>
		public AddOrderPaymentsRequest(Guid organizationId, Guid orderId, List<Payment> payments,
			List<Tip> tips = null) : base(organizationId, orderId)
		{
			Payments = payments;

			Tips = tips;
		}

		/// <summary>
		/// Чаевые
		/// </summary>
		[JsonProperty("tips")]
		public List<Tip> Tips;

		/// <summary>
		/// Оплаты
		/// </summary>
		[JsonProperty("payments")]
		public List<Payment> Payments;
	}
}
