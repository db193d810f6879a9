/*
 * Builds a new purchase request either from a live order or from an earlier calculation response.
 * The store department comes from settings, and the order id, formatted by Guid.ToString, becomes
 * the order number.
 */
using ObriRel.Loyalty.Briraria.SailPlay.Statics;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;
using System;
using ObriRel.Loyalty.Briraria.SailPlay.DTOs.Responses;
using ObriRel.Loyalty.Briraria.SailPlay.Properties;

namespace ObriRel.Loyalty.Briraria.SailPlay.DTOs.Requests
{
    public class PurchaseNewRequest
    {
        public PurchaseNewRequest(string token, IOrder order, string userPhone = "", int discountPointsWriteoff = 0)
        {
            Token = token;
            StoreDepartmentId = Settings.Default.StoreDepartmentId;
            UserPhone = userPhone;
            Cart = ProductHelper.GetProductsAsCartItems(order);
            OrderNum = order.Id.ToString();
            DiscountPointsWriteoff = discountPointsWriteoff;
        }

        /// <summary>
        /// Rebuilds the cart from the calculation result rather than from an order, so it reflects
        /// the positions in that response.
        /// </summary>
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

        /// <summary>
        /// Unlike the calculation request, null is not ignored here, so a null phone is sent as
        /// JSON null.
        /// </summary>
        [JsonProperty("user_phone")]
        public string UserPhone { get; set; }

        [JsonProperty("order_num")]
        public string OrderNum { get; set; }

        [JsonProperty("discount_points_writeoff")]
        public int DiscountPointsWriteoff { get; set; }

        [JsonProperty("cart")]
        public string Cart { get; set; }

        /// <summary>
        /// Has only a getter, yet Json.NET still serializes it, and always as 0.
        /// </summary>
        [JsonProperty("force_complete")]
        public int ForceComplete { get => 0; }
    }
}
