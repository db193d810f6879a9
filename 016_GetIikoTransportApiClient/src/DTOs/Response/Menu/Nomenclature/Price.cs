/*
 * Holds a dish's price state as read from JSON: the current price and menu flag, plus optional
 * next values.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Menu.Nomenclature
{
    public class Price
    {
        /// <summary>
        /// Текущая цена блюда
        /// </summary>
        [JsonProperty("currentPrice")]
        public decimal CurrentPrice { get; set; }
        /// <summary>
        /// Определяет добавлено ли блюдо в меню
        /// </summary>
        [JsonProperty("isIncludedInMenu")]
        public bool IsIncludedInMenu { get; set; }
        /// <summary>
        /// NextPrice and NextDatePrice are non-nullable with Ignore, so a JSON null leaves 0 and
        /// default(DateTime) instead of failing, and a zero cannot be told apart from no next
        /// price.
        /// </summary>
        [JsonProperty("nextPrice", NullValueHandling = NullValueHandling.Ignore)]
        public decimal NextPrice { get; set; }
        [JsonProperty("nextIncludedInMenu")]
        public bool NextIncludedInMenu { get; set; }
        [JsonProperty("nextDatePrice", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime NextDatePrice { get; set; }
    }
}
