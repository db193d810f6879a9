using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.DTOs.Response.LoyaltyAndDiscounts.DiscountsAndPromotions
{
    /// <summary>
    /// Payment type the loyalty calculation allows. Order is a 0-based position in the sequence of
    /// payment types that follow.
    /// </summary>
    public class AvailablePayment
    {
        /// <summary>
        /// Id платежного типа
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Максимальная сумма, которая может быть оплачена
        /// </summary>
        [JsonProperty("maxSum")]
        public decimal MaxSum { get; set; }

        /// <summary>
        /// 0-based индекс пришедшего типа оплаты в последовательности будущих типов оплат
        /// </summary>
        [JsonProperty("order")]
        public int Order { get; set; }
    }
}
