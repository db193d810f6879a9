/*
 * Maps the update-order reply: the activated coupon and any free product codes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ObriRel.Front.IIkoCard5.DTOs
{
    public class PosUpdateOrderResponse
    {
        [JsonProperty("loyatyResult")]
        public LoyatyResult LoyatyResult { get; set; }
    }

    /// <summary>
    /// Both members stay null when the reply omits them.
    /// </summary>
    public class LoyatyResult
    {
        [JsonProperty("activatedCoupon")]
        public ActivatedCoupon ActivatedCoupon { get; set; }
        [JsonProperty("availableFreeProductCodes")]
        public List<string> AvailableFreeProductCodes { get; set; }
    }

    public class ActivatedCoupon
    {
        [JsonProperty("Id")]
        public Guid Id { get; set; }
        [JsonProperty("Number")]
        public string Number { get; set; }
        [JsonProperty("Reusable")]
        public bool Reusable { get; set; }
        [JsonProperty("SeriesId")]
        public Guid SeriesId { get; set; }
        [JsonProperty("SeriesName")]
        public string SeriesName { get; set; }
        /// <summary>
        /// The activation time is left untyped, so it keeps whatever JSON form the reply uses.
        /// </summary>
        [JsonProperty("WhenActivated")]
        public object WhenActivated { get; set; }
    }
}
