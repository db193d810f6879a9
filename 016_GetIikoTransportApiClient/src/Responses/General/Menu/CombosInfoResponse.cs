/*
 * Holds combo specifications, categories and warnings; it does not extend Response, so error and
 * correlationId keys are dropped.
 */
using Get.IikoTransportApiClient.DTOs.Response.Menu.ComboInformation;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.General.Menu
{
	// Класс ответа метода получения информации по комбо-наборам
	public class CombosInfoResponse
	{
		[JsonProperty("comboSpecifications")]
		public List <ComboSpecification> ComboSpecifications { get; set; }
		
		[JsonProperty("comboCategories")]
		public List <ComboCategory> ComboCategories { get; set; }
		
        /// <summary>
        /// Newtonsoft matches keys case-insensitively on read, so a lowercase "warnings" key still
        /// binds here.
        /// </summary>
        [JsonProperty("Warnings")]
        public List <Warning> Warnings { get; set; }
	}
}
