using Get.IikoTransportApiClient.DTOs.Response.Dictionaries.DiscountAndSurcharge;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses
{
    // Класс ответов на запрос получения списка типов скидки и списка типов наценки доставленного заказа
    public class DiscountAndSurchargesResponse : Response
    {
        /// <summary>
        /// Discount types and surcharge types arrive in this one list under the "discounts" key.
        /// </summary>
        [JsonProperty("discounts")]
        public List<DiscountAndSurcharges> Discounts; // Список типов скидки и списка типов наценки доставленного заказа
    }
}
