/*
 * Wraps an order for the organization and terminal group held by the RequestSinglOrgAndTerminal
 * base, with optional creation settings.
 */
using Get.IikoTransportApiClient.DTOs.Request.Generals;
using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Requests.Orders.CreateOrder
{
	public class CreateOrderRequest : RequestSinglOrgAndTerminal
	{
		/// <summary>
		/// Settings default to null and are then omitted from the JSON. The terminal group id is a
		/// non-null Guid here, so the base sends it unless it is later set to null.
		/// </summary>
		public CreateOrderRequest(Guid organizationId, Guid terminalGroupId, 
			Order order, CreateOrderSettings createOrderSettings = null) : base(organizationId, terminalGroupId)
		{
			Order = order;

			CreateOrderSettings = createOrderSettings;
		}

		/// <summary>
		/// Заказ
		/// </summary>
		[JsonProperty("order")]
		public Order Order;

		/// <summary>
		/// Настройки
		/// </summary>
		[JsonProperty("createOrderSettings", NullValueHandling = NullValueHandling.Ignore)]
		public CreateOrderSettings CreateOrderSettings;
    }
}
