using Get.IikoTransportApiClient.DTOs.Response.LoyaltyAndDiscounts.DiscountsAndPromotions;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.DiscountsAndPromotions
{
    // Класс ответа на запрос получения информации по валидному номеру купона на бонусную карту
    public class CouponResponse
    {
        // Информация по номеру купона
        [JsonProperty("couponInfo")]
        public List<CouponInfo> CouponInfo { get; set; }
    }
}
