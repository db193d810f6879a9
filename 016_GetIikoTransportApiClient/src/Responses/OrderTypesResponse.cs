using Get.IikoTransportApiClient.DTOs.Response.Dictionaries.OrderTypes;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses
{
	// Класс ответов на запрос получения списка существующих в IikoTransport типов заказов
	public class OrderTypesResponse : Response
	{
		/// <summary>
		/// Stays null when the response has no "orderTypes" key.
		/// </summary>
		[JsonProperty("orderTypes")]
		public List <OrderTypes> OrderTypes; // Список существующих в IikoTransport типов заказов
	}
}
