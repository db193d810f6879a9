/*
 * Holds one menu group read from JSON by Newtonsoft.Json, with each property bound to the key
 * named in its attribute. Keys marked NullValueHandling.Ignore skip a JSON null when reading, so
 * the property keeps its default. When writing, a null value for those keys is left out.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Menu.Nomenclature
{
    /// <summary>
    /// Groups link to their parent through ParentGroup, which holds another group's identifier as
    /// text, so a tree is built by matching it against Id values.
    /// </summary>
    public class Group
    {
        /// <summary>
        /// Ссылки на изображения группы
        /// </summary>
        [JsonProperty("imageLinks")]
        public List<string> ImageLinks { get; set; }
        /// <summary>
        /// Идентификатор родительской группы
        /// </summary>
        [JsonProperty("parentGroup", NullValueHandling = NullValueHandling.Ignore)]
        public string ParentGroup { get; set; }
        /// <summary>
        /// Порядок сортировки
        /// </summary>
        [JsonProperty("order")]
        public int Order { get; set; }
        /// <summary>
        /// Определяет добавлена ли группа в внешное меню
        /// </summary>
        [JsonProperty("isIncludedInMenu")]
        public bool IsIncludedInMenu { get; set; }
        /// <summary>
        /// Является ли модификатором
        /// </summary>
        [JsonProperty("isGroupModifier")]
        public bool IsGroupModifier { get; set; }
        /// <summary>
        /// Id is a non-nullable Guid with no null handling of its own, so a JSON null for id makes
        /// deserialization fail, while an absent key leaves the default.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("code", NullValueHandling = NullValueHandling.Ignore)]
        public string Code { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }
        [JsonProperty("additionalInfo", NullValueHandling = NullValueHandling.Ignore)]
        public string AdditionalInfo { get; set; }
        /// <summary>
        /// Tags stays null, not empty, when the key is absent or null, so callers have to check for
        /// null before iterating.
        /// </summary>
        [JsonProperty("tags", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Tags { get; set; }
        /// <summary>
        /// IsDeleted is a plain bool: an absent key reads as false, so a missing flag looks the
        /// same as an active group.
        /// </summary>
        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }
        /// <summary>
        /// The four SEO strings are all optional text and stay null when the response omits them.
        /// </summary>
        [JsonProperty("seoDescription", NullValueHandling = NullValueHandling.Ignore)]
        public string SeoDescription { get; set; }
        [JsonProperty("seoText", NullValueHandling = NullValueHandling.Ignore)]
        public string SeoText { get; set; }
        [JsonProperty("seoKeywords", NullValueHandling = NullValueHandling.Ignore)]
        public string SeoKeywords { get; set; }
        [JsonProperty("seoTitle", NullValueHandling = NullValueHandling.Ignore)]
        public string SeoTitle { get; set; }
    }
}
