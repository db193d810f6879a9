using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    /// <summary>
    /// A payment on an order. Tip repeats these same flags with the addition of a tips type.
    /// </summary>
    public class Payment
    {
        /// <summary>
        /// Информация о типе оплаты
        /// </summary>
        [JsonProperty("paymentType")]
        public PaymentType PaymentType;
        /// <summary>
        /// Сумма платежа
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
