using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObriRel.SyveTor.DTOs
{
    /// <summary>
    /// Server reply to a QR scan; when Accepted is false the other fields may be null, so check it
    /// first.
    /// </summary>
    internal class QrResponse
    {
        /// <summary>
        /// Принят/не принят. Если карта не найдена, то и значения остальных полей считаются nil
        /// </summary>
        [JsonProperty("accepted")]
        public bool Accepted { get; set; }

        /// <summary>
        /// Блюда и бонусы за них
        /// </summary>
        [JsonProperty("menuItems")]
        public List<MenuItemDTO> MenuItems { get; set; }

        /// <summary>
        /// Иные скидки/надбавки
        /// </summary>
        [JsonProperty("discounts")]
        public List<DiscountDTO> Discounts { get; set; }

        /// <summary>
        /// Произвольные сообщения для кассира
        /// </summary>
        [JsonProperty("messages")]
        public List<MessageDTO> Messages { get; set; }

        /// <summary>
        /// Клиент (lpClientId и имя)
        /// </summary>
        [JsonProperty("customer")]
        public CustomerDTO Customer { get; set; }

        /// <summary>
        /// Оплата баллами
        /// </summary>
        [JsonProperty("payment")]
        public PaymentDTO Payment { get; set; }

        /// <summary>
        /// Начислялись ли карте баллы хотя бы раз (показывается предупреждение, если false)
        /// </summary>
        [JsonProperty("hasEverRewardedPoints")]
        public bool HasEverRewardedPoints { get; set; }

        /// <summary>
        /// Допустимый % для оплаты баллами
        /// </summary>
        [JsonProperty("maxPointsPercent")]
        public decimal? MaxPointsPercent { get; set; }
    }
}
