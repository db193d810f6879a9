using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    /// <summary>
    /// Size reference by id and name, used by items and combos.
    /// </summary>
    public class Size
    {
		/// <summary>
		/// Идентификатор размера
		/// </summary>
		[JsonProperty("id")]
		public Guid Id;
		/// <summary>
		/// Название размера
		/// </summary>
		[JsonProperty("name")]
		public string Name;
	}
}
