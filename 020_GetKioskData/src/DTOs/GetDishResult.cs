/*
 * Dish lookup result: a decimal amount, a data matrix string, and fiscal data, dish and products
 * typed as object, so any JSON shape passes through them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    public class GetDishResult
    {
        [JsonProperty("amount", Required = Required.Default)]
        public decimal Amount { get; set; }

        [JsonProperty("fiscalData", Required = Required.Default)]
        public object FiscalData { get; set; }
        
        [JsonProperty("dataMatrix", Required = Required.Default)]
        public string DataMatrix { get; set; }

        [JsonProperty("dish", Required = Required.Default)]
        public object Dish { get; set; }
        
        /// <summary>
        /// Products stays null when the JSON omits it.
        /// </summary>
        [JsonProperty("products", Required = Required.Default)]
        public List<object> Products { get; set; }
    }
}
