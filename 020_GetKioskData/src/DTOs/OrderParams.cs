using System;
using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    /// <summary>
    /// Параметры заказа, присылаемые киоском вместе с корзиной
    /// </summary>
    public class OrderParams
    {
        [JsonProperty("inside")]
        public bool Inside { get; set; }

        [JsonProperty("customerId")]
        public string CustomerId { get; set; }

        [JsonProperty("currentLanguage")]
        public string CurrentLanguage { get; set; }
    }
}
