/*
 * Request to register a guest in loyalty with a phone, a name, an identifier type and the order
 * id. All values are set only by the constructor.
 */
using System;
using Get.Component.KioskExternalOperations.Enums;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Requests
{
    public class LoyaltyRegisterGuestRequest
    {
        public LoyaltyRegisterGuestRequest(string guestPhone, string guestName, IdentifierType identifierType, Guid orderId)
        {
            GuestPhone = guestPhone;
            GuestName = guestName;
            IdentifierType = identifierType;
            OrderId = orderId;
        }

        /// <summary>
        /// Номер телефона гостя для регистрации
        /// </summary>
        [JsonProperty("guestPhone")]
        public string GuestPhone { get; private set; }

        /// <summary>
        /// Имя гостя
        /// </summary>
        [JsonProperty("guestName")]
        public string GuestName { get; private set; }

        /// <summary>
        /// Тип идентификатора
        /// </summary>
        [JsonProperty("identifierType")]
        public IdentifierType IdentifierType { get; private set; }

        /// <summary>
        /// Serialized under orderId, matching the key used by the other loyalty requests.
        /// </summary>
        [JsonProperty("orderId")]
        public Guid OrderId { get; private set; }
    }
}
