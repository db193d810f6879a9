using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Dictionaries.TipsTypesForApiLogins
{
    /// <summary>
    /// Информация о типе чаевых
    /// </summary>
    public class TipsType
    {
        /// <summary>
        /// Идентификатор суммы чаевых
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;
        /// <summary>
        /// Название суммы чаевых
        /// </summary>
        [JsonProperty("name")]
        public string Name;
        /// <summary>
        /// Ассоциированный организации
        /// </summary>
        [JsonProperty("organizationIds")]
        public List<Guid> OrganizationIds;
        /// <summary>
        /// Типы заказов для которых сумма чаевых доступна
        /// </summary>
        [JsonProperty("orderServiceTypes")]
        public List<string> OrderServiceTypes;
        /// <summary>
        /// Типы оплаты для которых сумма чаевых доступна
        /// </summary>
        [JsonProperty("paymentTypesIds")]
        public List<Guid> PaymentTypesIds;
    }
}
