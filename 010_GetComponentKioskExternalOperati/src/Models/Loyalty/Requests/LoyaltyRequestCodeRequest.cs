using System;
using Get.Component.KioskExternalOperations.Enums;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Requests
{
    /// <summary>
    /// Запрос для запроса кода подтверждения гостю
    /// </summary>
    public class LoyaltyRequestCodeRequest
    {
        /// <summary>
        /// The assignment order does not matter, because each property is set exactly once.
        /// </summary>
        public LoyaltyRequestCodeRequest(Guid orderId, string loyaltyProvider, IdentifierType identifierType,
            string identifier, TargetAction targetAction)
        {
            OrderId = orderId;
            LoyaltyProvider = loyaltyProvider;
            IdentifierType = identifierType;
            TargetAction = targetAction;
            Identifier = identifier;
        }

        /// <summary>
        /// The order in whose context the code is requested.
        /// </summary>
        [JsonProperty("orderId")]
        public Guid OrderId { get; private set; }

        /// <summary>
        /// Название провайдера лояльности
        /// </summary>
        [JsonProperty("loyaltyProvider")]
        public string LoyaltyProvider { get; private set; }

        /// <summary>
        /// Тип идентификатора
        /// </summary>
        [JsonProperty("identifierType")]
        public IdentifierType IdentifierType { get; private set; }

        /// <summary>
        /// Действие, для которого запрашивается код подтверждения
        /// </summary>
        [JsonProperty("targetAction")]
        public TargetAction TargetAction { get; private set; }

        /// <summary>
        /// Идентификатор, по которому запрашивается код подтверждения
        /// </summary>
        [JsonProperty("identifier")]
        public string Identifier { get; private set; }
    }
}
