using Get.IikoTransportApiClient.DTOs.Response.Menu.ExternalMenusWithPriceCategories;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.General.Menu
{
	// Класс ответа метода получения списка идентификаторов и названий внешних меню и ценовых категорий
	public class ExternalMenusWithPriceCategoriesResponse : Response
	{
		/// <summary>
		/// Left out on serialization when null, as is PriceCategories below.
		/// </summary>
		[JsonProperty("externalMenus", NullValueHandling = NullValueHandling.Ignore)]
		public List <ExternalMenu> ExternalMenus;
		[JsonProperty("priceCategories", NullValueHandling = NullValueHandling.Ignore)]
		public List <PriceCategory> PriceCategories;
	}
}
