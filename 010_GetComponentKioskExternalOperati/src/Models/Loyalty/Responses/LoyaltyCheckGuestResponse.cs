/*
 * Tells whether authorizing the guest needs a verification step.
 */
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Responses
{
    public class LoyaltyCheckGuestResponse
    {
        [JsonProperty("authRequiresVerification")]
        public bool AuthRequiresVerification { get; set; }
    }
}
