using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Get.KioskData.Menu;
using Get.KioskData.Enums;
using Newtonsoft.Json;

namespace ObriRel.Front.Kiosk.DTOs.Menu
{
    /// <summary>
    /// A simple modifier of a dish, with its amount limits merged from the point-of-sale data, an
    /// optional template and hub settings.
    /// </summary>
    public class MenuSimpleModifier
    {
        /// <summary>
        /// ID модификатора как продукта.
        /// </summary>
        [JsonProperty("productId")]
        public Guid ProductId { get; set; }

        /// <summary>
        /// Если TRUE, то модификатор для отображения на стороне клиента не нужен.
        /// </summary>
        [JsonProperty("isHidden")]
        public bool IsHidden { get; set; }

        /// <summary>
        /// Минимальное количество, min.
        /// </summary>
        [JsonProperty("minimumAmount")]
        public int MinimumAmount { get; set; }

        /// <summary>
        /// Максимальное количество, max.
        /// </summary>
        [JsonProperty("maximumAmount")]
        public int MaximumAmount { get; set; }

        /// <summary>
        /// Количество по умолчанию, def.
        /// </summary>
        [JsonProperty("defaultAmount")]
        public int DefaultAmount { get; set; }

        /// <summary>
        /// Количество, которое идёт бесплатно.
        /// </summary>
        [JsonProperty("freeOfChargeAmount")]
        public int FreeOfChargeAmount { get; set; }

        /// <summary>
        /// Позиция в списке, используется для сортировки.
        /// </summary>
        [JsonProperty("menuIndex")]
        public int MenuIndex { get; set; }

        /// <summary>
        /// Флаги, установленные для продукта.
        /// </summary>
        [JsonProperty("behaviorFlags")]
        public List<DishBehaviorFlag> BehaviorFlags { get; set; } = new List<DishBehaviorFlag>();

        /// <summary>
        /// Тег
        /// </summary>
        [JsonProperty("tags")]
        public List<Tag> Tags { get; set; } = new List<Tag>();

        [JsonConstructor]
        public MenuSimpleModifier() { }

        /// <summary>
        /// Template values take precedence over the modifier's own values, and hub values are then
        /// applied only within the resulting limits; templatedParams must be non-null whenever
        /// isTemplate is true.
        /// </summary>
        public MenuSimpleModifier(ISimpleModifier simpleModifier, ModifierProduct simpleModifierLanviLor = null, bool isTemplate = false, 
            IReadOnlyList<ITemplatedModifierParams> templatedParams = null)
        {
            //(v2.15.12.1)(PDV-619) Если это шаблон, то берем и его значения. Так как модификаторы в него одни и те же
            ITemplatedModifierParams template = null;
            if (isTemplate)
            {
                // Only template entries for a single product (no product group) that match this
                // modifier's product are considered; if none match, the modifier's own values are
                // used.
                template = templatedParams.Where(w => w.Product != null && w.ProductGroup == null
                && w.Product.Id == simpleModifier.Product.Id).FirstOrDefault();
            }

            ProductId = simpleModifier.Product.Id;
            DefaultAmount = isTemplate && template != null ? template.DefaultAmount : simpleModifier.DefaultAmount;
            // A null template minimum or maximum falls back to the modifier's own value instead of
            // overriding it.
            MinimumAmount = isTemplate && template != null ? template.MinimumAmount == null ? simpleModifier.MinimumAmount : (int)template.MinimumAmount : simpleModifier.MinimumAmount;
            MaximumAmount = isTemplate && template != null ? template.MaximumAmount == null ? simpleModifier.MaximumAmount : (int)template.MaximumAmount : simpleModifier.MaximumAmount;

            // Without hub settings, IsHidden stays false and MenuIndex stays 0.
            if (simpleModifierLanviLor != null)
            {
                IsHidden = simpleModifierLanviLor.IsHidden;

                //(v2.15.12.1)(PDV-619) Значения модификаторов можно менять. Но на границах еще нужно проверить
                //проверка приведена на примере, разметки этих данных на front, так как там мы берем значения напрямую из модификаторов,
                //так же по разметке в шаблоне, они должны оставаться одними и теми же в ходе изменения 

                if (MinimumAmount < simpleModifierLanviLor.Min && simpleModifierLanviLor.Min <= MaximumAmount)
                    MinimumAmount = simpleModifierLanviLor.Min;

                // The hub maximum may only lower the maximum, and never below the current minimum;
                // for example, with min 1 and max 5, a hub max of 3 gives max 3, while a hub max
                // of 0 is ignored.
                if (MinimumAmount <= simpleModifierLanviLor.Max && MaximumAmount > simpleModifierLanviLor.Max)
                    MaximumAmount = simpleModifierLanviLor.Max;

                // The hub default is taken only if it falls within the limits already adjusted
                // above; for example, with limits 1..3, a hub default of 4 keeps the previous
                // default. The previous default itself is not clamped.
                if (MinimumAmount <= simpleModifierLanviLor.DefaultAmount && simpleModifierLanviLor.DefaultAmount <= MaximumAmount)
                    DefaultAmount = simpleModifierLanviLor.DefaultAmount;

                // The sort position comes only from the hub; it is not read from the template or
                // the modifier.
                MenuIndex = simpleModifierLanviLor.Order;
            }

            // The free amount comes from the template or the modifier only; hub settings never
            // change it.
            FreeOfChargeAmount = isTemplate && template != null ? template.FreeOfChargeAmount : simpleModifier.FreeOfChargeAmount;
        }

        /// <summary>
        /// IsHidden, MenuIndex, flags and tags do not take part in equality, so a change to only
        /// those fields is not seen as a difference.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return false;
                }

                var objToCompare = obj as MenuSimpleModifier;
                if (objToCompare == null)
                {
                    return false;
                }

                return this.ProductId == objToCompare.ProductId &&
                    this.MinimumAmount == objToCompare.MinimumAmount &&
                    this.MaximumAmount == objToCompare.MaximumAmount &&
                    this.DefaultAmount == objToCompare.DefaultAmount &&
                    this.FreeOfChargeAmount == objToCompare.FreeOfChargeAmount;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// A child modifier within a group modifier, holding the same amount limits as a simple
    /// modifier but given directly or taken from a templated child.
    /// </summary>
    public class MenuChildModifier
    {
        /// <summary>
        /// ID модификатора как продукта.
        /// </summary>
        [JsonProperty("productId")]
        public Guid ProductId { get; set; }
        /// <summary>
        /// Количество по умолчанию, def.
        /// </summary>
        [JsonProperty("defaultAmount")]
        public int DefaultAmount { get; set; }

        /// <summary>
        /// Если TRUE, то модификатор для отображения
        /// на стороне клиента не нужен.
        /// </summary>
        [JsonProperty("isHidden")]
        public bool IsHidden { get; set; }

        /// <summary>
        /// Минимальное количество.
        /// </summary>    
        [JsonProperty("minimumAmount")]
        public int MinimumAmount { get; set; }

        /// <summary>
        /// Максимальное количество.
        /// </summary>
        [JsonProperty("maximumAmount")]
        public int MaximumAmount { get; set; }

        /// <summary>
        /// Количество, которое идёт бесплатно.
        /// </summary>
        [JsonProperty("freeOfChargeAmount")]
        public int FreeOfChargeAmount { get; set; }

        /// <summary>
        /// Позиция в списке, используется для сортировки.
        /// </summary>
        [JsonProperty("menuIndex")]
        public int MenuIndex { get; set; }

        /// <summary>
        /// Флаги, установленные для продукта.
        /// </summary>
        [JsonProperty("behaviorFlags")]
        public List<DishBehaviorFlag> BehaviorFlags { get; set; } = new List<DishBehaviorFlag>();

        /// <summary>
        /// Тэг
        /// </summary>
        [JsonProperty("tags")]
        public List<Tag> Tags { get; set; } = new List<Tag>();

        [JsonConstructor]
        public MenuChildModifier() { }

        /// <summary>
        /// Values are stored as passed, with no check that minimum ≤ default ≤ maximum.
        /// </summary>
        public MenuChildModifier(Guid productId, int defaultAmount, bool isHidden, int minimumAmount, int maximumAmount,
            int freeOfChargeAmount, int menuIndex)
        {
            ProductId = productId;
            DefaultAmount = defaultAmount;
            IsHidden = isHidden;
            MinimumAmount = minimumAmount;
            MaximumAmount = maximumAmount;
            FreeOfChargeAmount = freeOfChargeAmount;
            MenuIndex = menuIndex;
        }

        /// <summary>
        /// The template's Order becomes MenuIndex.
        /// </summary>
        public MenuChildModifier(TemplatedChildModifier childModifier)
        {
            ProductId = childModifier.ProductId;
            DefaultAmount = childModifier.DefaultAmount;
            IsHidden = childModifier.IsHidden;
            MinimumAmount = childModifier.MinimumAmount;
            MaximumAmount = childModifier.MaximumAmount;
            FreeOfChargeAmount = childModifier.FreeOfChargeAmount;
            MenuIndex = childModifier.Order;
        }

        /// <summary>
        /// As with MenuSimpleModifier, only the product id and the amounts are compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return false;
                }

                var objToCompare = obj as MenuChildModifier;
                if (objToCompare == null)
                {
                    return false;
                }

                return this.ProductId == objToCompare.ProductId &&
                    this.MinimumAmount == objToCompare.MinimumAmount &&
                    this.MaximumAmount == objToCompare.MaximumAmount &&
                    this.DefaultAmount == objToCompare.DefaultAmount &&
                    this.FreeOfChargeAmount == objToCompare.FreeOfChargeAmount;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
