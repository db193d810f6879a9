/*
 * Defines the settings objects for four coupon action kinds (gift, percent discount, fixed sum and
 * special price), which Newtonsoft.Json fills from an action's Settings JSON using the
 * JsonProperty names. Each class implements ICouponAction and also carries the CouponInfo of the
 * coupon condition its action was bound to. CuoponProgram attaches that CouponInfo through
 * SetCouponInfo right after deserializing. GiftItem and SpecialPriceItem are the element types of
 * the Items lists.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObriRel.Front.IIkoCard5.DTOs
{
    /// <summary>
    /// Поля для действия 1 в программе. Подарок
    /// </summary>
    public class GiftAction : ICouponAction
    {
        [JsonProperty("IncludeModifiers")]
        public bool IncludeModifiers { get; set; }

        [JsonProperty("Caption")]
        public string Caption { get; set; }

        /// <summary>
        /// Nothing here fills in a missing Items array, so it stays null when the settings JSON
        /// lacks it.
        /// </summary>
        [JsonProperty("Items")]
        public List<GiftItem> Items { get; set; }
        [JsonProperty("WithdrawFromWalletOnUse")]
        public bool WithdrawFromWalletOnUse { get; set; }

        [JsonProperty("WithdrawalMultiplier")]
        public int WithdrawalMultiplier { get; set; }

        /// <summary>
        /// This property has no JsonProperty attribute and a private setter, so deserialization
        /// leaves it null until SetCouponInfo is called.
        /// </summary>
        public CouponInfo CouponInfo { get; private set; }
        public void SetCouponInfo(CouponInfo couponInfo) => CouponInfo = couponInfo;
    }

    public class GiftItem
    {
        [JsonProperty("Code")]
        public string Code { get; set; }

        [JsonProperty("Sizes")]
        public List<string> Sizes { get; set; }

        [JsonProperty("DisplayName")]
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Поля для действия 2 в программе. Процентная скидка на выбранные номенклатуры
    /// </summary>
    public class PrecentDiscountAction : ICouponAction
    {
        /// <summary>
        /// The value is stored exactly as it arrives in the settings, with no range check in this
        /// class.
        /// </summary>
        [JsonProperty("DiscountPercent")]
        public decimal DiscountPercent { get; set; }

        [JsonProperty("AppliedToDiscountedItems")]
        public bool AppliedToDiscountedItems { get; set; }

        public CouponInfo CouponInfo { get; private set; }

        public void SetCouponInfo(CouponInfo couponInfo) => CouponInfo = couponInfo;

    }
    /// <summary>
    /// Поля для действия 3 в программе. Скидка фиксированной суммы
    /// </summary>
    public class FixedSumAction : ICouponAction
    {
        [JsonProperty("DiscountSum")]
        public decimal DiscountSum { get; set; }

        public CouponInfo CouponInfo { get; private set; }

        public void SetCouponInfo(CouponInfo couponInfo) => CouponInfo = couponInfo;
    }

    /// <summary>
    /// Поля для действия 4 в программе.
    /// </summary>
    public class SpecialPriceAction : ICouponAction
    {
        [JsonProperty("IncludeModifiers")]
        public bool IncludeModifiers { get; set; }

        [JsonProperty("Items")]
        public List<SpecialPriceItem> Items { get; set; }

        /// <summary>
        /// Like the other actions, this is set only through SetCouponInfo, and actions built from
        /// one binding share the same CouponInfo instance.
        /// </summary>
        public CouponInfo CouponInfo { get; private set; }

        public void SetCouponInfo(CouponInfo couponInfo) => CouponInfo = couponInfo;
    }

    public class SpecialPriceItem
    {
        [JsonProperty("MaskValue")]
        public string MaskValue { get; set; }

        /// <summary>
        /// The MaskType, ApplyMaskFilter and SpecialPriceType codes are kept as raw integers, and
        /// nothing in this class interprets them.
        /// </summary>
        [JsonProperty("MaskType")]
        public int MaskType { get; set; }

        [JsonProperty("ApplyMaskFilter")]
        public int ApplyMaskFilter { get; set; }

        [JsonProperty("SpecialPriceType")]
        public int SpecialPriceType { get; set; }

        [JsonProperty("Quantity")]
        public decimal Quantity { get; set; }

        [JsonProperty("Size")]
        public string Size { get; set; }
    }
}
