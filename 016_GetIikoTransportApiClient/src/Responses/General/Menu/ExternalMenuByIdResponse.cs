using Get.IikoTransportApiClient.DTOs.Response.Menu.ExternalMenuById;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Responses.General.Menu
{
	// Класс ответа метода получения меню внешнего приложения по его id
	public class ExternalMenuByIdResponse
	{
		/// <summary>
		/// Left out on serialization when null.
		/// </summary>
		[JsonProperty("productCategories", NullValueHandling = NullValueHandling.Ignore)]
		public List <ProductCategory> ProductCategories; // Список категорий блюд
		[JsonProperty("customerTagGroups", NullValueHandling = NullValueHandling.Ignore)]
		public List <string> CustomerTagGroups; // Список групп тегов покупателей
		/// <summary>
		/// An integer id, unlike the Guid ids used in most other responses.
		/// </summary>
		[JsonProperty("id")]
		public int Id;
		[JsonProperty("name")]
		public string Name;
		[JsonProperty("description")]
		public string Description;
		/// <summary>
		/// Without an ignore setting this is written as null when absent, unlike the sibling lists.
		/// </summary>
		[JsonProperty("itemCategories")]
		public List <ItemCategory> ItemCategories; // Список категорий товаров
		[JsonProperty("comboCategories", NullValueHandling = NullValueHandling.Ignore)]
		public List <string> ComboCategories; // Список категорий комбо-наборов
	}
}
