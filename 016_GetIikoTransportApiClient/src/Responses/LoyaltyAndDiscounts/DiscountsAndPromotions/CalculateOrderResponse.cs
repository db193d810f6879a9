using Get.IikoTransportApiClient.DTOs.Response.LoyaltyAndDiscounts.DiscountsAndPromotions;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.DiscountsAndPromotions
{
    // Класс ответа на запрос расчета заказа
    public class CalculateOrderResponse
    {
        // Результаты маркетинговых акций
        [JsonProperty("loyaltyProgramResults")]
        public List<LoyaltyProgramResult> LoyaltyProgramResults { get; set; }

        // Разрешенные способы оплаты
        [JsonProperty("availablePayments")]
        public List<AvailablePayment> AvailablePayments { get; set; }

        // Предупреждения о корректности карты лояльности
        [JsonProperty("validationWarnings")]
        public List<object> ValidationWarnings { get; set; }

        // Предупреждения о некорректности работы маркетинговых акций
        [JsonProperty("Warnings")]
        public List<object> Warnings { get; set; }
    }
}
