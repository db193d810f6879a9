/*
 * Builds the JSON body for an order calculation. Organization and terminal group come from the
 * RequestSinglOrgAndTerminal base, and the constructor sets the order, campaign and condition id
 * lists, dynamic discounts, coupon, referrer and trace flag.
 */
using Get.IikoTransportApiClient.DTOs.Request.Generals;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Requests.LoyaltyAndDiscounts.DiscountsAndPromotions
{
	/// <summary>
	/// Leaves every null-valued member out of the JSON, so a null coupon, referrerId or list is not
	/// sent at all; for example, referrerId = null produces no referrerId key.
	/// </summary>
	[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
	public class CalculateOrderRequest : RequestSinglOrgAndTerminal
	{
		/// <summary>
		/// Coupon and referrerId default to null and are then omitted. isLoyaltyTraceEnabled
		/// defaults to true and is a plain bool, so it is always written, as true unless the caller
		/// passes false.
		/// </summary>
		public CalculateOrderRequest(Guid organizationId, Guid terminalGroupId, Order order, List<Guid> availablePaymentMarketingCampaignIds, List<Guid> applicableManualConditions, List<DynamicDiscount> dynamicDiscounts, string coupon = null, bool isLoyaltyTraceEnabled = true, Guid? referrerId = null) : base(organizationId, terminalGroupId)
		{
			TerminalGroupId = terminalGroupId;
			Order = order;
			AvailablePaymentMarketingCampaignIds = availablePaymentMarketingCampaignIds;
			ApplicableManualConditions = applicableManualConditions;
			DynamicDiscounts = dynamicDiscounts;
			IsLoyaltyTraceEnabled = isLoyaltyTraceEnabled;
			Coupon = coupon;
			ReferrerId = referrerId;
		}

		/// <summary>
		/// Заказ
		/// </summary>
		[JsonProperty("order")]
		public Order Order { get; set; }

		/// <summary>
		/// Купон
		/// </summary>
		[JsonProperty("coupon", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string Coupon { get; set; }

		/// <summary>
		/// Id рефералла
		/// </summary>
		[JsonProperty("referrerId")]
		public Guid? ReferrerId { get; set; }

		/// <summary>
		/// Включена ли трассировка расчёта лояльности
		/// </summary>
		[JsonProperty("isLoyaltyTraceEnabled")]
		public bool IsLoyaltyTraceEnabled { get; set; }

		/// <summary>
		/// Id маркетинговые акции
		/// </summary>
		[JsonProperty("availablePaymentMarketingCampaignIds")]
		public List<Guid> AvailablePaymentMarketingCampaignIds { get; set; }

		/// <summary>
		/// Id маркетинговых акций
		/// </summary>
		[JsonProperty("applicableManualConditions")]
		public List<Guid> ApplicableManualConditions { get; set; }

		/// <summary>
		/// Динамические скидки
		/// </summary>
		[JsonProperty("dynamicDiscounts")]
		public List<DynamicDiscount> DynamicDiscounts { get; set; }
	}
}
