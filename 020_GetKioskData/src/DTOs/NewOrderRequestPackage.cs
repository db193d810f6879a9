/*
 * Describes a combo in a kiosk cart: the combo id, its amount and item ids, and for each group of
 * the combo the one dish chosen in it. The chosen dish is a full cart dish, with its own
 * modifiers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    /// <summary>
    /// Комбо корзины киоска
    /// </summary>
    public class NewOrderRequestPackage
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("amount")]
        public int Amount { get; set; }

        [JsonProperty("iikoOrderItemId")]
        public Guid? IikoOrderItemId { get; set; }

        [JsonProperty("kioskItemId")]
        public Guid? KioskItemId { get; set; }

        /// <summary>
        /// Starts as an empty list; an explicit null in the JSON still replaces it.
        /// </summary>
        [JsonProperty("groups")]
        public List<NewOrderRequestPackageGroup> Groups { get; set; } = new List<NewOrderRequestPackageGroup>();
    }

    /// <summary>
    /// Группа комбо корзины киоска и выбранное в ней блюдо
    /// </summary>
    public class NewOrderRequestPackageGroup
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// One dish per group; a group without a chosen dish leaves this null.
        /// </summary>
        [JsonProperty("dish")]
        public NewOrderRequestDish Dish { get; set; }
    }
}
