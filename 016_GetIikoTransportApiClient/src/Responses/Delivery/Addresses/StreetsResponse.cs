/*
 * Response shape whose streets array deserializes into a list of Street objects, alongside the
 * members of the Response base.
 */
using Get.IikoTransportApiClient.DTOs.Response.Delivery.Addresses;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.Delivery.Addresses
{
	public class StreetsResponse : Response
	{
        /// <summary>
        /// Улицы
        /// </summary>
        [JsonProperty("streets")]
        public List<Street> Streets;
	}
}
