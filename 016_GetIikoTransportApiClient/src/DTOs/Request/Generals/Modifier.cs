using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Generals
{
    /// <summary>
    /// Модификатор, все поля обязательные
    /// </summary>
    public class Modifier
    {
        /// <summary>
        /// Id модификатора
        /// </summary>
        [JsonProperty("productId")]
        public Guid ProductId { get; set; }
        
        /// <summary>
        /// Количество бесплатных модификаторов
        /// </summary>
        [JsonProperty("freeOfChargeAmount")]
        public decimal FreeOfChargeAmount { get; set; }
        
        /// <summary>
        /// Количество
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        
        /// <summary>
        /// Id группы модификаторов
        /// </summary>
        [JsonProperty("productGroupId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ProductGroupId { get; set; }
        
        /// <summary>
        /// Цена
        /// </summary>
        [JsonProperty("price", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? Price { get; set; }
        
        /// <summary>
        /// Id позиции товара
        /// </summary>
        [JsonProperty("positionId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? PositionId { get; set; }
    }
}
