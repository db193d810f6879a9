/*
 * Holds the deserialized result of a combo price calculation; unlike most responses here it does
 * not extend Response.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.General.Menu
{
	// Класс ответа метода расчета стоимости комбо-наборов
	public class CalculateComboPriceResponse
	{
		[JsonProperty("price")]
		public decimal Price;

		[JsonProperty("incorrectlyFilledGroups")]
		public List <Guid> IncorrectlyFilledGroups;
	}
}
