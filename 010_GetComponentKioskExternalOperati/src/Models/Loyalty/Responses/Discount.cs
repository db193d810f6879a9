using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Responses
{
    /// <summary>
    /// One discount type with its total sum and its per-item split.
    /// </summary>
    public class Discount
    {
        /// <summary>
        /// Идентификатор типа скидки (ключ при синхронизации справочника типов скидок)
        /// </summary>
        [JsonProperty("discountTypeId")]
        public Guid DiscountTypeId { get; set; }

        /// <summary>
        /// Имя типа скидки (обязательное только при синхронизации справочника типов скидок)
        /// </summary>
        [JsonProperty("discountTypeName")]
        public string DiscountTypeName { get; set; }

        /// <summary>
        /// Сумма скидки
        /// </summary>
        [JsonProperty("discountSum")]
        public decimal DiscountSum { get; set; }

        /// <summary>
        /// Сумма скидки на позицию заказа (ключ - Id позиции заказа)
        /// </summary>
        [JsonProperty("discountSumByOrderItemId")]
        public Dictionary<Guid, decimal> DiscountSumByOrderItemId { get; set; }
    }
}
