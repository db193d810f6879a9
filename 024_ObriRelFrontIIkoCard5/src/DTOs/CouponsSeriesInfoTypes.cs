/*
 * Tells how coupon series apply to a coupon action.
 */
namespace ObriRel.Front.IIkoCard5.DTOs
{
    public enum CouponsSeriesInfoTypes
    {
        Nan = 0,
        Selected = 1,
        Any = 2,
    }
}
