using Get.IikoTransportApiClient.DTOs.Response.Menu.CheckItemsInOutOfStockList;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Responses.General.Menu
{
	// Класс ответа на проверку отсутствия товаров в стоп-листе
	public class CheckItemsInOutOfStockListResponse : Response
	{
		/// <summary>
		/// Items found in the stop list; an empty list means none were rejected.
		/// </summary>
		[JsonProperty("rejectedItems")]
		public List <RejectedItem> RejectedItems; // Список отклонённых товаров
	}
}
