/*
 * String constants for payType; the API client routes only the first three to endpoints.
 */
namespace SymeVo.Sydafen.Enums
{
    public class SydafenBonusType
    {
        public const string Bonus = "BONUS";
        public const string BonusDiscount = "BONUS_DISCOUNT";
        public const string Discount = "DISCOUNT";
        public const string Chop = "CHOP";
    }
}
