/*
 * Token answer that extends Response. It carries the token string, two integer pin code lists, and
 * flags for order-number purchases, gift purchases, manager gift purchases, points and overall
 * enablement.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    public class TokenResponse : Response
    {
        [JsonProperty("token")]
        public string Token { get; set; }
        /// <summary>
        /// Stored as List&lt;int&gt;; a JSON null leaves the property null rather than empty.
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
