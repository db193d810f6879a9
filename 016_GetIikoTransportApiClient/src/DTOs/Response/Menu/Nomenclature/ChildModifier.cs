using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Menu.Nomenclature
{
    /// <summary>
    /// Модификатор без групп
    /// </summary>
    public class ChildModifier
    {
        /// <summary>
        /// A non-nullable Guid; a missing id reads as Guid.Empty.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }
        /// <summary>
        /// Количество выбранных модификаторов по умолчанию
        /// </summary>
        [JsonProperty("defaultAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int DefaultAmount { get; set; }
        /// <summary>
        /// Минимальное количество выбранных экземпляров модификаторов
        /// </summary>
        [JsonProperty("minAmount")]
        public int MinAmount { get; set; }
        /// <summary>
        /// Максимальное количество выбранных экземпляров модификаторов
        /// </summary>
        [JsonProperty("maxAmount")]
        public int MaxAmount { get; set; }
        /// <summary>
        /// Признак того, что модификатор является обязательным
        /// </summary>
        [JsonProperty("required", NullValueHandling = NullValueHandling.Ignore)]
        public bool Required { get; set; }
        /// <summary>
        /// Не отображать при количестве по умолчанию
        /// </summary>
        [JsonProperty("hideIfDefaultAmount", NullValueHandling = NullValueHandling.Ignore)]
        public bool HideIfDefaultAmount { get; set; }
        /// <summary>
        /// Non-nullable bools read as false when the field is absent.
        /// </summary>
        [JsonProperty("splittable", NullValueHandling = NullValueHandling.Ignore)]
        public bool Splittable { get; set; }
        /// <summary>
        /// A missing value reads as 0, which is the same as no free instances.
        /// </summary>
        [JsonProperty("freeOfChargeAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int FreeOfChargeAmount { get; set; }
    }
}
