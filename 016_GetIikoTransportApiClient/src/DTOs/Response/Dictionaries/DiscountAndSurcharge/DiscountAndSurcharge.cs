using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Dictionaries.DiscountAndSurcharge
{
    /// <summary>
    /// Скидки и наценки
    /// </summary>
    public class DiscountAndSurcharges
    {
        /// <summary>
        /// Идентификатор организации
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId;

        /// <summary>
        /// Коллекция скидок
        /// </summary>
        [JsonProperty("items")]
        public List<Item> Items;
    }

    /// <summary>
    /// Скидка или наценка
    /// </summary>
    public class Item
    {
        /// <summary>
        /// Идентификатор скидки/наценки
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;

        /// <summary>
        /// Имя скидки/наценки
        /// </summary>
        [JsonProperty("name")]
        public string Name;

        /// <summary>
        /// Процент скидки/наценки
        /// </summary>
        [JsonProperty("percent")]
        public decimal Percent;

        /// <summary>
        /// Скидка на категорию продуктов
        /// </summary>
        [JsonProperty("isCategorisedDiscount")]
        public bool IsCategorisedDiscount;

        /// <summary>
        /// Настройки скидки/наценки по категориям продуктов
        /// </summary>
        [JsonProperty("productCategoryDiscounts")]
        public List<ProductCategoryDiscount> ProductCategoryDiscounts;

        /// <summary>
        /// Комментарий
        /// </summary>
        [JsonProperty("comment", NullValueHandling = NullValueHandling.Ignore)]
        public string Comment;

        /// <summary>
        /// Может применяться выборочно (для глобальныйх скидок)
        /// </summary>
        [JsonProperty("canBeAppliedSelectively")]
        public bool CanBeAppliedSelectively;

        /// <summary>
        /// Минимальный заказ (для глобальныйх скидок)
        /// </summary>
        [JsonProperty("minOrderSum", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? MinOrderSum;

        /// <summary>
        /// Режим скидки (для глобальныйх скидок)
        /// </summary>
        [JsonProperty("mode")]
        public string Mode;

        /// <summary>
        /// Сумма скидки (для фиксированной суммы)
        /// </summary>
        [JsonProperty("sum")]
        public decimal Sum;

        /// <summary>
        /// Может применяться по номеру карты
        /// </summary>
        [JsonProperty("canApplyByCardNumber")]
        public bool CanApplyByCardNumber;

        /// <summary>
        /// Разрешено добавлять вручную
        /// </summary>
        [JsonProperty("isManual")]
        public bool IsManual;

        /// <summary>
        /// Карта
        /// </summary>
        [JsonProperty("isCard")]
        public bool IsCard;

        /// <summary>
        /// Автоматическая
        /// </summary>
        [JsonProperty("isAutomatic")]
        public bool IsAutomatic;

        /// <summary>
        /// Удалена
        /// </summary>
        [JsonProperty("isDeleted")]
        public bool IsDeleted;
    }

    /// <summary>
    /// Настройка скидки/наценки по категориям продуктов
    /// </summary>
    public class ProductCategoryDiscount
    {
        /// <summary>
        /// Идентификатор категории продукта
        /// </summary>
        [JsonProperty("categoryId")]
        public Guid CategoryId;

        /// <summary>
        /// Имя категории продукта
        /// </summary>
        [JsonProperty("categoryName")]
        public string CategoryName;

        /// <summary>
        /// Процент скидки/наценки
        /// </summary>
        [JsonProperty("percent")]
        public decimal Percent;
    }
}
