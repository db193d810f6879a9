/*
 * Reads combo packages from JSON. The comboSpecifications key fills Specifications, and each
 * specification has a name, a price change and PackageGroup entries. Each group lists
 * ProductRecord items with an optional size and price override, and comboCategories fills
 * Categories.
 */
using Newtonsoft.Json;
using System;

namespace Get.KioskData.TRNs
{
    public class TRNPackageInfo
    {
        [JsonProperty("comboSpecifications")]
        public PackageSpecification[] Specifications { get; set; }

        [JsonProperty("comboCategories")]
        public ComboCategory[] Categories { get; set; }
    }

    public class ComboCategory
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Сопотав для описания преимуществ
    /// </summary>
    public class PackageSpecification
    {
        [JsonProperty("sourceActionId")]
        public Guid SourceActionId { get; set; }

        /// <summary>
        /// Nullable, so a specification may have no category, and a missing key gives null rather
        /// than Guid.Empty.
        /// </summary>
        [JsonProperty("categoryId")]
        public Guid? CategoryId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Тип модификации цены 0 - Сумма 1 - Процент
        /// </summary>
        [JsonProperty("priceModificationType")]
        public int PriceModificationType { get; set; }

        /// <summary>
        /// Размер скидки
        /// </summary>
        [JsonProperty("priceModification")]
        public decimal PriceModification { get; set; }

        [JsonProperty("groups")]
        public PackageGroup[] Groups { get; set; }
    }

    public class PackageGroup
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Only copies the JSON flag; nothing here checks how many groups of a specification have
        /// it set.
        /// </summary>
        [JsonProperty("isMainGroup")]
        public bool IsMainGroup { get; set; }

        [JsonProperty("products")]
        public ProductRecord[] Products { get; set; }
    }

    public class ProductRecord
    {
        [JsonProperty("productId")]
        public Guid ProductId { get; set; }

        /// <summary>
        /// SizeId and PriceModificationAmount are nullable, so null means no size was given or no
        /// per-product override. ForbiddenModifiers stays null when its key is absent.
        /// </summary>
        [JsonProperty("sizeId")]
        public Guid? SizeId { get; set; }

        [JsonProperty("forbiddenModifiers")]
        public Guid[] ForbiddenModifiers { get; set; }

        /// <summary>
        /// Модификация цены, если важна цена либо размера, либо продукта
        /// </summary>
        [JsonProperty("priceModificationAmount")]
        public decimal? PriceModificationAmount { get; set; }
    }
}
