/*
 * Carries an order's coupon and its manually applied loyalty conditions; each is left out of
 * output when null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    public class LoyaltyInfo
    {
        [JsonProperty("coupon", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string Coupon;
        /// <summary>
        /// Stays null when the key is absent; an empty JSON array gives an empty list instead.
        /// </summary>
        [JsonProperty("appliedManualConditions", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public List<Guid> AppliedManualConditions;
    }
}
