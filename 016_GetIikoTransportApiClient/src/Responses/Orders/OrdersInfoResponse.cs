using Get.IikoTransportApiClient.DTOs.Response.Orders.CreateOrder;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.Orders
{
	// Класс ответов на запрос проверки корректности полей заказа (доставки, самовывоза и бронирования столиков) перед его фактическим созданием
	public class OrdersInfoResponse : Response
	{
		/// <summary>
		/// One entry per order checked; the list is null when the key is missing.
		/// </summary>
		[JsonProperty("orders")]
		public List <CommonOrderInfo> Orders; // Информация заказов (доставки, самовывоза и бронирования столиков)
	}
}
