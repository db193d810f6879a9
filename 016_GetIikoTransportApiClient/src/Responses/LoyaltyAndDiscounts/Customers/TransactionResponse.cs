using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.Customers
{
   // Класс ответов на запрос удаления транзакции в карте лояльности
    public class TransactionResponse
    {
        [JsonProperty("transactionId")]
        public Guid? TransactionId { get; set; }
    }
}
