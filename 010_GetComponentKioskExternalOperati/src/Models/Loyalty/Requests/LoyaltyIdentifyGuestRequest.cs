/*
 * Request to identify a guest in loyalty by identifier, identifier type and order id. Unlike
 * LoyaltyCheckGuestRequest, the identifier comes before its type in the constructor, so positional
 * arguments must follow this order.
 */
using System;
using Get.Component.KioskExternalOperations.Enums;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Requests
{
    public class LoyaltyIdentifyGuestRequest
    {
        public LoyaltyIdentifyGuestRequest(string identifier, IdentifierType identifierType, Guid orderId)
        {
            Identifier = identifier;
            IdentifierType = identifierType;
            OrderId = orderId;
        }

        /// <summary>
        /// Идентификатор гостя
        /// </summary>
        [JsonProperty("identifier")]
        public string Identifier { get; private set; }

        /// <summary>
        /// Тип идентификатора
        /// </summary>
        [JsonProperty("identifierType")]
        public IdentifierType IdentifierType { get; private set; }

        /// <summary>
        /// Ties the identification to the current order.
        /// </summary>
        [JsonProperty("orderId")]
        public Guid OrderId { get; private set; }
    }
}
