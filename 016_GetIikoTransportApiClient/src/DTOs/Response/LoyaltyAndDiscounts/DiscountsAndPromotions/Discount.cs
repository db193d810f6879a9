using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.DTOs.Response.LoyaltyAndDiscounts.DiscountsAndPromotions
{
    /// <summary>
    /// Discount from a loyalty program. The class-level ItemNullValueHandling ignores null items
    /// inside collections, and the nullable members stay null when absent.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Discount
    {
        /// <summary>
        /// Guid программы, по которой была добавлена скидка
        /// </summary>
        [JsonProperty("programId")]
        public Guid? ProgramId { get; set; }

        /// <summary>
        /// Название программы лояльности
        /// </summary>
        [JsonProperty("programName")]
        public string ProgramName { get; set; }

        /// <summary>
        /// Guid типа скидки
        /// </summary>
        [JsonProperty("discountTypeId")]
        public Guid? DiscountTypeId { get; set; }

        /// <summary>
        /// Сумма скидки
        /// </summary>
        [JsonProperty("sum")]
        public decimal? Sum { get; set; }

        /// <summary>
        /// Id позиций заказа, на которые распространяется скидка
        /// </summary>
        [JsonProperty("selectivePositions")]
        public List<Guid> SelectivePositions { get; set; }

        /// <summary>
        /// Order items the discount covers, in the same shape as OrderItem.
        /// </summary>
        [JsonProperty("discountItems")]
        public List<OrderItem> DiscountItems { get; set; }

        /// <summary>
        /// Тип скидки  
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
