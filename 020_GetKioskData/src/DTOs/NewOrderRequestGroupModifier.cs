/*
 * Describes one modifier chosen for a kiosk cart dish: the modifier group, the product, a
 * whole-number amount, the resulting sum and fiscal data.
 */
using System;
using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    /// <summary>
    /// Модификатор блюда корзины киоска
    /// </summary>
    public class NewOrderRequestGroupModifier
    {
        public NewOrderRequestGroupModifier()
        {
        }

        /// <summary>
        /// Amount is an int here, while the dish's own amount is decimal.
        /// </summary>
        public NewOrderRequestGroupModifier(Guid groupId, Guid productId, int amount, decimal resultSum, FiscalData fiscalData)
        {
            GroupId = groupId;
            ProductId = productId;
            Amount = amount;
            ResultSum = resultSum;
            FiscalData = fiscalData;
        }

        [JsonProperty("groupId")]
        public Guid GroupId { get; set; }

        [JsonProperty("productId")]
        public Guid ProductId { get; set; }

        /// <summary>
        /// Together with GroupId and ProductId, the amount is one of the three values the dish's
        /// Equals compares.
        /// </summary>
        [JsonProperty("amount")]
        public int Amount { get; set; }

        [JsonProperty("resultSum")]
        public decimal ResultSum { get; set; }

        [JsonProperty("fiscalData")]
        public FiscalData FiscalData { get; set; }
    }
}
