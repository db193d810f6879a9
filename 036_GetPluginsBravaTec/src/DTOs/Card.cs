/*
 * Holds one card from a redemption, with redeemed amount and balance as decimals and status, dates
 * and category types as raw strings.
 */
using Newtonsoft.Json;

namespace Get.Plugins.BravaTec.DTOs
{
    public class Card
    {
        [JsonProperty("redeemedAmount")]
        public decimal RedeemedAmount { get; set; }

        [JsonProperty("cardNumber")]
        public string CardNumber { get; set; }

        [JsonProperty("cardBalance")]
        public decimal CardBalance { get; set; }

        [JsonProperty("cardStatus")]
        public string CardStatus { get; set; }

        [JsonProperty("cardExpiryDate")]
        public string CardExpiryDate { get; set; }

        /// <summary>
        /// These two keys begin with a capital letter, unlike the rest, and the attribute fixes
        /// that exact spelling.
        /// </summary>
        [JsonProperty("CardcategoryType")]
        public string CardcategoryType { get; set; }

        [JsonProperty("redeemStartDate")]
        public string RedeemStartDate { get; set; }

        [JsonProperty("BucketcategoryType")]
        public string BucketcategoryType { get; set; }
    }
}
