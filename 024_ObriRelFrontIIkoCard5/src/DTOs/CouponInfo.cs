/*
 * Holds the coupon-series condition of a coupon action: how coupon series apply, and which series
 * IDs, read from and written to JSON under the property names shown.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ObriRel.Front.IIkoCard5.DTOs
{
    public class CouponInfo
    {
        [JsonProperty("PresenceType")]
        public CouponsSeriesInfoTypes PresenceType { get; set; }
        [JsonProperty("CouponSeriesIds")]
        public List<Guid> CouponSeriesIds { get; set; }
    }
}
