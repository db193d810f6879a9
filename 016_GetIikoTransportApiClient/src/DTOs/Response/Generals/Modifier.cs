/*
 * Deserializes one modifier attached to an order item, with product, amounts, prices and optional
 * deletion and tax data; Item.Modifiers holds a list of these.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    public class Modifier
    {
        [JsonProperty("product")]
        public Product Product;
        [JsonProperty("amount")]
        public decimal Amount;
        [JsonProperty("amountIndependentOfParentAmount")]
        public bool AmountIndependentOfParentAmount;
        /// <summary>
        /// Optional; dropped from serialized output when null, as are the other members below that
        /// carry both Ignore settings.
        /// </summary>
        [JsonProperty("productGroup", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public ProductGroup ProductGroup;
        [JsonProperty("price")]
        public decimal Price;
        [JsonProperty("pricePredefined")]
        public bool PricePredefined;
        /// <summary>
        /// Non-nullable, unlike Item.ResultSum: a missing value deserializes as 0 and is always
        /// written back.
        /// </summary>
        [JsonProperty("resultSum")]
        public decimal ResultSum;
        [JsonProperty("deleted", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public Deleted Deleted;
        [JsonProperty("positionId", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public Guid? PositionId;
        /// <summary>
        /// For int? the default is null, so DefaultValueHandling.Ignore drops only null; a
        /// DefaultAmount of 0 is still written, as "defaultAmount": 0.
        /// </summary>
        [JsonProperty("defaultAmount", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public int? DefaultAmount;
        [JsonProperty("hideIfDefaultAmount", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public bool? HideIfDefaultAmount;
        [JsonProperty("taxPercent", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public decimal? TaxPercent;
        [JsonProperty("freeOfChargeAmount", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public int? FreeOfChargeAmount;
    }
}
