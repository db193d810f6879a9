/*
 * Builds the form payload for a cart calculation: the token, the store department from settings,
 * an optional phone and the cart as one JSON string. The three constructors differ only in where
 * that string comes from. One serializes a dictionary, one passes ready JSON through, and one
 * builds the string from an order with ProductHelper.GetProductsAsCartItems. Item describes one
 * cart line in that JSON.
 */
using ObriRel.Loyalty.Briraria.SailPlay.Properties;
using ObriRel.Loyalty.Briraria.SailPlay.Statics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    public class CalculateLightRequest
    {
        //Констркутор для расчета продуктов
        public CalculateLightRequest(string token, Dictionary<string, Item> cartItems, string userPhone = "")
        {
            Token = token;
            // Each constructor reads the department from application settings, so a settings
            // change affects every request.
            StoreDepartmentId = Settings.Default.StoreDepartmentId;
            // The default "" is not null, so user_phone is still sent, empty, unless null is
            // passed explicitly.
            UserPhone = userPhone;
            Cart = JsonConvert.SerializeObject(cartItems);
        }

        //Конструктор для скидок
        public CalculateLightRequest(string token, string cartItemsJson, string userPhone = "")
        {
            Token = token;
            StoreDepartmentId = Settings.Default.StoreDepartmentId;
            UserPhone = userPhone;
            Cart = cartItemsJson;
        }

        //Конструктор для оплаты (для расчета)
        public CalculateLightRequest(string token, IOrder order, string userPhone = "")
        {
            Token = token;
            StoreDepartmentId = Settings.Default.StoreDepartmentId;
            UserPhone = userPhone;
            // Keys in the resulting JSON are 1-based positions of the order's non-deleted product
            // and compound items.
            Cart = ProductHelper.GetProductsAsCartItems(order);
        }

        [JsonProperty("token")]
        public string Token { get; set; }
        [JsonProperty("store_department_id")]
        public int StoreDepartmentId { get; set; }
        /// <summary>
        /// These are fixed values that serialize on every request: no points are written off and
        /// verbose output is requested.
        /// </summary>
        [JsonProperty("discount_points_writeoff")]
        public int DiscountPointsWriteoff { get { return 0; } }
        [JsonProperty("verbose")]
        public int Verbose { get { return 1; } }
        [JsonProperty("user_phone", NullValueHandling = NullValueHandling.Ignore)]
        public string UserPhone { get; set; }
        /// <summary>
        /// Held as a string so it survives flattening into a single form field.
        /// </summary>
        [JsonProperty("cart")]
        public string Cart { get; set; }
        /// <summary>
        /// Not serialized and not set by any constructor; the payload carries the cart only through
        /// Cart.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, Item> CartItems { get; set; }
    }

    /// <summary>
    /// Numbers are strings with a dot separator; ExternalId carries the order item id so that
    /// response positions can be matched back.
    /// </summary>
    public class Item
    {
        [JsonProperty("externalId")]
        public Guid ExternalId { get; set; }
        [JsonProperty("sku")]
        public string Sku { get; set; }
        [JsonProperty("price")]
        public string Price { get; set; }
        /// <summary>
        /// Null, and so omitted, on carts built from an order; set only when a cart is rebuilt from
        /// a calculation response.
        /// </summary>
        [JsonProperty("new_price", NullValueHandling = NullValueHandling.Ignore)]
        public string NewPrice { get; set; }
        [JsonProperty("quantity")]
        public string Quantity { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
