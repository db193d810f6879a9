/*
 * Payment modes whose Description texts match the card Type strings that the handler compares.
 */
using System.ComponentModel;
namespace SymeVo.Taldero.Models.DTOs {
    public enum PayType {
        [Description("BONUS")]
        Bonus,
        [Description("BONUS_DISCOUNT")]
        BonusDiscount,
        [Description("DISCOUNT")]
        Discount
    }
}
