/*
 * Coupon-adding response that only inherits the additional-info list and gifts.
 */
namespace Get.KioskData.DTOs
{
    public class AddCouponResult : AdditionalsInfosResult { }
}
