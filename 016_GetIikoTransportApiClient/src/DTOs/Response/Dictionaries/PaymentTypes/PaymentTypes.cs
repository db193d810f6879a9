using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Dictionaries.PaymentTypes
{
    /// <summary>
    /// Информация о типе оплаты
    /// </summary>
    public class PaymentType
    {
        /// <summary>
        /// Идентификатор типа оплаты
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }
        /// <summary>
        /// Код типа оплаты
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }
        /// <summary>
        /// Имя типа оплаты
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// Комментарий
        /// </summary>
        [JsonProperty("comment")]
        public string Comment { get; set; }
        /// <summary>
        /// Можно ли комбинировать этот тип с другими при оплате
        /// </summary>
        [JsonProperty("combinable")]
        public bool Combinable { get; set; }
        /// <summary>
        /// Внешняя ревизия типа оплаты
        /// </summary>
        [JsonProperty("externalRevision")]
        public int ExternalRevision { get; set; }
        /// <summary>
        /// Бонусные программы, для которых этот тип оплаты доступен.
        /// Если отсутствует или пусто, то значит доступен для всех бонусных программ.
        /// </summary>
        [JsonProperty("applicableMarketingCampaigns")]
        public List<Guid> ApplicableMarketingCampaigns { get; set; }
        /// <summary>
        /// Типа оплаты с признаком mark_for_delete
        /// </summary>
        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Печатать ли чек при таком способе оплаты
        /// </summary>
        [JsonProperty("printCheque")]
        public bool PrintCheque { get; set; }
        /// <summary>
        /// Обработка платежа для этого типа оплаты - Full, NotProcessed, WithoutPreliminaryPrint
        /// </summary>
        [JsonProperty("paymentProcessingType")]
        public string PaymentProcessingType { get; set; }
        /// <summary>
        /// Вид типа оплаты
        /// </summary>
        [JsonProperty("paymentTypeKind")]
        public string PaymentTypeKind { get; set; }
        /// <summary>
        /// Точки продаж, к которым привязан тип оплаты
        /// </summary>
        [JsonProperty("terminalGroups")]
        public List<TerminalGroup> TerminalGroups { get; set; }
    }

    /// <summary>
    /// Точка продаж
    /// </summary>
    public class TerminalGroup
    {
        /// <summary>
        /// Идентификатор организации
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId { get; set; }
        /// <summary>
        /// Список идентификаторов точек продаж
        /// </summary>
        [JsonProperty("items")]
        public List<Guid> Items { get; set; }
    }
}
