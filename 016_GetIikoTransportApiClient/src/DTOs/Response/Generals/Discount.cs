using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    /// <summary>
    /// A discount applied to the order. With no selective positions it covers the whole order;
    /// otherwise both position lists below are filled in.
    /// </summary>
    public class Discount
    {
        /// <summary>
        /// Информация о типе скидки при скидках
        /// </summary>
        [JsonProperty("discountType")]
        public DiscountType DiscountType;
        /// <summary>
        /// Сумма скидки при скидках
        /// </summary>
        [JsonProperty("sum")]
        public decimal Sum;
        /// <summary>
        /// Id позиций к которым применялась скидка, если они не все
        /// Если не пустое, то и selectivePositionsWithSum тоже будет не пустым и будет содержать дополнительную информацию.
        /// </summary>
        [JsonProperty("selectivePositions", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public List<Guid> SelectivePositions;
        /// <summary>
        /// Per-position discount amounts for the positions listed in SelectivePositions.
        /// </summary>
        [JsonProperty("selectivePositionsWithSum", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public List<SelectivePositionsWithSum> SelectivePositionsWithSum;
    }
}
