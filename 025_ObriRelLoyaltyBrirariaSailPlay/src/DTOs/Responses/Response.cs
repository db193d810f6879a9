/*
 * Defines the base reply with a status, an optional status code and a message. It is the common
 * base of CalculateLightResponse, the purchase responses and the guest and token replies declared
 * below.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObriRel.Loyalty.Briraria.SailPlay.DTOs.Responses
{
    public class Response
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// With NullValueHandling.Ignore, a JSON null is skipped on reading and a null value is
        /// left out on writing, so StatusCode stays null unless a number arrives.
        /// </summary>
        [JsonProperty("status_code", NullValueHandling = NullValueHandling.Ignore)]
        public int? StatusCode { get; set; }

        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }
    }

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

        /// <summary>
        /// Kept as text, so no date parsing or format check happens when it is read.
        /// </summary>
        [JsonProperty("birth_date")]
        public string BirthDate { get; set; }

        /// <summary>
        /// Nullable, so a null or absent value stays null, while the other numbers here become 0
        /// when absent.
        /// </summary>
        [JsonProperty("sex")]
        public int? Sex { get; set; }

        [JsonProperty("origin_user_id")]
        public string OriginUserId { get; set; }

        [JsonProperty("points")]
        public Points Points { get; set; }

        [JsonProperty("auth_hash")]
        public string AuthHash { get; set; }

        [JsonProperty("referral_promocode")]
        public string ReferralPromocode { get; set; }
    }

    /// <summary>
    /// Five separate counters read as ints, and none of them is derived from another here.
    /// </summary>
    public class Points
    {
        [JsonProperty("total")]
        public int Total { get; set; }

        [JsonProperty("spent")]
        public int Spent { get; set; }

        [JsonProperty("confirmed")]
        public int Confirmed { get; set; }

        [JsonProperty("spent_extra")]
        public int SpentExtra { get; set; }

        [JsonProperty("unconfirmed")]
        public int Unconfirmed { get; set; }
    }

    public class TokenResponse : Response
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        /// <summary>
        /// Pin codes arrive as integers, so a leading zero in a code cannot be kept.
        /// </summary>
        [JsonProperty("pin_codes")]
        public List<int> PinCodes { get; set; }

        [JsonProperty("pin_codes_managers")]
        public List<int> PinCodesManagers { get; set; }

        [JsonProperty("is_order_num_purchase")]
        public bool IsOrderNumPurchase { get; set; }

        [JsonProperty("is_order_num_purchase_gift")]
        public bool IsOrderNumPurchaseGift { get; set; }

        [JsonProperty("is_manager_can_purchase_gift")]
        public bool IsManagerCanPurchaseGift { get; set; }

        [JsonProperty("points_enabled")]
        public bool PointsEnabled { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }
    }
}
