using System;
using System.Collections.Generic;
using Get.Component.KioskExternalOperations.Models.Loyalty.Media;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty
{
    /// <summary>
    /// Описание предложения
    /// </summary>
    public class Offer
    {
        /// <summary>
        /// The parameterless constructor is used by Json.NET. It leaves NameTranslations and Media
        /// null when the JSON omits them.
        /// </summary>
        [JsonConstructor]
        public Offer()
        {
        }

        /// <summary>
        /// Рекомендуемый метод инициализации <see cref="Offer"/>. 
        /// Для исключения неготовых к работе экземпляров.
        ///</summary>
        public Offer(string id, string name, int order, OfferType type, Guid productId, decimal price,
            Dictionary<string, string> nameTranslations, Media.Media media)
        {
            Id = id;
            Name = name;
            Order = order;
            Type = type;
            ProductId = productId;
            Price = price;
            // Null translations become an empty dictionary, so readers can look up keys without
            // checking for null.
            NameTranslations = nameTranslations ?? new Dictionary<string, string>();
            // Null media becomes an empty Media object, whose image and menu are both null.
            Media = media ?? new Media.Media();
        }

        /// <summary>
        ///  Идентификатор предложения
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Название предложения/группы предложений
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Перевод описания товара
        /// </summary>
        [JsonProperty("nameTranslations")]
        public Dictionary<string, string> NameTranslations { get; set; }

        /// <summary>
        /// Порядковый номер
        /// </summary>
        [JsonProperty("order")]
        public int Order { get; set; }

        /// <summary>
        /// Содержит изображения, связанные с предложением.
        /// </summary>
        [JsonProperty("media")]
        public Media.Media Media { get; set; }

        /// <summary>
        /// Тип предложения
        /// </summary>
        [JsonProperty("type")]
        public OfferType Type { get; set; }

        /// <summary>
        /// Идентификатор товара/рецепта, который будет заменен
        /// </summary>
        [JsonProperty("itemId")]
        public Guid ProductId { get; set; }

        /// <summary>
        /// Цена одного такого товара
        /// </summary>
        [JsonProperty("price")]
        public decimal Price { get; set; }
    }
}
