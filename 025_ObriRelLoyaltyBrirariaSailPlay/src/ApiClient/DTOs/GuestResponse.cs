/*
 * Guest profile answer that extends Response, so the status, status_code and message keys are read
 * onto the same object as the guest fields. Birth date and origin user id stay raw strings and sex
 * is an int. The points balance is a nested Points object, and the auth hash and referral
 * promocode are plain strings.
 */
using Newtonsoft.Json;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    public class GuestResponse : Response
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("phone")]
        public string Phone { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("first_name")]
        public string FirstName { get; set; }
        [JsonProperty("middle_name")]
        public string MiddleName { get; set; }
        [JsonProperty("last_name")]
        public string LastName { get; set; }
        [JsonProperty("birth_date")]
        public string BirthDate { get; set; }
        [JsonProperty("sex")]
        public int Sex { get; set; }
        [JsonProperty("origin_user_id")]
        public string OriginUserId { get; set; }
        [JsonProperty("points")]
        public Points Points { get; set; }
        [JsonProperty("auth_hash")]
        public string AuthHash { get; set; }
        [JsonProperty("referral_promocode")]
        public string ReferralPromocode { get; set; }
    }
}
