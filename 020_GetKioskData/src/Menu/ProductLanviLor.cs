using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Get.KioskData.Converters;
using Get.KioskData.Enums;

namespace Get.KioskData.Menu
{
    /// <summary>
    /// Продукт в группе
    /// </summary>
    public class ProductsInGroup
    {
        /// <summary>
        /// Идентификатор продукта в GetHubе
        /// </summary>
        [JsonProperty("productId")]
        public string FromLanviLorId { get; set; }

        /// <summary>
        /// The external id.
        /// </summary>
        [JsonProperty("externalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// Идентификатор продукта в киоске
        /// </summary>
        [JsonIgnore]
        public Guid? ProductId => ExternalMenuSettings.GetObjectId(FromLanviLorId);

        /// <summary>
        /// Порядок вывода
        /// </summary>
        [JsonProperty("order")]
        public int Order { get; set; }
    }

    /// <summary>
    /// Structure of a product: its sizes, modifier groups, scale and base price.
    /// </summary>
    public class ProductStructure
    {
        /// <summary>
        /// The size id.
        /// </summary>
        [JsonProperty("defaultSizeId")]
        public Guid? DefaultSizeId { get; set; }

        /// <summary>
        /// The sizes.
        /// </summary>
        [JsonProperty("sizes")]
        public List<SizeLanviLor> Sizes { get; set; }

        /// <summary>
        /// The modifier groups.
        /// </summary>
        [JsonProperty("modifierGroups")]
        public List<ModifierGroup> ModifierGroups { get; set; }

        /// <summary>
        /// The size scale id.
        /// </summary>
        [JsonProperty("sizeScaleId")]
        public Guid? SizeScaleId { get; set; }

        /// <summary>
        /// The price.
        /// </summary>
        [JsonProperty("price")]
        public decimal Price { get; set; }

        /// <summary>
        /// The type.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Тип отображения модификаторов
        /// </summary>
        [JsonProperty("modifiersDisplayType")]
        [JsonConverter(typeof(ModifiersDisplayTypeConverter))]
        public ModifiersDisplayType ModifiersDisplayType { get; set; }

        /// <summary>
        /// Ids of allergen groups, matched against AllergenGroupLanviLorInfo entries.
        /// </summary>
        [JsonProperty("allergenGroups")]
        public List<Guid> AllergenGroups { get; set; }
    }

    /// <summary>
    /// Размер в LanviLor
    /// </summary>
    public class SizeLanviLor
    {
        /// <summary>
        /// Id размера в LanviLor
        /// </summary>
        [JsonProperty("sizeId")]
        public string FromLanviLorId { get; set; }

        /// <summary>
        /// Id размера во внешней системе
        /// </summary>
        [JsonProperty("externalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// Идентификатор размера в киоске
        /// </summary>
        [JsonIgnore]
        public Guid? SizeId
        {
            get
            {
                // The LanviLor id is tried first; the external id is only a fallback when the first
                // gives no kiosk id.
                Guid? o = ExternalMenuSettings.GetObjectId(FromLanviLorId);

                if (!o.HasValue)
                {
                    return ExternalMenuSettings.GetObjectId(ExternalId);
                }

                return o;
            }
        }

        /// <summary>
        /// Not serialized, so it is lost on any JSON round trip and stays false after
        /// deserialization.
        /// </summary>
        [JsonIgnore]
        public bool IsBug { get; set; }

        /// <summary>
        /// Скрыть размер
        /// </summary>
        [JsonProperty("isHidden")]
        public bool IsHidden { get; set; }

        /// <summary>
        /// Порядок вывода
        /// </summary>
        [JsonProperty("order")]
        public int Order { get; set; }

        /// <summary>
        /// Цена размера
        /// </summary>
        [JsonProperty("price")]
        public decimal Price { get; set; }
        
        /// <summary>
        /// Picture link as sent by the external system for this size.
        /// </summary>
        [JsonProperty("externalPictureUrl")]
        public string ExternalPictureUrl { get; set; }

        /// <summary>
        /// Weight is a double, unlike the decimal prices, so equality checks on it are inexact.
        /// </summary>
        [JsonProperty("weight")]
        public double Weight { get; set; }
    }
    
    /// <summary>
    /// Size reference as listed in a scale; the JSON key here is "id", not "sizeId" as in
    /// SizeLanviLor.
    /// </summary>
    public class SizeLanviLorInfo
    {
        /// <summary>
        /// Id размера в LanviLor
        /// </summary>
        [JsonProperty("id")]
        public string FromLanviLorId { get; set; }

        /// <summary>
        /// Id размера во внешней системе
        /// </summary>
        [JsonProperty("externalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// Идентификатор размера в киоске
        /// </summary>
        [JsonIgnore]
        public Guid? SizeId
        {
            get
            {
                // Same lookup order as SizeLanviLor.SizeId: LanviLor id first, external id as
                // fallback.
                Guid? o = ExternalMenuSettings.GetObjectId(FromLanviLorId);

                if (!o.HasValue)
                {
                    return ExternalMenuSettings.GetObjectId(ExternalId);
                }

                return o;
            }
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("nameTranslations")]
        public Dictionary<string, string> NameTranslations { get; set; }
    }

    /// <summary>
    /// Size scale with a translated name, referenced by ProductStructure.SizeScaleId.
    /// </summary>
    public class ScaleLanviLor
    {
        [JsonProperty("id")]
        public Guid ScaleId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("nameTranslations")]
        public Dictionary<string, string> NameTranslations { get; set; }
    }

    public class AdditionalData
    {
        /// <summary>
        /// Данные о послежующих комбинациях с продуктом в комбо
        /// </summary>
        [JsonProperty("relatedProductsInfo")]
        public List<RelatedProductInfo> RelatedProducts { get; set; }
    }

    /// <summary>
    /// Type of a modifier group, combining how items are added with how the group is shown.
    /// </summary>
    public class ModifierGroupType
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("typeName")]
        public string Name { get; set; }

        [JsonProperty("addingType")]
        public GroupModifierAddingType AddingType { get; set; }

        [JsonProperty("visualType")]
        public GroupModifierVisualType VisualType { get; set; }
    }

    /// <summary>
    /// Menu tag with display colors; the colors are kept as raw strings and are not parsed here.
    /// </summary>
    public class TagLanviLorInfo
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("externalId")]
        public string ExternalId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("externalPictureUrl")]
        public string ExternalPictureUrl { get; set; }

        [JsonProperty("nameTranslations")]
        public Dictionary<string, string> NameTranslations { get; set; }

        [JsonProperty("isManuallyCreated")]
        public bool IsManuallyCreated { get; set; }

        [JsonProperty("textColor")]
        public string TextColor { get; set; }

        [JsonProperty("backgroundColor")]
        public string BackgroundColor { get; set; }
    }

    /// <summary>
    /// Allergen group; unlike the other contracts its manual flag uses the snake_case key
    /// "is_manually_created", so renaming it to camelCase would stop it from binding.
    /// </summary>
    public class AllergenGroupLanviLorInfo
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("externalId")]
        public string ExternalId { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("pictureUrl")]
        public string PictureUrl { get; set; }

        [JsonProperty("nameTranslations")]
        public Dictionary<string, string> NameTranslations { get; set; }

        [JsonProperty("is_manually_created")]
        public bool IsManuallyCreated { get; set; }

        [JsonProperty("textColor")]
        public string TextColor { get; set; }

        [JsonProperty("backgroundColor")]
        public string BackgroundColor { get; set; }
    }

    /// <summary>
    /// Time window during which listed groups or products are shown.
    /// </summary>
    public class Schedule
    {
        /// <summary>
        /// Ид расписания
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Название расписания
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// День недели
        /// Пустой значение - все ежедневно
        /// </summary>
        [JsonProperty("dayOfWeek")]
        public DayOfWeek DayOfWeek { get; set; }

        /// <summary>
        /// Показывать все позиции
        /// </summary>
        [JsonProperty("allMenu")]
        public bool AllMenu { get; set; }

        /// <summary>
        /// Активно
        /// </summary>
        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// С
        /// </summary>
        [JsonProperty("from")]
        public string StartTime { get; set; }

        /// <summary>
        /// По
        /// </summary>
        [JsonProperty("to")]
        public string EndTime { get; set; }

        /// <summary>
        /// Круглосуточное расписание
        /// True - да
        /// </summary>
        public bool IsActiveAllDay => (int)DayOfWeek == -1;

        /// <summary>
        /// Group ids are strings while product ids are Guids, so the two lists cannot be compared
        /// directly.
        /// </summary>
        [JsonProperty("groupIds")]
        public List<string> GroupsIds { get; set; }

        [JsonProperty("externalProductIds")]
        public List<Guid> ExternalProductIds { get; set; }
    }
}
