/*
 * Deserialization targets for a coupon lookup: the outer object wraps a list under couponInfo, and
 * each entry holds ids, number, series name, activation value and a deletion flag.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ObriRel.Front.IIkoCard5.DTOs
{
	public class CouponTrnResponse
	{
		/// <summary>
		/// Null when the key is absent from the JSON, since no initializer creates the list.
		/// </summary>
		[JsonProperty("couponInfo")]
		public List<CouponInfoTrnResponse> CouponInfo { get; set; }
	}

	public class CouponInfoTrnResponse
	{
		[JsonProperty("id")]
		public Guid Id { get; set; }
		[JsonProperty("number")]
		public string Number { get; set; }
		[JsonProperty("seriesName")]
		public string SeriesName { get; set; }
		[JsonProperty("seriesId")]
		public Guid SeriesId { get; set; }
		[JsonProperty("whenActivated")]
		public string WhenActivated { get; set; }
		[JsonProperty("isDeleted")]
		public bool IsDeleted { get; set; }
	}
}
