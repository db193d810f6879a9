using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Menu.CalculateComboPrice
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
        public Guid ProductId;
        
        /// <summary>
        /// Количество
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount;
        
        /// <summary>
        /// Id группы модификаторов
        /// </summary>
        [JsonProperty("productGroupId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ProductGroupId;
        
        /// <summary>
        /// Цена модификатора
        /// </summary>
        [JsonProperty("price", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? Price;
        
        /// <summary>
        /// Id позиции модификатора
        /// </summary>
        [JsonProperty("positionId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? PositionId;
    }
}
