using System;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Requests
{
    /// <summary>
    /// Запрос для проверки кода подтверждения гостю
    /// </summary>
    public class LoyaltyVerifyCodeRequest
    {
        /// <summary>
        /// The identifier should be the same one the code was requested for.
        /// </summary>
        public LoyaltyVerifyCodeRequest(Guid orderId, string identifier, string code)
        {
            OrderId = orderId;
            Identifier = identifier;
            Code = code;
        }

        /// <summary>
        /// The order in whose context the code is checked.
        /// </summary>
        [JsonProperty("orderId")]
        public Guid OrderId { get; private set; }

        /// <summary>
        /// Идентификатор, по которому запрашивался код подтверждения
        /// </summary>
        [JsonProperty("identifier")]
        public string Identifier { get; private set; }

        /// <summary>
        /// Код подтверждения
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; private set; }
    }
}
