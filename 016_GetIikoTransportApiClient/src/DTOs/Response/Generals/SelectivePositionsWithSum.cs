/*
 * Pairs a discounted position id with the discount sum applied to it.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
	public class SelectivePositionsWithSum
	{
		[JsonProperty("positionId")]
		public Guid PositionId;
		[JsonProperty("sum")]
		public decimal Sum;
	}
}
