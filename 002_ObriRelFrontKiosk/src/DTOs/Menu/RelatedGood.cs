using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ObriRel.Front.Kiosk.DTOs.Menu
{
    /// <summary>
    /// Связанное блюдо
    /// </summary>
    public class RelatedGood
    {
        /// <summary>
        /// Builds one linked-dish group for the kiosk; a null translations dictionary becomes empty
        /// so "nameTranslations" always serializes as an object, while a null goods list is stored
        /// as is.
        /// </summary>
        public RelatedGood(int order, bool basketRelated, string name, Dictionary<string, string> nameTranslations, List<Guid> goods)
        {
            Order = order;
            BasketRelated = basketRelated;
            Name = name;
            // Only the translations get a fallback; Goods may still be null and serialize as null.
            NameTranslations = nameTranslations ?? new Dictionary<string, string>();
            Goods = goods;
        }

        /// <summary>
        /// Порядок в группе
        /// </summary>
        [JsonProperty("order")]
        public int Order { get; set; }

        /// <summary>
        ///  Признак отношения блюда к корзине
        /// </summary>
        [JsonProperty("basketRelated")]
        public bool BasketRelated { get; set; }

        /// <summary>
        /// Название группы связки
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Названия группы связки для переводов, ключ - языковой код, значение - текст перевода
        /// </summary>
        [JsonProperty("nameTranslations")]
        public Dictionary<string, string> NameTranslations { get; set; }

        /// <summary>
        /// Список блюд в группе
        /// </summary>
        [JsonProperty("goods")]
        public List<Guid> Goods { get; set; }
    }
}
