using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Dictionaries.DeliveryCancelCauses
{
    /// <summary>
    /// Причина отмены доставки
    /// </summary>
    public class CancelCause
    {
        /// <summary>
        /// Идентификатор вызова
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;

        /// <summary>
        /// Наименование вызова
        /// </summary>
        [JsonProperty("name")]
        public string Name;

        /// <summary>
        /// Флаг, что вызов удален
        /// </summary>
        [JsonProperty("isDeleted")]
        public bool IsDeleted;
    }
}
