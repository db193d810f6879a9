using System;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.DTOs
{
    /// <summary>
    /// Объект для описания подарка, выбранного в корзине
    /// </summary>
    public class KioskGift
    {
        /// <summary>
        /// Идентификатор позиции заказа с подарком для блюда
        /// </summary>
        [JsonProperty("itemId")]
        public Guid ItemId { get; set; }

        /// <summary>
        /// Идентификатор подарка для блюда
        /// </summary>
        [JsonProperty("productId")]
        public Guid ProductId { get; set; }

        /// <summary>
        /// Отправлено/не отправлено кассе
        /// </summary>
        [JsonProperty("isSendedToKiosk")]
        public bool IsSendedToKiosk { get; set; }

        /// <summary>
        /// Удалено на киоске
        /// </summary>
        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }
    }
}
