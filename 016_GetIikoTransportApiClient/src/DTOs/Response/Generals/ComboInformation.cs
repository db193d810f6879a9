/*
 * Ties an order item to a combo by combo id, combo source id and group id.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
	public class ComboInformation
	{
		[JsonProperty("comboId")]
		public Guid ComboId;
		[JsonProperty("comboSourceId")]
		public Guid ComboSourceId;
		[JsonProperty("groupId")]
		public Guid GroupId;
	}
}
