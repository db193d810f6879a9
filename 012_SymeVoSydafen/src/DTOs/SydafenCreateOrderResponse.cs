/*
 * Maps an order response's id key to a Guid and idServer to an integer.
 */
using Newtonsoft.Json;
using System;
namespace SymeVo.Sydafen.DTOs
{
	[JsonObject("order")]
	public class SydafenCreateOrderResponse
	{
		[JsonProperty("id")]
		public Guid Id { get; set; }

		[JsonProperty("idServer")]
		public int IdServer { get; set; }
	}
}
