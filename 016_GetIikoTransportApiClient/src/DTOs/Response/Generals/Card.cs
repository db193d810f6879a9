using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
	/// <summary>
	/// Null members are left out when this card is serialized, so a card built from a track alone
	/// is sent with only the track field.
	/// </summary>
	[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
	public class Card
	{
		/// <summary>
		/// Идентификатор карты
		/// </summary>
		[JsonProperty("id")]
		public Guid? Id { get; set; }
		/// <summary>
		/// Трек-код карты
		/// </summary>
		[JsonProperty("track")]
		public string Track { get; set; }
		/// <summary>
		/// Номер карты, строка
		/// </summary>
		[JsonProperty("number")]
		public string Number { get; set; }
		/// <summary>
		/// Дата окончания действия карты, строка в формате гггг-мм-дд (UTC)
		/// </summary>
		[JsonProperty("validToDate")]
		public string ValidToDate { get; set; }

		/// <summary>
		/// Parameterless constructor used when the card is deserialized from JSON.
		/// </summary>
		public Card() { }
		/// <summary>
		/// Builds a card identified by track code only; the other fields stay null and are
		/// therefore omitted from the JSON.
		/// </summary>
		public Card(string track)
        {
			Track = track;
			Id = null;
			Number = null;
			ValidToDate = null;
		}
	}
}
