/*
 * Card data mapped to JSON. Null properties are left out when serializing, so a card built from a
 * track alone writes only the "track" key.
 */
using Newtonsoft.Json;
using System;

namespace Get.Binaries.IikoTransportDTOs.DTOs
{
	[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
	public class Card
	{
		[JsonProperty(PropertyName = "id")]
		public Guid? Id { get; set; }

		[JsonProperty(PropertyName = "track")]
		public string Track { get; set; }

		[JsonProperty(PropertyName = "number")]
		public string Number { get; set; }


		[JsonProperty(PropertyName = "validToDate")]
		public string ValidToDate { get; set; }




		public Card()
		{

		}

		public Card(string track)
		{
			Track = track;
			Id = null;
			Number = null;
			ValidToDate = null;
		}
	}
}
