using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.DTOs.Response.LoyaltyAndDiscounts.DiscountsAndPromotions
{
    using Newtonsoft.Json;

    /// <summary>
    /// Recursive order item. Product, Modifiers, PrimaryComponent, SecondaryComponent and
    /// CommonModifiers reuse this type, so deep nesting deserializes into the same class.
    /// Compositional items carry the primary and secondary components. Null items in collections
    /// are ignored at class level.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class OrderItem
    {
        /// <summary>
        /// Guid позиции
        /// </summary>
        [JsonProperty("productId")]
        public Guid? ProductId { get; set; }

        /// <summary>
        /// Id позиции заказа
        /// </summary>
        [JsonProperty("id")]
        public Guid? Id { get; set; }

        /// <summary>
        /// Продукт
        /// </summary>
        [JsonProperty("product")]
        public OrderItem Product { get; set; }

        /// <summary>
        /// Список модификаторов
        /// </summary>
        [JsonProperty("modifiers")]
        public List<OrderItem> Modifiers { get; set; }

        /// <summary>
        /// Unit price. Null when the service omits it, so do not assume 0.
        /// </summary>
        [JsonProperty("price")]
        public decimal? Price { get; set; }

        /// <summary>
        /// Указатель на первоначальную позицию
        /// </summary>
        [JsonProperty("positionId")]
        public Guid? PositionId { get; set; }

        /// <summary>
        /// Основная составляющая
        /// </summary>
        [JsonProperty("primaryComponent")]
        public OrderItem PrimaryComponent { get; set; }

        /// <summary>
        /// Вторичная составляющая
        /// </summary>
        [JsonProperty("secondaryComponent")]
        public OrderItem SecondaryComponent { get; set; }

        /// <summary>
        /// Modifiers shared between the components of a compositional item, separate from the
        /// per-item Modifiers.
        /// </summary>
        [JsonProperty("commonModifiers")]
        public List<OrderItem> CommonModifiers { get; set; }

        /// <summary>
        /// Тип состояния позиции
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Количество
        /// </summary>
        [JsonProperty("amount")]
        public decimal? Amount { get; set; }

        /// <summary>
        /// Сумма
        /// </summary>
        [JsonProperty("sum")]
        public decimal? Sum { get; set; }

        /// <summary>
        /// Идентификатор продуктовой группы
        /// </summary>
        [JsonProperty("productGroupId")]
        public Guid? ProductGroupId { get; set; }

        /// <summary>
        /// Продуктовая группа
        /// </summary>
        [JsonProperty("productGroup")]
        public Generals.ProductGroup ProductGroup { get; set; }

        /// <summary>
        /// Идентификатор размера для порционируемого блюда
        /// </summary>
        [JsonProperty("productSizeId")]
        public Guid? ProductSizeId { get; set; }

        /// <summary>
        /// Информация о комбо, содержащемся в позиции
        /// </summary>
        [JsonProperty("comboInformation")]
        public Generals.ComboInformation ComboInformation { get; set; }

        /// <summary>
        /// Комментарии к позиции
        /// </summary>
        [JsonProperty("comment")]
        public string Comment { get; set; }

        /// <summary>
        /// Информация об удалении позиции
        /// </summary>
        [JsonProperty("deleted")]
        public Generals.Deleted Deleted { get; set; }
    }
}
