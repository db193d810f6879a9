using Get.IikoTransportApiClient.DTOs.Response.Dictionaries.RemovalTypes;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses
{
	// Класс ответов на запрос получения списка существующих в IikoTransport типов доставки
	public class RemovalTypesResponse : Response
	{
		/// <summary>
		/// Stays null when the response has no "removalTypes" key.
		/// </summary>
		[JsonProperty("removalTypes")]
		public List<RemovalType> RemovalTypes; // Список существующих в IikoTransport типов доставки
	}
}
