/*
 * Lets a coupon action expose its coupon condition and have it replaced.
 */
namespace ObriRel.Front.IIkoCard5.DTOs
{
    public interface ICouponAction
    {
        CouponInfo CouponInfo { get; }
        void SetCouponInfo(CouponInfo couponInfo);
    }
}
