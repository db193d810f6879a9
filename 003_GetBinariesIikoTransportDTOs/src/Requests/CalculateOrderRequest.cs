/*
 * Order-calculation request for one organization and terminal group. It carries the order plus
 * lists of payment campaign, manual condition and dynamic discount ids.
 */
using System;
using System.Collections.Generic;
using Get.Binaries.IikoTransportDTOs.DTOs;
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.Requests
{
	/// <summary>
	/// A null order or null list is omitted from the JSON, so callers can pass null for any list
	/// they do not use. The Guid ids are always written.
	/// </summary>
	[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
	public class CalculateOrderRequest : RequestSinglOrg
	{

		[JsonProperty(PropertyName = "terminalGroupId")]
		public Guid TerminalGroupId { get; set; }

		[JsonProperty(PropertyName = "order")]
		public Order Order { get; set; }

		[JsonProperty(PropertyName = "availablePaymentMarketingCampaignIds")]
		public List<Guid> AvailablePaymentMarketingCampaignIds { get; set; }

		[JsonProperty(PropertyName = "applicableManualConditions")]
		public List<Guid> ApplicableManualConditions { get; set; }

		[JsonProperty(PropertyName = "dynamicDiscounts")]
		public List<Guid> DynamicDiscounts { get; set; }


		/// <summary>
		/// Lists are stored by reference, not copied, so a caller's later changes show up in the
		/// serialized body.
		/// </summary>
		public CalculateOrderRequest(Guid organizationId, Guid terminalGroupId, Order order, List<Guid> availablePaymentMarketingCampaignIds, List<Guid> applicableManualConditions, List<Guid> dynamicDiscounts) : base(organizationId)
		{
			TerminalGroupId = terminalGroupId;
			Order = order;
			AvailablePaymentMarketingCampaignIds = availablePaymentMarketingCampaignIds;
			ApplicableManualConditions = applicableManualConditions;
			DynamicDiscounts = dynamicDiscounts;
		}

	}
}
