/*
 * Request to apply discounts and gifted products to an order. It includes a flag passed through as
 * isFromNoEditableBasket, and its values are fixed at construction.
 */
using System;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Requests
{
    public class LoyaltyApplyDiscountsAndGiftedProductsRequest
    {
        public LoyaltyApplyDiscountsAndGiftedProductsRequest(Guid orderId, bool isFromNoEditableBasket)
        {
            OrderId = orderId;
            IsFromNoEditableBasket = isFromNoEditableBasket;
        }

        [JsonProperty("orderId")]
        public Guid OrderId { get; private set; }

        [JsonProperty("isFromNoEditableBasket")]
        public bool IsFromNoEditableBasket { get; private set; }
    }
}
