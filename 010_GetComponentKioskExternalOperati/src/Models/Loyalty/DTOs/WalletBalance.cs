using System;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.DTOs
{
    /// <summary>
    /// Объект для описания баланса бумажника из лояльности.
    /// </summary>
    public class WalletBalance
    {
        /// <summary>
        /// Идентификатор бумажника.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Имя бумажника.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Тип программы (DISCOUNT - скидочный, DEPOSIT - денежный).
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Тип бумажника («Money» та «Points»).
        /// </summary>
        [JsonProperty("programType")]
        public string ProgramType { get; set; }

        /// <summary>
        /// Баланс бумажника.
        /// </summary>
        [JsonProperty("balance")]
        public decimal Balance { get; set; }
    }
}
