/*
 * Request body that adds items, and optionally combos and settings, to an order; the order and
 * organization ids come from the RequestSinglOrgAndOrder base.
 */
using Get.IikoTransportApiClient.DTOs.Request.Generals;
using Get.IikoTransportApiClient.DTOs.Request.Orders.AddOrderItems;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Requests.Orders
{
	public class AddOrderItemsRequest : RequestSinglOrgAndOrder
	{
		/// <summary>
		/// Settings and combos default to null, and their fields ignore nulls, so leaving those
		/// arguments out drops addOrderItemsSettings and combos from the JSON. The items field has
		/// no such attribute.
		/// </summary>
		public AddOrderItemsRequest(Guid organizationId, Guid orderId, List<Item> items,
			AddOrderItemsSettings addOrderItemsSettings = null, List<Combo> combos = null) : base(organizationId, orderId)
		{
			Items = items;

			AddOrderItemsSettings = addOrderItemsSettings;

			Combos = combos;
		}

		/// <summary>
		/// Настройки
		/// </summary>
		[JsonProperty("addOrderItemsSettings", NullValueHandling = NullValueHandling.Ignore)]
		public AddOrderItemsSettings AddOrderItemsSettings;

		/// <summary>
		/// Блюда
		/// </summary>
		[JsonProperty("items")]
		public List<Item> Items;

		/// <summary>
		/// Комбо
		/// </summary>
		[JsonProperty("combos", NullValueHandling = NullValueHandling.Ignore)]
		public List<Combo> Combos;
	}
}
