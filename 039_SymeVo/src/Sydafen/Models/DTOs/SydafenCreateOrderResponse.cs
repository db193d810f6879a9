/*
 * Order creation response that pairs a Guid id with an integer server id.
 */
using Newtonsoft.Json;
using System;

namespace SymeVo.Sydafen.Models.DTOs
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
