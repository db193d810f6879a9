using System;
using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    /// <summary>
    /// Комбо корзины киоска
    /// </summary>
    public class NewOrderRequestPackage
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("amount")]
        public int Amount { get; set; }
    }
}
