using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Common.Responses
{
    /// <summary>
    /// Результат операции отмены платежа
    /// </summary>
    public class CancelPaymentResponse : StatusResponse, IMessagesResponse
    {
        /// <summary>
        /// Идентификатор транзакции в лояльности
        /// </summary>
        [JsonProperty("transactionId")]
        public string TransactionId { get; set; }

        /// <summary>
        /// Сообщения для пользователя
        /// </summary>
        [JsonProperty("messages")]
        public List<Message> Messages { get; set; } = new List<Message>();
    }
}
