/*
 * Describes the shape of an external menu as it is read from and written to JSON with Json.NET.
 * ExternalMenuSettings is the root, holding lists of products, groups, combo groups, modifier
 * groups, sizes, scales, tags, allergens and schedules. Identifiers arrive as strings and are
 * turned into Guid values on each read through ExternalMenuSettings.GetObjectId. Some types fall
 * back to their externalId when the main id does not parse. Several types keep a metaInfo JSON
 * string that is parsed lazily into ComboGroupMetaInfo or ModifierGroupMeta each time the matching
 * property is read. LanviLorResponse is the generic success, errors and data envelope.
 */
using Get.KioskData.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Get.KioskData.Menu
{
    #region ExternalMenuSetting

    /// <summary>
    /// None of the list properties has an initializer, so any list whose key is missing from the
    /// JSON stays null and callers must check before enumerating.
    /// </summary>
    public class ExternalMenuSettings
    {
        [JsonProperty("products")]
        public List<ProductLanviLor> Products { get; set; }

        [JsonProperty("comboGroups")]
        public List<ComboGroupLanviLor> ComboGroups { get; set; }

        [JsonProperty("groups")]
        public List<GroupLanviLor> Groups { get; set; }

        [JsonProperty("sizes")]
        public List<SizeLanviLorInfo> Sizes { get; set; }

        [JsonProperty("modifierGroups")]
        public List<ModifierGroupInfo> ModifierGroups { get; set; }

        [JsonProperty("modifierGroupTypes")]
        public List<ModifierGroupType> ModifierGroupTypes { get; set; }

        [JsonProperty("sizeScales")]
        public List<ScaleLanviLor> Scales { get; set; }

        [JsonProperty("menuName")]
        public string MenuName { get; set; }

        [JsonProperty("revision")]
        public string Revision { get; set; }

        [JsonProperty("organizationId")]
        public string OrganizationId { get; set; }

        [JsonProperty("additionalData")]
        public AdditionalData AdditionalData { get; set; }

        [JsonProperty("allergenGroups")]
        public List<AllergenGroupLanviLorInfo> AllergenGroups { get; set; }

        [JsonProperty("tags")]
        public List<TagLanviLorInfo> Tags { get; set; }

        [JsonProperty("schedules")]
        public List<Schedule> Schedules { get; set; }

        public ExternalMenuSettings() { }

        public ExternalMenuSettings(SSTHierarchy hierarchicalMenu)
        {

        }

        /// <summary>
        /// Получить идентификатор объекта LanviLor
        /// </summary>
        public static Guid? GetObjectId(string id)
        {
            // Returns null for a null or empty id instead of trying to parse it.
            if (string.IsNullOrEmpty(id))
                return null;

            // Replace strips every occurrence of the prefix, not only a leading one. For example,
            // "Options_abc" becomes "abc", which then fails to parse and yields null.
            if (id.Contains("Options_"))
                id =id.Replace("Options_", "");
                

            // A string that is not a Guid gives null rather than an exception, so a bad id shows
            // up as a null Id on the caller.
            if (Guid.TryParse(id, out var externalIdGuid))
                return externalIdGuid;

            return null;
        }
    }

    #endregion

    #region Combo

    public class ComboStructureLanviLor
    {
        [JsonProperty("groups")]
        public List<ComboGroupInfoLanviLor> Groups { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        /// <summary>
        /// Typed as object, so Json.NET keeps whatever JSON value arrives, typically as a JToken,
        /// and callers must inspect its shape themselves.
        /// </summary>
        [JsonProperty("type")]
        public object Type { get; set; }
    }

    public class ComboGroupInfoLanviLor
    {
        [JsonProperty("comboGroupId")]
        public Guid ComboGroupId { get; set; }

        [JsonProperty("isHidden")]
        public bool IsHidden { get; set; }

        [JsonProperty("order")]
        public int Order { get; set; }

        [JsonProperty("metaInfo")]
        public string MetaInfo { get; set; }

        /// <summary>
        /// Parsed again from MetaInfo on every read. It is null when MetaInfo is null or empty, and
        /// it throws when MetaInfo is not valid JSON. With no JsonIgnore it is also written out
        /// when serializing, and it is skipped when reading because it has no setter.
        /// </summary>
        public ComboGroupMetaInfo ComboGroupMetaInfo => ComboGroupMetaInfo.GetAdditionalInfo(MetaInfo);

        [JsonProperty("products")]
        public List<ComboProductLanviLor> Products { get; set; }
    }

    public class ComboGroupMetaInfo
    {
        [JsonProperty("isMainGroup")]
        public bool IsMainGroup { get; set; }

        public static ComboGroupMetaInfo GetAdditionalInfo(string metaInfo)
        {
            // Only a non-empty string is handed to the deserializer. A JSON null literal comes
            // back as null as well.
            if (!string.IsNullOrEmpty(metaInfo))
                return JsonConvert.DeserializeObject<ComboGroupMetaInfo>(metaInfo);
            else
                return null;
        }
    }

    public class ComboGroupLanviLor
    {
        [JsonProperty("id")]
        public string FromLanviLorId { get; set; }

        /// <summary>
        /// Unlike GroupLanviLor, ModifierProduct and ProductLanviLor, this Id has no externalId
        /// fallback, so an unparseable id simply gives null.
        /// </summary>
        [JsonIgnore]
        public Guid? Id => ExternalMenuSettings.GetObjectId(FromLanviLorId);

        [JsonProperty("externalId")]
        public string ExternalId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("nameTranslations")]
        public Dictionary<string, string> NameTranslations { get; set; }
    }

    public class ComboProductLanviLor
    {
        [JsonProperty("productId")]
        public string FromLanviLorId { get; set; }

        [JsonIgnore]
        public Guid? Id => ExternalMenuSettings.GetObjectId(FromLanviLorId);

        [JsonProperty("externalProductId")]
        public string ExternalProductId { get; set; }

        [JsonProperty("isHidden")]
        public bool IsHidden { get; set; }

        [JsonProperty("order")]
        public int Order { get; set; }

        [JsonProperty("sizeId")]
        public Guid? SizeId { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }
    }

    #endregion

    #region Group

    public class GroupLanviLor
    {
        [JsonProperty("id")]
        public string FromLanviLorId { get; set; }

        [JsonProperty("externalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// The main id wins. If it is missing or not a Guid, externalId is tried. For example, id
        /// "abc" with a Guid-valued externalId yields that Guid, and if neither parses the result
        /// is null.
        /// </summary>
        [JsonIgnore]
        public Guid? Id => ExternalMenuSettings.GetObjectId(FromLanviLorId) ?? ExternalMenuSettings.GetObjectId(ExternalId);

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("nameTranslations")]
        public Dictionary<string, string> NameTranslations { get; set; }

        [JsonProperty("descriptionTranslations")]
        public Dictionary<string, string> DescriptionTranslations { get; set; }

        [JsonProperty("tags")]
        public List<object> Tags { get; set; }

        [JsonProperty("externalPictureUrl")]
        public string ExternalPictureUrl { get; set; }

        /// <summary>
        /// Kept as a raw object here, while other types hold metaInfo as a string, so this value is
        /// not passed through the metaInfo parsers.
        /// </summary>
        [JsonProperty("metaInfo")]
        public object MetaInfo { get; set; }

        [JsonProperty("groupStructure")]
        public GroupStructure GroupStructure { get; set; }

        [JsonProperty("relatedProductsInfo")]
        public List<RelatedProductInfo> RelatedProducts { get; set; }

        [JsonProperty("hasVipDish")]
        public bool HasVipDish { get; set; }
    }
    /// <summary>
    /// Альтернативные списки продуктов для группы
    /// </summary>
    public class RelatedProductInfo
    {
        [JsonProperty("products")]
        public List<Guid> Products { get; set; }

        [JsonProperty("nameTranslations")]
        public Dictionary<string, string> NameTranslations { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class GroupStructure
    {
        [JsonProperty("parentId")]
        public Guid? ParentId { get; set; }

        [JsonProperty("order")]
        public int Order { get; set; }

        [JsonProperty("productsInGroup")]
        public List<ProductsInGroup> ProductsInGroup { get; set; }
    }

    #endregion

    #region Modifiers

    /// <summary>
    /// With ItemNullValueHandling set to Ignore, properties holding null are left out when this
    /// object is serialized.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class ModifierGroupInfo
    {
        [JsonProperty("id")]
        public string FromLanviLorId { get; set; }

        [JsonIgnore]
        public Guid? Id => ExternalMenuSettings.GetObjectId(FromLanviLorId);

        /// <summary>
        /// Computed from MetaInfo on every read, so a malformed MetaInfo makes reading this
        /// property throw.
        /// </summary>
        [JsonIgnore]
        public bool IsSimpleModifiersGroup => CheckIsSimple();

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("tags")]
        public object Tags { get; set; }

        [JsonProperty("nameTranslations")]
        public Dictionary<string, string> NameTranslations { get; set; }

        [JsonProperty("descriptionTranslations")]
        public Dictionary<string, string> DescriptionTranslations { get; set; }

        [JsonProperty("metaInfo")]
        public string MetaInfo { get; set; }

        [JsonProperty("modifierGroupTypeId")]
        public Guid? ModifierGroupTypeId { get; set; } 


        private bool CheckIsSimple()
        {
            // A group without meta information is never treated as simple.
            if (string.IsNullOrEmpty(MetaInfo))
            {
                return false;
            }

            ModifierGroupMeta meta = JsonConvert.DeserializeObject<ModifierGroupMeta>(MetaInfo);

            // A MetaInfo of the JSON literal null deserializes to null and is treated as not
            // simple.
            if (meta == null)
            {
                return false;
            }

            // Either flag is enough; a manually created group counts as simple even when isSimple
            // is false.
            return meta.IsSimple || meta.IsManualCreatedGroup;
        }
    }

    public class ModifierGroup
    {
        [JsonProperty("modifierGroupId")]
        public string FromLanviLorId { get; set; }

        [JsonIgnore]
        public Guid? Id => ExternalMenuSettings.GetObjectId(FromLanviLorId);

        [JsonProperty("required")]
        public bool Required { get; set; }

        [JsonProperty("isHidden")]
        public bool IsHidden { get; set; }

        [JsonProperty("splittable")]
        public bool IsSplittable { get; set; }

        [JsonProperty("order")]
        public int Order { get; set; }

        /// <summary>
        /// Absent min or max keys leave these at 0, which cannot be told apart from an explicit
        /// zero.
        /// </summary>
        [JsonProperty("min")]
        public int Min { get; set; }

        [JsonProperty("max")]
        public int Max { get; set; }

        [JsonProperty("childModifiersHaveMinMaxRestrictions")]
        public bool ChildModifiersHaveMinMaxRestrictions { get; set; }

        [JsonProperty("modifierProducts")]
        public List<ModifierProduct> ModifierProducts { get; set; }

        [JsonProperty("hideImages")]
        public bool HideImages { get; set; }
    }

    public class ModifierGroupMeta
    {
        [JsonProperty("isSimple")]
        public bool IsSimple { get; set; }

        [JsonProperty("isManualCreatedGroup")]
        public bool IsManualCreatedGroup { get; set; }
    }

    public class ModifierProduct
    {
        [JsonProperty("modifierId")]
        public string FromLanviLorModifierId { get; set; }

        [JsonProperty("externalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// Same precedence as GroupLanviLor.Id: modifierId first, then externalId, otherwise null.
        /// </summary>
        [JsonIgnore]
        public Guid? ModifierId => ExternalMenuSettings.GetObjectId(FromLanviLorModifierId) ?? ExternalMenuSettings.GetObjectId(ExternalId);

        [JsonProperty("isHidden")]
        public bool IsHidden { get; set; }

        [JsonProperty("order")]
        public int Order { get; set; }

        [JsonProperty("min")]
        public int Min { get; set; }

        [JsonProperty("max")]
        public int Max { get; set; }

        [JsonProperty("defaultAmount")]
        public int DefaultAmount { get; set; }
    }
    #endregion

    #region Product

    public class ProductLanviLor
    {
        private ModifiersDisplayType? _modifiersDisplayType;

        [JsonProperty("id")]
        public string FromLanviLorId { get; set; }

        [JsonProperty("externalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// Uses the same id-then-externalId fallback. Unlike the other computed ids it has no
        /// JsonIgnore, so Json.NET writes it out when serializing and ignores it when reading.
        /// </summary>
        public Guid? Id => ExternalMenuSettings.GetObjectId(FromLanviLorId) ?? ExternalMenuSettings.GetObjectId(ExternalId);

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("nameTranslations")]
        public Dictionary<string, string> NameTranslations { get; set; }

        [JsonProperty("descriptionTranslations")]
        public Dictionary<string, string> DescriptionTranslations { get; set; }

        [JsonProperty("weight")]
        public double Weight { get; set; }

        [JsonProperty("measure")]
        public object Measure { get; set; }

        [JsonProperty("sku")]
        public string Sku { get; set; }

        [JsonProperty("isAlcohol")]
        public bool IsAlcohol { get; set; }

        [JsonProperty("metaInfo")]
        public string MetaInfo { get; set; }

        /// <summary>
        /// Rebuilt from MetaInfo on every read through
        /// ComboProductAdditionalInfo.GetAdditionalInfo, so repeated reads give separate instances.
        /// </summary>
        public ComboProductAdditionalInfo ComboAdditionalInfo => ComboProductAdditionalInfo.GetAdditionalInfo(MetaInfo);

        [JsonProperty("externalPictureUrl")]
        public string ExternalPictureUrl { get; set; }

        [JsonProperty("hideSizesImages")]
        public bool HideSizesImages { get; set; }

        [JsonProperty("productStructure")]
        public ProductStructure ProductStructure { get; set; }

        [JsonProperty("comboStructure")]
        public ComboStructureLanviLor ComboStructure { get; set; }

        [JsonProperty("relatedProductsInfo")]
        public List<RelatedProductInfo> RelatedProducts { get; set; }

        [JsonProperty("tagIds")]
        public List<Guid> Tags { get; set; }

        [JsonProperty("mediaInfo")]
        public MediaInfo MediaInfo { get; set; }
    }

    #endregion

    public class LanviLorResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("errors")]
        public List<object> Errors { get; set; }

        /// <summary>
        /// Declared as object, so Json.NET stores the payload as a JToken that callers must convert
        /// to the type they expect.
        /// </summary>
        [JsonProperty("data")]
        public  object Data { get; set; } 
    }
}
