using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Generals
{
    /// <summary>
    /// Представление позиции в заказе
    /// </summary>
    public class Item
    {
        /// <summary>
        /// Id Товара или комбо, если не заполнено, то необходимо передавать Id комбо
        /// </summary>
        [JsonProperty("productId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ProductId { get; set; }
        
        /// <summary>
        /// Цена, на данный момент для этого поля действуют следующие правила:
        /// Если задана цена > 0 и opt.ExternalMenu заполнен, то стоимость блюда / товара будет рассчитана
        /// по цене переданной в данном поле (без изменений)
        /// Если задана цена = 0 (не указано - сходу по умолчанию добавится 0), то стоимость блюда / товара будет рассчитана
        /// опираясь на комбо / ценовую акцию / цену по умолчанию
        /// Если задана цена > 0, но opt.ExternalMenu не заполнен, цена будет расчитана опираясь на комбо / ценовую акцию /
        /// цену по умолчанию
        /// </summary>
        [JsonProperty("price")]
        public decimal? Price { get; set; }
        
        /// <summary>
        /// Id позиции в заказе. Необходим для добавления модификаторов к блюду в заказе и других манипуляций с позицией в
        /// заказе. Сервер генерирует его сам, так что, если вам он нужен, то достать его можно из созданного ордера
        /// </summary>
        [JsonProperty("positionId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? PositionId { get; set; }
        
        /// <summary>
        /// Основная составляющая для полуфабриката в завершенном блюде. Задается только для типа Semifinished - иначе должно
        /// быть NULL
        /// </summary>
        [JsonProperty("primaryComponent", NullValueHandling = NullValueHandling.Ignore)]
        public Item PrimaryComponent { get; set; }
        
        /// <summary>
        /// Дополнительная составляющая для полуфабриката в завершенном блюде. Задается только для типа Semifinished - иначе
        /// должно быть NULL
        /// </summary>
        [JsonProperty("secondaryComponent", NullValueHandling = NullValueHandling.Ignore)]
        public Item SecondaryComponent { get; set; }
        
        /// <summary>
        /// Список общих модификаторов для всего блюда
        /// </summary>
        [JsonProperty("commonModifiers", NullValueHandling = NullValueHandling.Ignore)]
        public List<Modifier> CommonModifiers { get; set; }
        
        /// <summary>
        /// Тип позиции в заказе (блюдо, готовый продукт, полуфабрикат), обязательное поле!
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
        
        /// <summary>
        /// Количество товара / продукта, обязательное поле!
        /// </summary>
        [JsonProperty("amount")]
        public decimal? Amount { get; set; }
        
        /// <summary>
        /// Id размера товара в меню, если есть
        /// </summary>
        [JsonProperty("productSizeId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ProductSizeId { get; set; }
        
        /// <summary>
        /// Информация о комбо - необходимо передавать информацию о комбо, если текущий продукт является частью комбо
        /// </summary>
        [JsonProperty("comboInformation", NullValueHandling = NullValueHandling.Ignore)]
        public ComboInformation ComboInformation { get; set; }

        /// <summary>
        /// Комментарии
        /// </summary>
        [JsonProperty("comment", NullValueHandling = NullValueHandling.Ignore)]
        public string Comment { get; set; }
        
        /// <summary>
        /// Модификаторы
        /// </summary>
        [JsonProperty("modifiers", NullValueHandling = NullValueHandling.Ignore)]
        public List<Modifier> Modifiers { get; set; }
    }
}
