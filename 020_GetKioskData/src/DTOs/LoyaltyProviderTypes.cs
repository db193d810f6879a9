/*
 * Names the supported loyalty provider kinds as enum values.
 */
namespace Get.KioskData.DTOs
{
    public enum LoyaltyProviderTypes
    {
        /// <summary>
        /// None comes first, so it is zero and the default.
        /// </summary>
        None,
        IikoCard,
        SyveTor,
        PremiumBonus
    }
}
