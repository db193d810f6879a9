using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    // Временное решение, для проверки необходимости верификации карты на стороне СРП.
    public class LoyaltyCheckResult
    {
        /// <summary>
        /// An absent authRequiresVerification reads as false.
        /// </summary>
        [JsonProperty("authRequiresVerification", Required = Required.Default)]
        public bool AuthRequiresVerification { get; set; }
    }
}
