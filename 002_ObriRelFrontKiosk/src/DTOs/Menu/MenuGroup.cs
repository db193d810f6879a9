using ObriRel.Front.Kiosk.Converters;
using ObriRel.Front.Kiosk.Services;
using Get.KioskData.DTOs.Media;
using Get.KioskData.Menu;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObriRel.Front.Kiosk.DTOs.Menu
{
    /// <summary>
    /// A dish reference inside a menu group, carrying the dish id and its position within that
    /// group.
    /// </summary>
    public class ChildGood
    {
        public ChildGood(Guid goodId, int orderRankInGroup)
        {
            GoodId = goodId;
            OrderRankInGroup = orderRankInGroup;
        }

        /// <summary>
        /// ID блюда
        /// </summary>
        [JsonProperty("id")]
        public Guid GoodId { get; set; }

        /// <summary>
        /// Порядковый номер в наборе
        /// </summary>
        [JsonProperty("order")]
        public int OrderRankInGroup { get; set; }

        /// <summary>
        /// Equality is by GoodId only, so two entries for the same dish at different positions
        /// compare equal; GetHashCode is not overridden, so hash-based collections do not follow
        /// this rule.
        /// </summary>
        public override bool Equals(object obj)
        {
            var objToCompare = obj as ChildGood;

            if (objToCompare == null)
                return false;

            return GoodId == objToCompare.GoodId;
        }
    }

    /// <summary>
    /// A menu group sent to the kiosk, holding nested groups and dish references built from the
    /// menu hierarchy and hub settings.
    /// </summary>
    public class MenuGroup
    {
        /// <summary>
        /// Название группы.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Названия группы для переводов, ключ - языковой код, значение - текст перевода.
        /// </summary>
        [JsonConverter(typeof(TranslationsConverter))]
        [JsonProperty("nameTranslations")]
        public Dictionary<string, string> NameTranslations { get; set; }

        /// <summary>
        /// Образует сквозной порядковый номер в рамках всех цифровых меню.
        /// </summary>
        [JsonProperty("menuIndex")]
        public int MenuIndex { get; set; }

        /// <summary>
        /// ID группы из справочника меню.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Наличие спотлайт-блюда, свойство VIP в iikoFront.
        /// </summary>
        [JsonProperty("hasSpotlightedDish")]
        public bool HasSpotlightedDish { get; set; }

        /// <summary>
        /// Описание категории, отображается под её названием. Задаётся через iiko Office, раздел "Описания категорий меню".
        /// </summary>
        [JsonIgnore]
        public string Description { get; set; }

        /// <summary>
        /// Дочерние группы, их перечень может быть пустым.
        /// </summary>
        [JsonProperty("childGroups")]
        public List<MenuGroup> ChildGroups = new List<MenuGroup>();

        /// <summary>
        /// Блюда, принадлежащие группе, их перечень может быть пустым.
        /// </summary>
        [JsonProperty("childGoods")]
        public List<ChildGood> ChildGoods = new List<ChildGood>();

        /// <summary>
        /// Медиа.
        /// </summary>
        [JsonProperty("media")]
        public Media Media { get; set; } = new Media();

        public MenuGroup() { }

        /// <summary>
        /// Возвращает DTO MenuGroup для HierarchyMenuItem
        /// </summary>
        /// <param name="group"> MenuItem из иеарархии</param>
        /// <param name="lanviLorGroups">Список групп меню из lanvilor_settings</param>
        public static MenuGroup GetMenuGroup(HierarchyMenuItem group, List<GroupLanviLor> lanviLorGroups)
        {
            // Hub settings are optional per group; with no match, translations and child goods
            // stay null and the spotlight flag is false.
            var singleLanviLorGroup = lanviLorGroups.FirstOrDefault(x => x.Id == group.Id);

            // Ids of products directly under this group in the source hierarchy, used to drop hub
            // entries whose product is no longer in the group.
            var products = SSTMenu.SrcHierarchy.Items.Where(i => i.IsProduct && i.PID == group.Id).Select(i => i.Id).ToList();

            // Child goods keep the hub order and hub ranks, and only hub entries with a product id
            // present in the hierarchy survive; child groups recurse through the whole subtree.
            return new MenuGroup
            {
                Name = group.Name,
                NameTranslations = singleLanviLorGroup?.NameTranslations,
                MenuIndex = group.Order,
                Id = group.Id,
                HasSpotlightedDish = singleLanviLorGroup != null && singleLanviLorGroup.HasVipDish,
                ChildGoods = singleLanviLorGroup != null ? singleLanviLorGroup.GroupStructure.ProductsInGroup
                                                    .Where(p => p.ProductId.HasValue && products.Contains(p.ProductId.Value))
                                                    .Select(p => new ChildGood(p.ProductId.Value, p.Order)).ToList() : null,
                ChildGroups = SSTMenu.SrcHierarchy.Items.Where(i => !i.IsProduct && i.PID == group.Id)
                            .Select(i => GetMenuGroup(i, lanviLorGroups)).ToList()
            };
        }

        /// <summary>
        /// ChildGroups and ChildGoods are compared element by element, Media by its JSON, so two
        /// separately built groups with equal contents are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return false;
                }

                var objToCompare = obj as MenuGroup;
                if (objToCompare == null)
                {
                    return false;
                }

                return this.Id == objToCompare.Id &&
                    this.Name == objToCompare.Name &&
                    this.MenuIndex == objToCompare.MenuIndex &&
                    this.ChildGroups.SequenceEqual(objToCompare.ChildGroups) &&
                    (this.ChildGoods == objToCompare.ChildGoods || this.ChildGoods != null && objToCompare.ChildGoods != null && this.ChildGoods.SequenceEqual(objToCompare.ChildGoods)) &&
                    JsonConvert.SerializeObject(this.Media) == JsonConvert.SerializeObject(objToCompare.Media);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override string ToString()
        {
            return $"Name: {Name}, Id: {Id}";
        }
    }
}
