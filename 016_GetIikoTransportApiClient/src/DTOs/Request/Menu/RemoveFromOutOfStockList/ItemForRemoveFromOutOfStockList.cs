using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Menu.RemoveFromOutOfStockList
{
    /// <summary>
    /// Блюдо, позиция меню или комбо, для которых необходимо включить запас
    /// </summary>
    public class ItemForRemoveFromOutOfStockList
    {
        /// <summary>
        /// Id продукта или комбо
        /// </summary>
        [JsonProperty("productId")]
        public Guid ProductId;
        
        /// <summary>
        /// Id размера продукта, если есть
        /// </summary>
        [JsonProperty("sizeId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? SizeId;
    }
}
