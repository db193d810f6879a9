using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.Customers
{
    // Класс ответа на запрос создания (или перезаписи) покупателя в IikoCard
    public class CreateCustomerResponse
    {
        [JsonProperty("id")]
        public Guid Id { get; set; } // Id покупателя созданного в IikoCard
    }
}
