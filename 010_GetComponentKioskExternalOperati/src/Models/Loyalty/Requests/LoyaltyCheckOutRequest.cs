using System;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Requests
{
    /// <summary>
    /// Запрос для выхода из профиля в лояльности
    /// </summary>
    public class LoyaltyCheckOutRequest
    {
        /// <summary>
        /// Only the order id is needed to leave the loyalty profile.
        /// </summary>
        public LoyaltyCheckOutRequest(Guid orderId)
        {
            OrderId = orderId;
        }

        [JsonProperty("orderId")]
        public Guid OrderId { get; private set; }
    }
}
