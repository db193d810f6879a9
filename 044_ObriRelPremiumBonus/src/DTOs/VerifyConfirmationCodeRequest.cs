/*
 * Immutable JSON body pairing a phone number with a confirmation code to verify.
 */
namespace ObriRel.PremiumBonus.DTOs
{
    using Newtonsoft.Json;

    public class VerifyConfirmationCodeRequest
    {
        public VerifyConfirmationCodeRequest(string phone, string confirmationCode)
        {
            this.Phone = phone;
            this.ConfirmationCode = confirmationCode;
        }

        [JsonProperty("phone")]
        public string Phone { get; }

        [JsonProperty("code")]
        public string ConfirmationCode { get; }
    }
}
