/*
 * Defines Newtonsoft JSON models for menu data exchanged with an external system: combo product
 * metadata, products placed in groups, product structures with sizes and modifier groups, size
 * descriptions and size scales. Ids arrive as strings and are kept as they are. Several models
 * also expose a computed Guid that ExternalMenuSettings.GetObjectId resolves on every read, and
 * JsonIgnore keeps that Guid out of the serialized JSON. Combo metadata is read from a separate
 * JSON string by GetAdditionalInfo rather than being nested in these models.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Get.KioskData.Menu
{
    // Модели данных для работы с внешней системой

    #region Info classes

    public class ComboProductAdditionalInfo
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "mainGroupId")]
        public string MainGroupId { get; set; }

        [JsonProperty(PropertyName = "mainProductId")]
        public string MainProductId { get; set; }

        [JsonProperty(PropertyName = "sourceActionId")]
        public Guid SourceActionId { get; set; }

        [JsonProperty(PropertyName = "priceModification")]
        public decimal PriceModification { get; set; }

        /// <summary>
        /// Stored as a raw int, so any integer in the JSON is accepted without checking against a
        /// set of known types.
        /// </summary>
        [JsonProperty(PropertyName = "priceModificationType")]
        public int PriceModificationType { get; set; }

        [JsonProperty(PropertyName = "isActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Returns null for a null or empty metaInfo and otherwise parses the whole string as one
        /// object, so malformed JSON surfaces as a Newtonsoft exception instead of a null.
        /// </summary>
        public static ComboProductAdditionalInfo GetAdditionalInfo(string metaInfo)
        {
            if (!string.IsNullOrEmpty(metaInfo))
            {
                return JsonConvert.DeserializeObject<ComboProductAdditionalInfo>(metaInfo);
            }

            return null;
        }
    }

    public class ProductsInGroup
    {
        /// <summary>
        /// The JSON key "productId" fills this string, while the Guid form is available only
        /// through ProductId.
        /// </summary>
        [JsonProperty(PropertyName = "productId")]
        public string FromLanviLorId { get; set; }

        [JsonProperty(PropertyName = "externalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// Computed from FromLanviLorId on each read and not serialized; null when
        /// ExternalMenuSettings.GetObjectId returns null for that id.
        /// </summary>
        [JsonIgnore]
        public Guid? ProductId => ExternalMenuSettings.GetObjectId(FromLanviLorId);

        [JsonProperty(PropertyName = "order")]
        public int Order { get; set; }
    }

    public class ProductStructure
    {
        [JsonProperty(PropertyName = "sizes")]
        public List<SizeLanviLor> Sizes { get; set; }

        [JsonProperty(PropertyName = "modifierGroups")]
        public List<ModifierGroup> ModifierGroups { get; set; }

        /// <summary>
        /// Nullable, so an absent or null "sizeScaleId" in the JSON deserializes to null rather
        /// than failing.
        /// </summary>
        [JsonProperty(PropertyName = "sizeScaleId")]
        public Guid? SizeScaleId { get; set; }

        [JsonProperty(PropertyName = "price")]
        public decimal Price { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
    }

    public class SizeLanviLor
    {
        [JsonProperty(PropertyName = "sizeId")]
        public string FromLanviLorId { get; set; }

        [JsonProperty(PropertyName = "externalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// Tries the service id first and falls back to ExternalId. For example, if GetObjectId
        /// returns null for FromLanviLorId but a Guid for ExternalId, that Guid is returned. If
        /// both lookups return null, the result is null.
        /// </summary>
        [JsonIgnore]
        public Guid? SizeId => ExternalMenuSettings.GetObjectId(FromLanviLorId) ?? ExternalMenuSettings.GetObjectId(ExternalId);

        [JsonProperty(PropertyName = "isHidden")]
        public bool IsHidden { get; set; }

        [JsonProperty(PropertyName = "order")]
        public int Order { get; set; }

        [JsonProperty(PropertyName = "price")]
        public decimal Price { get; set; }

        [JsonProperty(PropertyName = "externalPictureUrl")]
        public string ExternalPictureUrl { get; set; }
    }

    public class SizeLanviLorInfo
    {
        /// <summary>
        /// The JSON key here is "id", not "sizeId" as in SizeLanviLor, so the two classes cannot
        /// share one payload shape.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string FromLanviLorId { get; set; }

        [JsonProperty(PropertyName = "externalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// Same lookup order as SizeLanviLor.SizeId: the service id first, then ExternalId.
        /// </summary>
        [JsonIgnore]
        public Guid? SizeId => ExternalMenuSettings.GetObjectId(FromLanviLorId) ?? ExternalMenuSettings.GetObjectId(ExternalId);

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "nameTranslations")]
        public Dictionary<string, string> NameTranslations { get; set; }
    }

    public class ScaleLanviLor
    {
        /// <summary>
        /// Parsed directly as a Guid rather than resolved through GetObjectId, so a value that is
        /// not a valid Guid makes deserialization throw.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public Guid ScaleId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "nameTranslations")]
        public Dictionary<string, string> NameTranslations { get; set; }
    }

    #endregion
}
