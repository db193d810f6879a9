using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.DTOs.Response.Menu.ComboInformation
{
    /// <summary>
    /// Product group inside a combo. IsMainGroup marks a group that must be filled before the combo
    /// is complete.
    /// </summary>
    public class Group
    {
        /// <summary>
        /// Внутренний идентификатор группы продуктов комбо.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Название группы.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Обязательность заполнения группы при оформлении комбо:
        /// false
        /// true
        /// </summary>
        [JsonProperty("isMainGroup")]
        public bool IsMainGroup { get; set; }

        /// <summary>
        /// Продукты группы.
        /// </summary>
        [JsonProperty("products")]
        public List<Product> Products { get; set; }
    }
}
