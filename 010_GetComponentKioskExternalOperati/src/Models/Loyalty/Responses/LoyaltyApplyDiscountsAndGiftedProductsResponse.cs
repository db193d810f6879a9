/*
 * Response listing discounts and gifted products to apply, on top of the status fields from
 * StatusResponse. Neither list is initialized, so each is null when its key is missing from the
 * JSON.
 */
using System.Collections.Generic;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Responses
{
    public class LoyaltyApplyDiscountsAndGiftedProductsResponse : StatusResponse
    {
        /// <summary>
        /// Список скидок для применения
        /// </summary>
        [JsonProperty("discounts")]
        public List<Discount> Discounts { get; set; }

        /// <summary>
        /// Список подарков для применения
        /// </summary>
        [JsonProperty("giftedProducts")]
        public List<GiftedProduct> GiftedProducts { get; set; }
    }
}
