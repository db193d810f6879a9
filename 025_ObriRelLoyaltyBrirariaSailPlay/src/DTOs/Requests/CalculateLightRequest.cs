/*
 * Builds the request body for a light cart calculation. The three constructors share the token,
 * the optional phone and the store department read from settings, and differ only in how the cart
 * JSON string is made: from an item dictionary, from a ready JSON string, or from an order through
 * ProductHelper. The serialized object carries that cart as a JSON string inside the outer JSON,
 * next to two fixed flags.
 */
using ObriRel.Loyalty.Briraria.SailPlay.Statics;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using ObriRel.Loyalty.Briraria.SailPlay.DTOs.Responses;
using ObriRel.Loyalty.Briraria.SailPlay.Properties;

namespace ObriRel.Loyalty.Briraria.SailPlay.DTOs.Requests
{
    public class CalculateLightRequest
    {
        /// <summary>
        /// The dictionary is serialized as one JSON object, so its keys become the property names
        /// of the cart.
        /// </summary>
        public CalculateLightRequest(string token, Dictionary<string, Item> cartItems, string userPhone = "")
        {
            Token = token;
            StoreDepartmentId = Settings.Default.StoreDepartmentId;
            UserPhone = userPhone;
            Cart = JsonConvert.SerializeObject(cartItems);
        }

        public CalculateLightRequest(string token, string cartItemsJson, string userPhone = "")
        {
            Token = token;
            StoreDepartmentId = Settings.Default.StoreDepartmentId;
            UserPhone = userPhone;
            Cart = cartItemsJson;
        }

        public CalculateLightRequest(string token, IOrder order, string userPhone = "")
        {
            Token = token;
            StoreDepartmentId = Settings.Default.StoreDepartmentId;
            UserPhone = userPhone;
            Cart = ProductHelper.GetProductsAsCartItems(order);
        }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("store_department_id")]
        public int StoreDepartmentId { get; set; }

        [JsonProperty("discount_points_writeoff")]
        public int DiscountPointsWriteoff { get => 0; }

        [JsonProperty("verbose")]
        public int Verbose { get => 1; }

        /// <summary>
        /// Only null is left out, so the default empty phone is still sent as an empty string.
        /// </summary>
        [JsonProperty("user_phone", NullValueHandling = NullValueHandling.Ignore)]
        public string UserPhone { get; set; }

        /// <summary>
        /// Holds JSON that is already serialized, so it is written as a quoted string value and not
        /// as a nested object.
        /// </summary>
        [JsonProperty("cart")]
        public string Cart { get; set; }

        [JsonIgnore]
        public Dictionary<string, Item> CartItems { get; set; }
    }

    public class Item
    {
        [JsonProperty("externalId")]
        public Guid ExternalId { get; set; }

        [JsonProperty("sku")]
        public string Sku { get; set; }

        [JsonProperty("price")]
        public string Price { get; set; }

        [JsonProperty("new_price", NullValueHandling = NullValueHandling.Ignore)]

        public string NewPrice { get; set; }

        [JsonProperty("quantity")]
        public string Quantity { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
