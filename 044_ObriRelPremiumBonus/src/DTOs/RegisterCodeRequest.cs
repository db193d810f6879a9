/*
 * Body for send-register-code; Newtonsoft still serializes the get-only Phone.
 */
namespace ObriRel.PremiumBonus.DTOs
{
    using Newtonsoft.Json;


    public class RegisterCodeRequest
    {
        public RegisterCodeRequest(string phone)
        {
            Phone = phone;
        }

        [JsonProperty("phone")]
        public string Phone { get; }
    }
}
