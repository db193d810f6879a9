using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Dictionaries.OrderTypes
{
    /// <summary>
    /// Вид заказа
    /// </summary>
    public class Item
    {
        /// <summary>
        /// Идентификатор вида заказа
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;

        /// <summary>
        /// Имя вида заказа
        /// </summary>
        [JsonProperty("name")]
        public string Name;

        /// <summary>
        /// Тип заказа
        /// </summary>
        [JsonProperty("orderServiceType")]
        public string OrderServiceType;

        /// <summary>
        /// Флаг, что вызов удален
        /// </summary>
        [JsonProperty("isDeleted")]
        public bool IsDeleted;

        /// <summary>
        /// Номер внешней ревизии
        /// </summary>
        [JsonProperty("externalRevision", NullValueHandling = NullValueHandling.Ignore)]
        public long? ExternalRevision;
    }

    /// <summary>
    /// Виды заказа по организации
    /// </summary>
    public class OrderTypes
    {
        /// <summary>
        /// Идентификатор организации
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId;

        /// <summary>
        /// Виды заказа
        /// </summary>
        [JsonProperty("items")]
        public List<Item> Items;
    }
}
