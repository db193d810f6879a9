using Newtonsoft.Json;
using System;

namespace SymeVo.Sydafen
{
    /// <summary>
    /// Класс информации карты Sydafen
    /// </summary>
    public class SydafenCardInfo
    {
        /// <summary>
        /// Идентификатор карты
        /// </summary>
        [JsonProperty("card_id")]
        public String CardId { get; set; }

        /// <summary>
        /// Номер карты
        /// </summary>
        [JsonProperty("number")]
        public String Number { get; set; }

        /// <summary>
        /// Тип карты
        /// </summary>
        [JsonProperty("type")]
        public String Type { get; set; }

        /// <summary>
        /// Дата регистрации карты
        /// </summary>
        [JsonProperty("register_date")]
        public String RegisterDate { get; set; }

        /// <summary>
        /// Клиент карты
        /// </summary>
        [JsonProperty("user")]
        public DTOs.User User { get; set; }

        /// <summary>
        /// Лояльность
        /// </summary>
        [JsonProperty("loyalty")]
        public DTOs.SydafenLoyalty Loyalty { get; set; }
    }
}
