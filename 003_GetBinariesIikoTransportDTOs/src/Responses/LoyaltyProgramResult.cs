/*
 * Outcome of one marketing campaign inside a calculation result. It holds the campaign id and
 * name, lists of discounts, upsales, free products and available combos, the available combo
 * specification ids, and a certificate-activation flag.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.Binaries.IikoTransportDTOs.Responses
{
    public class LoyaltyProgramResult
    {
        [JsonProperty(PropertyName = "marketingCampaignId")]
        public Guid MarketingCampaignId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Lists typed as object hold whatever Json.NET builds from raw JSON, such as JObject for
        /// objects, so each element must be inspected by hand.
        /// </summary>
        [JsonProperty(PropertyName = "discounts")]
        public List<object> Discounts { get; set; }

        [JsonProperty(PropertyName = "upsales")]
        public List<object> Upsales { get; set; }

        [JsonProperty(PropertyName = "freeProducts")]
        public List<object> FreeProducts { get; set; }

        [JsonProperty(PropertyName = "availableComboSpecifications")]
        public List<Guid> AvailableComboSpecifications { get; set; }

        [JsonProperty(PropertyName = "availableCombos")]
        public List<object> AvailableCombos { get; set; }

        [JsonProperty(PropertyName = "needToActivateCertificate")]
        public bool NeedToActivateCertificate { get; set; }
    }
}
