/*
 * Deserialization target for a list of manual conditions, each with an id, a caption and a
 * dynamic-discount flag; the list is null when the key is missing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ObriRel.Front.IIkoCard5.DTOs
{
	public class ManualConditionsResponse
	{
		[JsonProperty("manualConditions")]
		public List<ManualCondition> ManualConditions { get; set; }
	}

	public class ManualCondition
	{
		[JsonProperty("id")]
		public Guid Id { get; set; }
		[JsonProperty("caption")]
		public string Caption { get; set; }
		[JsonProperty("isDynamicDiscount")]
		public bool IsDynamicDiscount { get; set; }
	}
}
