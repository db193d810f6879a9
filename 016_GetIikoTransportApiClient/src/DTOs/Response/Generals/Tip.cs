using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    /// <summary>
    /// Tip on an order. It carries the same flags as Payment, plus the tips type.
    /// </summary>
    public class Tip
    {
        /// <summary>
        /// Информация о типе чаевых
        /// </summary>
        [JsonProperty("tipsType")]
        public TipsType TipsType;
        /// <summary>
        /// Информация о типе оплаты, которой были переданы чаевые
        /// </summary>
        [JsonProperty("paymentType")]
        public PaymentType PaymentType;
        /// <summary>
        /// Сумма чаевых
        /// </summary>
        [JsonProperty("sum")]
        public decimal Sum;
        /// <summary>
        /// Является ли платеж предварительным
        /// </summary>
        [JsonProperty("isPreliminary")]
        public bool IsPreliminary;
        /// <summary>
        /// Внешний ли это платеж
        /// </summary>
        [JsonProperty("isExternal")]
        public bool IsExternal;
        /// <summary>
        /// Был ли платеж обработан вне системы
        /// </summary>
        [JsonProperty("isProcessedExternally")]
        public bool IsProcessedExternally;
        /// <summary>
        /// Был ли обработан платеж с помощью внешнего фискального регистратора
        /// </summary>
        [JsonProperty("isFiscalizedExternally")]
        public bool IsFiscalizedExternally;
        /// <summary>
        /// Является ли платеж предоплатой
        /// </summary>
        [JsonProperty("isPrepay")]
        public bool IsPrepay;
    }
}
