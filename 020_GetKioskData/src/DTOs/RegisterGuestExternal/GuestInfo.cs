using Newtonsoft.Json;

namespace Get.KioskData.DTOs.RegisterGuestExternal
{
    /// <summary>
    /// Данные гостя при регистрации в программе лояльности
    /// </summary>
    public class GuestInfo
    {
        [JsonProperty("guestName")]
        public string GuestName { get; set; }
    }
}
