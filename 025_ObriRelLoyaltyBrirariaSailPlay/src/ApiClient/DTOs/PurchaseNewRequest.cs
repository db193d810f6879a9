/*
 * Builds the body for a new purchase. Both constructors store the given token, user phone and
 * points write-off, and read the store department id from Settings.Default at construction time.
 * The first takes the cart and order number from a live IOrder. The second takes the cart from a
 * calculate response and the order number from a separately passed Guid.
 */
using ObriRel.Loyalty.Briraria.SailPlay.Properties;
using ObriRel.Loyalty.Briraria.SailPlay.Statics;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;
using System;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    public class PurchaseNewRequest
    {
        public PurchaseNewRequest(string token, IOrder order, string userPhone = "", int discountPointsWriteoff = 0)
        {
            Token = token;
            StoreDepartmentId = Settings.Default.StoreDepartmentId;
            UserPhone = userPhone;
            // The cart is sent as a string built by ProductHelper, not as a nested JSON object.
            Cart = ProductHelper.GetProductsAsCartItems(order);
            OrderNum = order.Id.ToString();
            DiscountPointsWriteoff = discountPointsWriteoff;
        }

        public PurchaseNewRequest(string token, Guid orderId, CalculateLightResponse calculateLightResponse, string userPhone = "", int discountPointsWriteoff = 0)
        {
            Token = token;
            StoreDepartmentId = Settings.Default.StoreDepartmentId;
            UserPhone = userPhone;
            Cart = ProductHelper.GetCartItemsFromCalculateResponse(calculateLightResponse);
            OrderNum = orderId.ToString();
            DiscountPointsWriteoff = discountPointsWriteoff;
        }

        [JsonProperty("token")]
        public string Token { get; set; }
        [JsonProperty("store_department_id")]
        public int StoreDepartmentId { get; set; }
        [JsonProperty("user_phone")]
        public string UserPhone { get; set; }
        [JsonProperty("order_num")]
        public string OrderNum { get; set; }
        [JsonProperty("discount_points_writeoff")]
        public int DiscountPointsWriteoff { get; set; }
        [JsonProperty("cart")]
        public string Cart { get; set; }
        /// <summary>
        /// Getter-only and fixed at 0, so every serialized request carries force_complete 0.
        /// </summary>
        [JsonProperty("force_complete")]
        public int ForceComplete => 0;
    }
}
