/*
 * Immutable JSON body for registering a guest by phone and name, with an optional card number.
 */
namespace ObriRel.PremiumBonus.DTOs
{
    using Newtonsoft.Json;

    public class RegisterGuestRequest
    {
        public RegisterGuestRequest(string phone, string name, string cardNumber)
        {
            this.Phone = phone;
            this.Name = name;

            if (!string.IsNullOrEmpty(cardNumber))
            {
                this.CardNumber = cardNumber;
            }
        }

        [JsonProperty("phone")]
        public string Phone { get; }

        [JsonProperty("name")]
        public string Name { get; }

        /// <summary>
        /// This stays null when the constructor gets a null or empty card number, so the
        /// card_number key is left out of the JSON.
        /// </summary>
        [JsonProperty("card_number", NullValueHandling = NullValueHandling.Ignore)]
        public string CardNumber { get; }
    }
}
