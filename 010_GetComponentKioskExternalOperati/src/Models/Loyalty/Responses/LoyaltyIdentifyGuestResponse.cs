using System.Collections.Generic;
using Get.Component.KioskExternalOperations.Models.Common;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.Component.KioskExternalOperations.Models.Loyalty.DTOs;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Responses
{
    /// <summary>
    /// Результат идентификации гостя в лояльности
    /// </summary>
    public class LoyaltyIdentifyGuestResponse : GiftsInfo, IMessagesResponse
    {
        /// <summary>
        /// Идентификатор гостя
        /// </summary>
        [JsonProperty("customerId")]
        public string CustomerId { get; set; }

        /// <summary>
        /// Имя гостя
        /// </summary>
        [JsonProperty("customerName")]
        public string CustomerName { get; set; }

        /// <summary>
        /// Телефон гостя
        /// </summary>
        [JsonProperty("customerPhone")]
        public string CustomerPhone { get; set; }

        /// <summary>
        /// Email гостя
        /// </summary>
        [JsonProperty("customerEmail")]
        public string CustomerEmail { get; set; }

        /// <summary>
        /// Бумажник, доступный в текущем заказе
        /// </summary>
        [JsonProperty("wallet")]
        public WalletToReturn WalletToReturn { get; set; }

        /// <summary>
        /// A plain boolean that is serialized as false when the flag is not set.
        /// </summary>
        [JsonProperty("pointsEnabled")]
        public bool PointsEnabled { get; set; }

        /// <summary>
        /// A string passed through unchanged. This class does not interpret it.
        /// </summary>
        [JsonProperty("lockCode")]
        public string LockCode { get; set; }

        /// <summary>
        /// Serialized as false unless the value is explicitly set.
        /// </summary>
        [JsonProperty("verified")]
        public bool Verified { get; set; }

        /// <summary>
        /// Название провайдера лояльности
        /// </summary>
        [JsonProperty("loyaltyProvider")]
        public string LoyaltyProvider { get; set; }

        /// <summary>
        /// Специальные предложения для гостя
        /// </summary>
        [JsonProperty("specialOffers")]
        public SpecialOffers SpecialOffers { get; set; }

        /// <summary>
        /// Сообщения для пользователя
        /// </summary>
        [JsonProperty("messages")]
        public List<Message> Messages { get; set; } = new List<Message>();
    }
}
