using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Menu.Nomenclature
{
    /// <summary>
    /// A modifier with no group, carrying the same limits as ChildModifier.
    /// </summary>
    public class Modifier
    {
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
        /// The boolean flags read as false when absent.
        /// </summary>
        [JsonProperty("splittable", NullValueHandling = NullValueHandling.Ignore)]
        public bool Splittable { get; set; }
        [JsonProperty("freeOfChargeAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int FreeOfChargeAmount { get; set; }
    }
}
