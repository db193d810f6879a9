using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.DTOs.Response.Menu.ComboInformation
{
    /// <summary>
    /// One combo definition. IsActive is nullable, and per its comment a null value counts as
    /// active like true, so a plain "== true" test would drop combos whose flag is null.
    /// PriceModification is read together with PriceModificationType, whose values are listed
    /// below. StartDate and ExpirationDate stay raw strings and are not parsed here.
    /// </summary>
    public class ComboSpecification
    {
        /// <summary>
        /// Внутренний идентификатор комбо iiko.
        /// </summary>
        [JsonProperty("sourceActionId")]
        public Guid SourceActionId { get; set; }

        /// <summary>
        /// Идентификатор категории комбо iiko.
        /// </summary>
        [JsonProperty("categoryId")]
        public Guid? CategoryId { get; set; }

        /// <summary>
        /// Название спецификации комбо.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Тип изменения цены. Возможные значения:
        /// None - без изменения цены.
        /// Nominal - номинальное значение, цена остаётся той же, что в номенклатурной карточке.
        /// Add - цена формируется по сумме стоимости продуктов в комбо.
        /// </summary>
        [JsonProperty("priceModificationType")]
        public PriceModificationTypes PriceModificationType { get; set; }

        /// <summary>
        /// Модификатор цены.
        /// </summary>
        [JsonProperty("priceModification")]
        public decimal PriceModification { get; set; }

        /// <summary>
        /// Активно ли комбо:
        /// false
        /// true/null
        /// </summary>
        [JsonProperty("isActive")]
        public bool? IsActive { get; set; }

        /// <summary>
        /// Дата начала действия комбо. Может быть null.
        /// </summary>
        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        /// <summary>
        /// Дата окончания действия комбо. Может быть null.
        /// </summary>
        [JsonProperty("expirationDate")]
        public string ExpirationDate { get; set; }

        /// <summary>
        /// Необходимое количество не заполненных обязательных групп, чтобы предложить комбо. Может быть null.
        /// </summary>
        [JsonProperty("lackingGroupsToSuggest")]
        public int? LackingGroupsToSuggest { get; set; }

        /// <summary>
        /// Включать в заказ модификаторы продуктов:
        /// false
        /// true
        /// </summary>
        [JsonProperty("includeModifiers")]
        public bool? IncludeModifiers { get; set; }

        /// <summary>
        /// Группы продуктов в спецификации комбо.
        /// </summary>
        [JsonProperty("groups")]
        public List<Group> Groups { get; set; }
    }
}
