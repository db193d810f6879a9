using System;
using System.Collections.Generic;
using Get.IikoTransportApiClient.DTOs.Request.Generals;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Menu.CalculateComboPrice
{
    /// <summary>
    /// Класс для расчета стоиомости комбо-блюда
    /// </summary>
    public class CalculateComboPrice
    {
        /// <summary>
        /// Id Товара или комбо, стоимость которого необходимо посчитать, обязательно заполнить
        /// </summary>
        [JsonProperty("productId")]
        public Guid ProductId;
        
        /// <summary>
        /// Модификаторы, обязательно заполнить
        /// </summary>
        [JsonProperty("modifiers", NullValueHandling = NullValueHandling.Ignore)]
        public List<Modifier> ModifiersForCalculateComboPrice;
        
        /// <summary>
        /// Id позиции товара в комбо, если передано комбо, иначе не нужно указывать
        /// </summary>
        [JsonProperty("positionId", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Guid PositionId;

        /// <summary>
        /// Тип позиции в заказе
        /// </summary>
        [JsonProperty("type")]
        public string Type;
        
        /// <summary>
        /// Количество блюда
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount;
        
        /// <summary>
        /// Id размера товара, если есть
        /// </summary>
        [JsonProperty("productSizeId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ProductSizeId;
        
        /// <summary>
        /// Информация о комбо, если передано комбо
        /// </summary>
        [JsonProperty("comboInformation", NullValueHandling = NullValueHandling.Ignore)]
        public ComboInformation ComboInformation;
        
        /// <summary>
        /// Комментарии
        /// </summary>
        [JsonProperty("comment", NullValueHandling = NullValueHandling.Ignore)]
        public string Comment;
    }
}
