/*
 * Purchase record read from JSON. Ids are longs, the points delta is an int and the purchase date
 * is a DateTime, while price and clerk pin stay strings.
 */
using Newtonsoft.Json;
using System;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    public class Purchase
    {
        [JsonProperty("is_completed")]
        public bool IsCompleted { get; set; }
        [JsonProperty("store_department_id")]
        public int StoreDepartmentId { get; set; }
        /// <summary>
        /// Nullable, so a JSON null or an absent completion date deserializes without error.
        /// </summary>
        [JsonProperty("completed_date")]
        public DateTime? CompletedDate { get; set; }
        [JsonProperty("order_num")]
        public string OrderNum { get; set; }
        [JsonProperty("id")]
        public long Id { get; set; }
        [JsonProperty("points_delta")]
        public int PointsDelta { get; set; }
        [JsonProperty("public_key")]
        public string PublicKey { get; set; }
        [JsonProperty("user_id")]
        public long UserId { get; set; }
        [JsonProperty("purchase_date")]
        public DateTime PurchaseDate { get; set; }
        [JsonProperty("clerk_pin")]
        public string ClerkPin { get; set; }
        /// <summary>
        /// Kept as the raw JSON string and must be converted before any arithmetic.
        /// </summary>
        [JsonProperty("price")]
        public string Price { get; set; }
    }
}
