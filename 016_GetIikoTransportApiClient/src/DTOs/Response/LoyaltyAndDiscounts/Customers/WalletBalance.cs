using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.DTOs.Response.LoyaltyAndDiscounts.Customers
{
    /// <summary>
    /// Loyalty wallet balance for a customer. Type and ProgramType are free strings such as "Bonus"
    /// or "Accrual", not enums, so new values do not break deserialization. Balance is non-nullable
    /// and defaults to 0.
    /// </summary>
    public class WalletBalance
    {
        /// <summary>
        /// Guid кошелька
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Название кошелька
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Тип кошелька (например, "Bonus")
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Тип программы лояльности (например, "Accrual")
        /// </summary>
        [JsonProperty("programType")]
        public string ProgramType { get; set; }

        /// <summary>
        /// Значение баланса
        /// </summary>
        [JsonProperty("balance")]
        public decimal Balance { get; set; }
    }
}
