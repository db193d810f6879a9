/*
 * Offer selection replies reuse the loyalty discounts-and-gifted-products response unchanged.
 */
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;

namespace Get.Component.KioskExternalOperations.Models.Common.Responses
{
    public class SelectOffersResponse : LoyaltyApplyDiscountsAndGiftedProductsResponse
    {
    }
}
