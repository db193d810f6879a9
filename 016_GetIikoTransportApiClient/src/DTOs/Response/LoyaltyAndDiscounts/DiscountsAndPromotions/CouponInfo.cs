using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.DTOs.Response.LoyaltyAndDiscounts.DiscountsAndPromotions
{
    /// <summary>
    /// Coupon entered by the customer. WhenActivated is kept as a raw string. IsDeleted marks a
    /// coupon flagged for deletion, which callers may need to skip.
    /// </summary>
    public class CouponInfo
    {
        /// <summary>
        /// Guid купона, который введён клиентом
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Номер купона
        /// </summary>
        [JsonProperty("number")]
        public string Number { get; set; }

        /// <summary>
        /// Серия купона
        /// </summary>
        [JsonProperty("seriesName")]
        public string SeriesName { get; set; }

        /// <summary>
        /// Guid серии купонов
        /// </summary>
        [JsonProperty("seriesId")]
        public Guid SeriesId { get; set; }

        /// <summary>
        /// Время активации
        /// </summary>
        [JsonProperty("whenActivated")]
        public string WhenActivated { get; set; }

        /// <summary>
        /// Флаг, помеченного на удаление купона
        /// </summary>
        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }
    }
}
