using System;
using Get.Component.KioskExternalOperations.Enums;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Requests
{
    /// <summary>
    /// Запрос для проверки существования клиента в лояльности по типу и идентификатору
    /// </summary>
    public class LoyaltyCheckGuestRequest
    {
        /// <summary>
        /// The argument order (type, identifier, order) differs from the order used in
        /// LoyaltyIdentifyGuestRequest.
        /// </summary>
        public LoyaltyCheckGuestRequest(IdentifierType identifierType, string identifier, Guid orderId)
        {
            IdentifierType = identifierType;
            Identifier = identifier;
            OrderId = orderId;
        }

        /// <summary>
        /// Тип идентификатора гостя
        /// </summary>
        [JsonProperty("identifierType")]
        public IdentifierType IdentifierType { get; private set; }

        /// <summary>
        /// Идентификатор клиента: баркод/телефон/емайл
        /// </summary>
        [JsonProperty("identifier")]
        public string Identifier { get; private set; }

        /// <summary>
        /// Ties the check to a specific kiosk order.
        /// </summary>
        [JsonProperty("orderId")]
        public Guid OrderId { get; private set; }
    }
}
