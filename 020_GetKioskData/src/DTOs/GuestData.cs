using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    /// <summary>
    /// Adds phone and card track to the identification reply. The demo flags read as false when
    /// absent.
    /// </summary>
    public class GuestData : GuestIdentificationResult
    {
        [JsonProperty("phoneNumber", Required = Required.Default)]
        public string PhoneNumber { get; set; }

        [JsonProperty("cardTrack", Required = Required.Default)]
        public string CardTrack { get; set; }

        [JsonProperty("failHold", Required = Required.Default)]
        //демо - установка гостя для которого холд вернет фейл
        public bool FailHold { get; set; }

        [JsonProperty("failOrder", Required = Required.Default)]
        //демо - установка гостя для которого создание заказа вернет фейл
        public bool FailOrder { get; set; }
    }
}
