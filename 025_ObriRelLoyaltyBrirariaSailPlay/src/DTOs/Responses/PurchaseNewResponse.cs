/*
 * Maps the reply to a new purchase: the purchase record, plus a CartInfo that wraps its own status
 * and the same Cart type used by the calculation response.
 */
using Newtonsoft.Json;
using System;

namespace ObriRel.Loyalty.Briraria.SailPlay.DTOs.Responses
{
    public class PurchaseNewResponse : Response
    {
        [JsonProperty("purchase")]
        public Purchase Purchase { get; set; }

        [JsonProperty("cart")]
        public CartInfo Cart { get; set; }
    }

    public class Purchase
    {
        [JsonProperty("is_completed")]
        public bool IsCompleted { get; set; }

        [JsonProperty("store_department_id")]
        public int StoreDepartmentId { get; set; }

        /// <summary>
        /// Nullable, so a null or missing completion date stays null, whereas PurchaseDate throws
        /// on JSON null.
        /// </summary>
        [JsonProperty("completed_date")]
        public DateTime? CompletedDate { get; set; }

        [JsonProperty("order_num")]
        public string OrderNum { get; set; }

        /// <summary>
        /// Id and UserId are long, so values beyond the int range still parse.
        /// </summary>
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

        [JsonProperty("price")]
        public string Price { get; set; }
    }

    public class CartInfo
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("cart")]
        public Cart Cart { get; set; }
    }
}
