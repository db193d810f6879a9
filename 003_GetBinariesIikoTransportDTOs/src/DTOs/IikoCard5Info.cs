/*
 * Holds a coupon code and an optional list of manually applied condition ids for an order's card
 * block. No null-skipping attribute is set, so unset members serialize as JSON null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.Binaries.IikoTransportDTOs.DTOs
{
    public class IikoCard5Info
    {
        [JsonProperty("coupon")]
        public string? Coupon { get; set; }
        [JsonProperty("applicableManualConditions")]
        public List<Guid>? ApplicableManualConditions { get; set; }

        public IikoCard5Info()
        {

        }

        public IikoCard5Info(string coupon, List<Guid>? applicableManualConditions)
        {
            Coupon = coupon;
            ApplicableManualConditions = applicableManualConditions;
        }
    }
}
