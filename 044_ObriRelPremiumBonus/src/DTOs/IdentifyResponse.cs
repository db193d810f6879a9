/*
 * Reply of buyer-info and buyer-register. Blocked and Balance are nullable, so an absent field
 * stays null, and Identify treats a null Blocked as not blocked.
 */
namespace ObriRel.PremiumBonus.DTOs
{
    using Newtonsoft.Json;

    internal class IdentifyResponse : Response
    {
        [JsonProperty("is_registered")]
        public bool IsRegister { get; set; }
        [JsonProperty("blocked")]
        public bool? Blocked { get; set; }
        [JsonProperty("phone")]
        public string Phone { get; set; }
        [JsonProperty("surname")]
        public string Surname { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("middle_name")]
        public string MiddleName { get; set; }
        [JsonProperty("balance")]
        public decimal? Balance { get; set; }
    }
}
