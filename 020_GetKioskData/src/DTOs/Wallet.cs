using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    /// <summary>
    /// Бумажник гостя, доступный в текущем заказе
    /// </summary>
    public class Wallet
    {
        [JsonProperty("balance", Required = Required.Default)]
        public int Balance { get; set; }
    }
}
