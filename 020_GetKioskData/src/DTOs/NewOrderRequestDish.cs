using System;
using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    /// <summary>
    /// Блюдо корзины киоска
    /// </summary>
    public class NewOrderRequestDish
    {
        [JsonProperty("productId")]
        public Guid ProductId { get; set; }

        [JsonProperty("size")]
        public Guid? Size { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }
    }
}
