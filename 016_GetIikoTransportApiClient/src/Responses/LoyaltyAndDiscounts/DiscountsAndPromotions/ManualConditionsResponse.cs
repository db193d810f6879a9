/*
 * Deserializes the list of manual conditions, each with an id, caption and dynamic-discount flag;
 * neither class extends Response, so no error fields are read.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.DiscountsAndPromotions
{
    // Класс ответа на запрос получения списка доступных ручных условий
    public class ManualConditionsResponse
    {
        /// <summary>
        /// Stays null if the key is missing from the reply.
        /// </summary>
        [JsonProperty("manualConditions")]
        public List<ManualCondition> ManualConditions { get; set; }
    }
    
    // Класс ручного условия
    public class ManualCondition
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("caption")]
        public string Caption { get; set; }

        [JsonProperty("isDynamicDiscount")]
        public bool IsDynamicDiscount { get; set; }
    }
}
