using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Dictionaries.PaymentTypes
{
    /// <summary>
    /// Группа терминалов
    /// </summary>
    public class TerminalGroup
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Идентификатор ресторана
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId { get; set; }

        /// <summary>
        /// Имя
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Адрес
        /// </summary>
        [JsonProperty("address")]
        public string Address { get; set; }
    }
}
