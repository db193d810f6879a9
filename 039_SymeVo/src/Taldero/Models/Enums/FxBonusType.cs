/*
 * String pay-type codes that the API client matches to choose bonus or discount endpoints.
 */
namespace SymeVo.Taldero.Models.Enums
{
    public class FxBonusType
    {
        public const string Bonus = "BONUS";
        public const string BonusDiscount = "BONUS_DISCOUNT";
        public const string Discount = "DISCOUNT";
        public const string Chop = "CHOP";
    }
}
