/*
 * Combo entry mapped to JSON with id, name, amount, price and source id. It can be built empty,
 * from separate values, or as a field-by-field copy of another combo.
 */
using System;
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.DTOs
{
	/// <summary>
	/// Null-skipping only affects Name, because the other properties are value types; unset Guids
	/// are still written as Guid.Empty.
	/// </summary>
	[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
	public class Combo
	{
		[JsonProperty(PropertyName = "id")]
		public Guid Id { get; set; }

		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }

		[JsonProperty(PropertyName = "amount")]
		public int Amount { get; set; }

		[JsonProperty(PropertyName = "price")]
		public decimal Price { get; set; }

		[JsonProperty(PropertyName = "sourceId")]
		public Guid SourceId { get; set; }

		public Combo()
		{
		}

		public Combo(Guid id, string name, int amount, decimal price, Guid sourceId)
		{
			Id = id;
			Name = name;
			Amount = amount;
			Price = price;
			SourceId = sourceId;
		}

		/// <summary>
		/// Copies each field. A null combo throws NullReferenceException on the first access.
		/// </summary>
		public Combo(Combo combo)
		{
			Id = combo.Id;
			Name = combo.Name;
			Amount = combo.Amount;
			Price = combo.Price;
			SourceId = combo.SourceId;
		}
	}
}
