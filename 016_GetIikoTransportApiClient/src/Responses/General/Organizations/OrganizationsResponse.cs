using Get.IikoTransportApiClient.DTOs.Response.Organizations;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.General.Organizations
{
	// Класс ответа на получение информации о ресторанах
	public class OrganizationsResponse : Response
	{
		/// <summary>
		/// Stays null when the response has no "organizations" key.
		/// </summary>
		[JsonProperty("organizations")]
		public List <Organization> Organizations;
	}
}
