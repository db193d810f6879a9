using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.DiscountsAndPromotions
{
    // Класс ответа на запрос проверки возможности отправки СМС для группы маркетинговых акций
    public class CheckSmsPossibilityResponse
    {
        /// <summary>
        /// Raw numeric status, with no enum mapping in this class.
        /// </summary>
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("availableSmsCount")]
        public int AvailableSmsCount { get; set; }
    }
}
