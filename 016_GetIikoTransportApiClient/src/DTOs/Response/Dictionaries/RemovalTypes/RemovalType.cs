using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Dictionaries.RemovalTypes
{
    /// <summary>
    /// Информация о типе удаления
    /// </summary>
    public class RemovalType
    {
        /// <summary>
        /// Id типа удаления
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;
        /// <summary>
        /// Имя типа удаления
        /// </summary>
        [JsonProperty("name")]
        public string Name;
        /// <summary>
        /// Комментарий
        /// </summary>
        [JsonProperty("comment", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string Comment;
        /// <summary>
        /// Можно ли списывать на словарь "CAFES"
        /// </summary>
        [JsonProperty("canWriteoffToCafe")]
        public bool CanWriteoffToCafe;
        /// <summary>
        /// Можно ли списывать на словарь "WAITERS"
        /// </summary>
        [JsonProperty("canWriteoffToWaiter")]
        public bool CanWriteoffToWaiter;
        /// <summary>
        /// Можно ли списывать на словарь "USERS"
        /// </summary>
        [JsonProperty("canWriteoffToUser")]
        public bool CanWriteoffToUser;
        /// <summary>
        /// Обязательна ли причина
        /// </summary>
        [JsonProperty("reasonRequired")]
        public bool ReasonRequired;
        /// <summary>
        /// Доступно ли удаление только вручную
        /// </summary>
        [JsonProperty("manual")]
        public bool Manual;
        /// <summary>
        /// Типа удаления с признаком mark_for_delete
        /// </summary>
        [JsonProperty("isDeleted")]
        public bool IsDeleted;
    }
}
