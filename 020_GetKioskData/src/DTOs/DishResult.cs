/*
 * Holds a dish total as JSON, with an amount and a read-only flag under Newtonsoft property names.
 */
using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    /// <summary>
    /// Общая сумма блюда
    /// </summary>
    public class DishResult
    {
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("readonly")]
        public bool Readonly { get; set; }
    }
}
