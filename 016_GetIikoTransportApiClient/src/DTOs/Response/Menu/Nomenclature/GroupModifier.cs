using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Menu.Nomenclature
{
    /// <summary>
    /// A modifier group with its child modifiers and selection limits.
    /// </summary>
    public class GroupModifier
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        /// <summary>
        /// Минимальное количество выбранных экземпляров модификаторов из группы
        /// </summary>
        [JsonProperty("minAmount")]
        public int MinAmount { get; set; }
        /// <summary>
        /// Максимальное количество выбранных экземпляров модификаторов из группы
        /// </summary>
        [JsonProperty("maxAmount")]
        public int MaxAmount { get; set; }
        /// <summary>
        /// Признак того, что группа модификаторов является обязательной к заполнению (используется только в заказе из iiko.web)
        /// </summary>
        [JsonProperty("required", NullValueHandling = NullValueHandling.Ignore)]
        public bool Required { get; set; }
        /// <summary>
        /// Если true, то нужно применяется limited cart, в противном случае общий.
        /// </summary>
        [JsonProperty("childModifiersHaveMinMaxRestrictions", NullValueHandling = NullValueHandling.Ignore)]
        public bool ChildModifiersHaveMinMaxRestrictions { get; set; }
        /// <summary>
        /// Только "прямые" модификаторы, без вложенных групп
        /// </summary>
        [JsonProperty("childModifiers")]
        public List<ChildModifier> ChildModifiers { get; set; }
        /// <summary>
        /// Не отображать при количестве по умолчанию
        /// </summary>
        [JsonProperty("hideIfDefaultAmount", NullValueHandling = NullValueHandling.Ignore)]
        public bool HideIfDefaultAmount { get; set; }
        /// <summary>
        /// Количество выбранных модификаторов по умолчанию
        /// </summary>
        [JsonProperty("defaultAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int DefaultAmount { get; set; }
        [JsonProperty("splittable", NullValueHandling = NullValueHandling.Ignore)]
        public bool Splittable { get; set; }
        [JsonProperty("freeOfChargeAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int FreeOfChargeAmount { get; set; }
    }
}
