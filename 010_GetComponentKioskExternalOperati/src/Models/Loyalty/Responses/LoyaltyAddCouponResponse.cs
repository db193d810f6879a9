/*
 * Coupon response with the same shape as GiftsInfo.
 */
using Get.Component.KioskExternalOperations.Models.Common.DTOs;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Responses
{
    public class LoyaltyAddCouponResponse : GiftsInfo
    {
    }
}
