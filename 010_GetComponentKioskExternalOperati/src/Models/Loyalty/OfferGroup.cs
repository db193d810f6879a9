using System.Collections.Generic;
using Get.Component.KioskExternalOperations.Models.Loyalty.Media;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty
{
    /// <summary>
    /// Группа предложений
    /// </summary>
    public class OfferGroup
    {
        /// <summary>
        /// Used for deserialization. Fields missing from the JSON stay null here, because no
        /// defaults are applied.
        /// </summary>
        [JsonConstructor]
        public OfferGroup()
        {
        }

        /// <summary>
        /// Рекомендуемый метод инициализации <see cref="OfferGroup"/>. 
        /// Для исключения неготовых к работе экземпляров.
        ///</summary>
        public OfferGroup(string id, string name, string description, int order, int minimumAmount,
            int maximumAmount, List<Offer> offers,    Dictionary<string, string> nameTranslations,
            Dictionary<string, string> descriptionTranslations, Media.Media media)
        {
            Id = id;
            Name = name;
            Description = description;
            Order = order;
            MinimumAmount = minimumAmount;
            MaximumAmount = maximumAmount;
            // Offers is stored exactly as passed and is not replaced with an empty list when null.
            Offers = offers;
            // Null translation dictionaries are replaced with empty ones so lookups are safe.
            DescriptionTranslations = descriptionTranslations ?? new Dictionary<string, string>();
            NameTranslations = nameTranslations ?? new Dictionary<string, string>();
            // Null media becomes an empty Media object rather than staying null.
            Media = media ?? new Media.Media();
        }

        /// <summary>
        /// Идентификатор группы предложений
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Название группы предложений
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Описание группы предложений
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Перевод названия товара
        /// </summary>
        [JsonProperty("nameTranslations")]
        public Dictionary<string, string> NameTranslations { get; set; }

        /// <summary>
        /// Перевод описания товара
        /// </summary>
        [JsonProperty("descriptionTranslations")]
        public Dictionary<string, string> DescriptionTranslations { get; set; }

        /// <summary>
        /// Порядковый номер
        /// </summary>
        [JsonProperty("order")]
        public int Order { get; set; }

        /// <summary>
        /// Минимальное количество, которое надо выбрать из группы
        /// </summary>
        [JsonProperty("minimumAmount")]
        public int MinimumAmount { get; set; }

        /// <summary>
        /// Максимальное количество, которое можно выбрать из группы
        /// </summary>
        [JsonProperty("maximumAmount")]
        public int MaximumAmount { get; set; }

        /// <summary>
        /// Содержит изображения, связанные с группой предложений.
        /// </summary>
        [JsonProperty("media")]
        public Media.Media Media { get; set; }

        /// <summary>
        /// Предложения
        /// </summary>
        [JsonProperty("offers")]
        public List<Offer> Offers { get; set; }
    }
}
