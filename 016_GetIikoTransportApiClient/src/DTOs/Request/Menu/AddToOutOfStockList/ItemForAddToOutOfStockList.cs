using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Menu.AddToOutOfStockList
{
    /// <summary>
    /// Блюдо, позиция меню или комбо, для которых необходимо исключить запас
    /// </summary>
    public class ItemForAddToOutOfStockList
    {
        /// <summary>
        /// Id блюда, позиции меню или комбо
        /// </summary>
        [JsonProperty("productId")]
        public Guid ProductId;
        
        /// <summary>
        /// Id размера блюда, если есть
        /// </summary>
        [JsonProperty("sizeId", NullValueHandling = NullValueHandling.Ignore)] 
        public Guid? SizeId;
        
        /// <summary>
        /// Баланс блюда, позиции меню или комбо
        /// </summary>
        [JsonProperty("balance")]
        public decimal Balance;
    }
}
