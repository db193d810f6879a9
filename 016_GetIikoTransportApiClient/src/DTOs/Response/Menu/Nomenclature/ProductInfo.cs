using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.DTOs.Response.Menu.Nomenclature
{
    /// <summary>
    /// Nomenclature entry as returned by the service. Value-type members marked
    /// NullValueHandling.Ignore keep their default when the JSON value is null: Guid.Empty for ids,
    /// 0 for amounts and weight. So a null groupId, parentGroup or weight cannot be told apart from
    /// a real zero or empty id. Nutrition amounts are described as percentages multiplied by 100,
    /// so 1250 stands for 12.5%. Keep the scaling in mind before showing them. The "Full" variants
    /// are separate JSON fields and are never derived from the plain ones here.
    /// </summary>
    public class ProductInfo
    {
        /// <summary>
        /// Жирность, содержащая собственную массу сухого вещества (процентную долю, умноженную на 100).
        /// </summary>
		[JsonProperty("fatAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal FatAmount { get; set; }

        /// <summary>
        /// Количество белков (процентная доля, умноженная на 100)
        /// </summary>
        [JsonProperty("proteinsAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal ProteinsAmount { get; set; }

        /// <summary>
        /// Количество углеводов (процентная доля, умноженная на 100)
        /// </summary>
        [JsonProperty("carbohydratesAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal CarbohydratesAmount { get; set; }

        /// <summary>
        /// Энергетическая ценность - количество энергии, полученной при окислении единицы массы (объёма) вещества (процентная доля, умноженная на 100)
        /// </summary>
        [JsonProperty("energyAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal EnergyAmount { get; set; }

        /// <summary>
        /// Жирность, содержащая собственную массу сухого вещества (процентная долю, умноженная на 100)
        /// </summary>
        [JsonProperty("fatFullAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal FatFullAmount { get; set; }

        /// <summary>
        /// Количество белков (процентная доля, умноженная на 100)
        /// </summary>
        [JsonProperty("proteinsFullAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal ProteinsFullAmount { get; set; }

        /// <summary>
        /// Количество углеводов (процентная доля, умноженная на 100)
        /// </summary>
        [JsonProperty("carbohydratesFullAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal CarbohydratesFullAmount { get; set; }

        /// <summary>
        /// Энергетическая ценность - количество энергии, полученной при окислении единицы массы (объёма) вещества (процентная доля, умноженная на 100)
        /// </summary>
        [JsonProperty("energyFullAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal EnergyFullAmount { get; set; }

        /// <summary>
        /// Вес блюда, может быть равно null
        /// </summary>
        [JsonProperty("weight", NullValueHandling = NullValueHandling.Ignore)]
        public decimal Weight { get; set; }

        /// <summary>
        /// Guid Идентификатор родительской (основной, верхней) группы первого уровня. Группа — это блюда, отображающиеся в меню в качестве категорий, то есть для удобства просмотра, выбора и заказа гостями.
        /// </summary>
        [JsonProperty("groupId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid GroupId { get; set; }

        /// <summary>
        /// Guid Идентификатор категории, к которой относится товар. 
        /// </summary>
        [JsonProperty("productCategoryId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid ProductCategoryId { get; set; }

        /// <summary>
        /// Тип единицы номенклатуры:
        /// Dish - Блюдо
        /// Goods - Товар
        /// Modifier - Модификатор
        /// Outer - Внешняя номенклатура
        /// </summary>
        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }

        /// <summary>
        /// Тип элемента заказа
        /// Compositional – состоящее из комплектующих, позиция с типом Compositional также содержит поля PrimaryComponent и SecondaryComponent
        /// Conceptual - концептуальная позиция
        /// Deleted - удалённая позиция
        /// Discount - позиция-скидка
        /// Marker - маркер скидки или удаления
        /// Service - Состоящая из одного товара
        /// </summary>
        [JsonProperty("orderItemType")]
        public string OrderItemType { get; set; }

        /// <summary>
        /// Guid Идентификатор схемы модификаторов.
        /// </summary>
        [JsonProperty("modifierSchemaId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid ModifierSchemaId { get; set; }

        /// <summary>
        /// Название схемы модификаторов.
        /// </summary>
        [JsonProperty("modifierSchemaName", NullValueHandling = NullValueHandling.Ignore)]
        public string ModifierSchemaName { get; set; }

        /// <summary>
        /// Возможно ли порционирование. Доступны значения:
        /// false
        /// true
        /// </summary>
        [JsonProperty("splittable")]
        public bool Splittable { get; set; }

        /// <summary>
        /// Единица измерения.
        /// </summary>
        [JsonProperty("measureUnit")]
        public string MeasureUnit { get; set; }

        /// <summary>
        /// Размерные цены товара. null в случае бесплатного товара.
        /// </summary>
        [JsonProperty("sizePrices")]
        public List<SizePrice> SizePrices { get; set; }

        /// <summary>
        /// Список модификаторов товара.
        /// </summary>
        [JsonProperty("modifiers")]
        public List<Modifier> Modifiers { get; set; }

        /// <summary>
        /// Список модификаторов-групп товара.
        /// </summary>
        [JsonProperty("groupModifiers")]
        public List<GroupModifier> GroupModifiers { get; set; }

        /// <summary>
        /// Изображения товара.
        /// </summary>
        [JsonProperty("imageLinks")]
        public List<string> ImageLinks { get; set; }
        /// <summary>
        /// Не печатать товар в чеке:
        /// false
        /// true
        /// </summary>
        [JsonProperty("doNotPrintInCheque")]
        public bool DoNotPrintInCheque { get; set; }

        /// <summary>
        /// Guid родительской группы. Может быть равно null.
        /// </summary>
        [JsonProperty("parentGroup", NullValueHandling = NullValueHandling.Ignore)]
        public Guid ParentGroup { get; set; }

        /// <summary>
        /// Порядок сортировки в меню.
        /// </summary>
        [JsonProperty("order")]
        public int Order { get; set; }

        /// <summary>
        /// Английское название товара.
        /// </summary>
        [JsonProperty("fullNameEnglish", NullValueHandling = NullValueHandling.Ignore)]
        public string FullNameEnglish { get; set; }

        /// <summary>
        /// Использовать остатки для продажи:
        /// false
        /// true
        /// </summary>
        [JsonProperty("useBalanceForSell")]
        public bool UseBalanceForSell { get; set; }

        /// <summary>
        /// Разрешить открытие цены:
        /// false
        /// true
        /// </summary>
        [JsonProperty("canSetOpenPrice")]
        public bool CanSetOpenPrice { get; set; }

        /// <summary>
        /// Предмет расчета (значения согласно ФЗ-54):
        /// null - не устанвлено
        /// Commodity - товар
        /// Work - работа
        /// Service - услуга 
        /// Excise - подакцизный товар
        /// </summary>
        [JsonProperty("paymentSubject", NullValueHandling = NullValueHandling.Ignore)]
        public string PaymentSubject { get; set; }
        /// <summary>
        /// Внутренний идентификатор товара iiko, используемый REST и сервером.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Код, является значением предопределённого выпадающего списка. Необходим для хранения кодов в сторонних системах. Может быть null.
        /// </summary>
        [JsonProperty("code", NullValueHandling = NullValueHandling.Ignore)]
        public string Code { get; set; }

        /// <summary>
        /// Название товара.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Описание товара.
        /// </summary>
        [JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        /// <summary>
        /// Дополнительная информация.
        /// </summary>
        [JsonProperty("additionalInfo", NullValueHandling = NullValueHandling.Ignore)]
        public string AdditionalInfo { get; set; }

        /// <summary>
        /// Теги товара. Может быть null.
        /// </summary>
        [JsonProperty("tags", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Tags { get; set; }

        /// <summary>
        /// Является ли товар удалённым:
        /// false
        /// true
        /// </summary>
        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// SEO описание товара. Может быть null.
        /// </summary>
        [JsonProperty("seoDescription", NullValueHandling = NullValueHandling.Ignore)]
        public string SeoDescription { get; set; }

        /// <summary>
        /// SEO текст товара. Может быть null.
        /// </summary>
        [JsonProperty("seoText", NullValueHandling = NullValueHandling.Ignore)]
        public string SeoText { get; set; }

        /// <summary>
        /// SEO keywords товара. Может быть null.
        /// </summary>
        [JsonProperty("seoKeywords", NullValueHandling = NullValueHandling.Ignore)]
        public string SeoKeywords { get; set; }

        /// <summary>
        /// SEO title товара. Может быть null.
        /// </summary>
        [JsonProperty("seoTitle", NullValueHandling = NullValueHandling.Ignore)]
        public string SeoTitle { get; set; }
    }

    /// <summary>
    /// Size of a product. Priority keeps 0 and IsDefault keeps false when the JSON value is null,
    /// because both are non-nullable and marked to ignore nulls.
    /// </summary>
    public class Size
    {
        /// <summary>
        /// Size identifier, matched against SizePrice.SizeId, which arrives as a string rather than
        /// a Guid.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Display name of the size.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Ordering weight among sizes. A missing value reads as 0.
        /// </summary>
        [JsonProperty("priority", NullValueHandling = NullValueHandling.Ignore)]
        public int Priority { get; set; }

        /// <summary>
        /// Default size flag. A null value reads as false.
        /// </summary>
        [JsonProperty("isDefault", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsDefault { get; set; }
    }

    /// <summary>
    /// Price for one size of a product. SizeId is a string while Size.Id is a Guid, so comparing
    /// the two needs a parse or a format.
    /// </summary>
    public class SizePrice
    {
        /// <summary>
        /// Id размера.
        /// </summary>
        [JsonProperty("sizeId", NullValueHandling = NullValueHandling.Ignore)]
        public string SizeId { get; set; }

        /// <summary>
        /// Информация о цене.
        /// </summary>
        [JsonProperty("price")]
        public Price Price { get; set; }
    }
}
