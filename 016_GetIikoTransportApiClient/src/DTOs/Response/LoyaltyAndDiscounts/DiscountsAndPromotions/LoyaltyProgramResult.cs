/*
 * Holds one loyalty program's calculation result, filled from JSON by Newtonsoft.Json: the
 * campaign id and name, result lists, available combo specification ids and a certificate flag.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.DTOs.Response.LoyaltyAndDiscounts.DiscountsAndPromotions
{
    public class LoyaltyProgramResult
    {
        [JsonProperty("marketingCampaignId")]
        public Guid MarketingCampaignId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Items in this and the other object lists are untyped, so Newtonsoft fills them with
        /// JToken values, such as JObject, which callers must convert themselves.
        /// </summary>
        [JsonProperty("discounts")]
        public List<Object> Discounts { get; set; }

        [JsonProperty("upsales")]
        public List<Object> Upsales { get; set; }

        [JsonProperty("freeProducts")]
        public List<Object> FreeProducts { get; set; }

        [JsonProperty("availableComboSpecifications")]
        public List<Guid> AvailableComboSpecifications { get; set; }

        [JsonProperty("availableCombos")]
        public List<Object> AvailableCombos { get; set; }

        [JsonProperty("needToActivateCertificate")]
        public bool NeedToActivateCertificate { get; set; }
    }
}
