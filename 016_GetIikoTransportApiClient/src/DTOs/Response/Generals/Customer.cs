using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    /// <summary>
    /// Guest attached to an order. Surname, comment, blacklist reason and birthdate are omitted
    /// from JSON when null; name, gender and type are always written, even as null.
    /// </summary>
    public class Customer
    {
        /// <summary>
        /// ID гостя
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;
        /// <summary>
        /// Имя гостя
        /// </summary>
        [JsonProperty("name")]
        public string Name;
        /// <summary>
        /// Фамилия гостя
        /// </summary>
        [JsonProperty("surname", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string Surname;
        /// <summary>
        /// Комментарий
        /// </summary>
        [JsonProperty("comment", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string Comment;
        /// <summary>
        /// Пол гостя
        /// </summary>
        [JsonProperty("gender")]
        public string Gender;
        /// <summary>
        /// Признак нахождения гостя в бан-листе
        /// </summary>
        [JsonProperty("inBlacklist")]
        public bool InBlacklist;
        /// <summary>
        /// Причина внесения в бан-лист
        /// </summary>
        [JsonProperty("blacklistReason", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string BlacklistReason;
        /// <summary>
        /// Дата рождения гостя
        /// </summary>
        [JsonProperty("birthdate", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? Birthdate;

        /// <summary>
        /// Тип гостя
        /// </summary>
        [JsonProperty("type")]
        public string Type;
    }
}
