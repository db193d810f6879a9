using Get.IikoTransportApiClient.DTOs.Response.Generals;
using Get.IikoTransportApiClient.DTOs.Response.LoyaltyAndDiscounts.DiscountsAndPromotions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.DTOs.Request.Generals
{
    /// <summary>
    /// Информация о скидках
    /// </summary>
    public class DiscountsInfo
    {
        /// <summary>
        /// Карта
        /// </summary>
        [JsonProperty("card", NullValueHandling = NullValueHandling.Ignore)]
        public Card Card;
        
        /// <summary>
        /// Скидки
        /// </summary>
        [JsonProperty("discounts", NullValueHandling = NullValueHandling.Ignore)]
        public List<Discount> Discounts;
        
        /// <summary>
        /// флаг Скидки фиксированы
        /// </summary>
        [JsonProperty("fixedLoyaltyDiscounts", NullValueHandling = NullValueHandling.Ignore)]
        public bool FixedLoyaltyDiscounts;
    }

    /// <summary>
    /// Скидка
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Discount
    {
        /// <summary>
        /// Идентификатор типа скидки
        /// </summary>
        [JsonProperty("discountTypeId")]
        public Guid DiscountTypeId;
        
        /// <summary>
        /// Сумма скидки
        /// </summary>
        [JsonProperty("sum")]
        public decimal Sum;
        
        /// <summary>
        /// Id позиций, на которую была применена скидка (если скидка не сокращенная)
        /// </summary>
        [JsonProperty("selectivePositions", NullValueHandling = NullValueHandling.Ignore)]
        public List<Guid> SelectivePositions;

        /// <summary>
        /// Тип скидки: сокращенная или обычная
        /// </summary>
        [JsonProperty("type")]
        public string Type;
        
        /// <summary>
        /// Id Акции
        /// </summary>
        [JsonProperty("programId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ProgramId;
        
        /// <summary>
        /// Наименование Акции
        /// </summary>
        [JsonProperty("programName")]
        public string ProgramName;
        
        /// <summary>
        /// Список видов скидок/Id позиций, на которую была применена скидка (если скидка сокращенная)
        /// </summary>
        [JsonProperty("discountItems")]
        public List<OrderItem> DiscountItems;
    }
    
    /// <summary>
    /// Динамическая скидка (используется для ресфастов)
    /// </summary>
    public class DynamicDiscount
    {
        /// <summary>
        /// Id
        /// </summary>
        [JsonProperty("manualConditionId")]
        public Guid ManualConditionId { get; set; }
        
        /// <summary>
        /// Сумма скидки
        /// </summary>
        [JsonProperty("Sum")]
        public decimal Sum { get; set; }
    }
}
