/*
 * Replaces the payments and tips of one order in one organization; both lists hold Payment
 * entries.
 */
using System;
using System.Collections.Generic;
using Get.Binaries.IikoTransportDTOs.DTOs;
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.Requests
{
	/// <summary>
	/// A null payments or tips list is left out of the JSON rather than sent as null.
	/// </summary>
	[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
	public class ChangeTableOrdersPaymentsRequest : RequestSinglOrg
	{
		[JsonProperty(PropertyName = "orderId")]
		public Guid OrderId { get; set; }

		[JsonProperty(PropertyName = "payments")]
		public List<Payment> Payments { get; set; }

		[JsonProperty(PropertyName = "tips")]
		public List<Payment> Tips { get; set; }

		public ChangeTableOrdersPaymentsRequest(Guid organizationId, Guid orderId, List<Payment> payments, List<Payment> tips) : base(organizationId)
		{
			OrderId = orderId;
			Payments = payments;
			Tips = tips;
		}
	}
}
