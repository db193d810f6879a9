/*
 * Client id and phone that GetClient deserializes from the response.
 */
using Newtonsoft.Json;

namespace SymeVo.Sydafen.Models.DTOs
{
	public class SydafenClient
	{
		[JsonProperty("client_id")]
		public int ClientId { get; set; }

		[JsonProperty("phone")]
		public string Phone { get; set; }
	}
}
