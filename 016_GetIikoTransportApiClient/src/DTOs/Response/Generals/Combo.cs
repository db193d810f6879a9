using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    /// <summary>
    /// A combo in an order; the items belonging to it point back to it through their combo
    /// information.
    /// </summary>
    public class Combo
    {
		/// <summary>
		/// Идентификатор комбо
		/// </summary>
		[JsonProperty("id")]
		public Guid Id;
		/// <summary>
		/// Название комбо
		/// </summary>
		[JsonProperty("name")]
		public string Name;
		/// <summary>
		/// Количество использований данного комбо
		/// </summary>
		[JsonProperty("amount")]
		public int Amount;
		/// <summary>
		/// Цена комбо
		/// </summary>
		[JsonProperty("price")]
		public decimal Price;
		/// <summary>
		/// Идентификатор комбо в исходной системе
		/// </summary>
		[JsonProperty("sourceId")]
		public Guid SourceId;
		/// <summary>
		/// Размер комбо
		/// </summary>
		[JsonProperty("size", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
		public Size Size;
	}
}
