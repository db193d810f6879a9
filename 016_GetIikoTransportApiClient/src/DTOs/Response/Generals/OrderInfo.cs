using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    /// <summary>
    /// Result of creating an order. ErrorInfo is filled in only when the API returns one, and it is
    /// omitted when null.
    /// </summary>
    public class OrderInfo
    {
        /// <summary>
        /// Идентификатор заказа
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;
        /// <summary>
        /// Идентификатор доставки в POS-системе
        /// </summary>
        [JsonProperty("posId", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public Guid? PosId;
        /// <summary>
        /// Внешний номер заказа
        /// </summary>
        [JsonProperty("externalNumber", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string ExternalNumber;
        /// <summary>
        /// Идентификатор организации
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId;
        /// <summary>
        /// Время создания 
        /// </summary>
        [JsonProperty("timestamp")]
        public long Timestamp;
        /// <summary>
        /// Статус создания заказа
        /// </summary>
        [JsonProperty("creationStatus")]
        public string CreationStatus;
        /// <summary>
        /// Информация об ошибках
        /// </summary>
        [JsonProperty("errorInfo", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public ErrorInfo ErrorInfo;
    }
}
