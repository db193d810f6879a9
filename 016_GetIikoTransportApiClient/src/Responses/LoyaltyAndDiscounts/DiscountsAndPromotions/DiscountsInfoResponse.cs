using Get.IikoTransportApiClient.DTOs.Response.Generals;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.DiscountsAndPromotions
{
    // Класс ответа на получение информации по валидному номеру карты на скидку
    public class DiscountsInfoResponse
    {
        [JsonProperty("card")]
        public Card Card { get; set; } // Данные карты

        [JsonProperty("discounts")]
        public List<Discount> Discounts { get; set; } // Список информации о скидках

        /// <summary>
        /// Parameterless constructor used for deserialization.
        /// </summary>
        public DiscountsInfoResponse() { }

        /// <summary>
        /// Builds a response from a card track alone; the list is stored as passed, not copied.
        /// </summary>
        public DiscountsInfoResponse(string cardTrack, List<Discount> discounts)
        {
            Card = new Card(cardTrack);
            Discounts = discounts;
        }
    }
}
