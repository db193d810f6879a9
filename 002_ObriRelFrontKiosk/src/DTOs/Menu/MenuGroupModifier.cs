/*
 * Builds the JSON description of one modifier group for the kiosk menu from one of three sources:
 * an SDK modifier group info, a product (giving a group named after nothing but that product's
 * id), or an SDK group modifier merged with external kiosk menu settings and optional templated
 * parameters. The constructors and both AddSimpleModifierToGroup overloads write into static
 * SSTMenu collections shared by the whole menu build, and the main constructor reads
 * SSTMenu.AllProductsIds to decide which children survive. Simple-modifier groups start with an
 * empty Items list, are filled through AddSimpleModifierToGroup, and are then finished by
 * AddProductStructureProperties or by AddPropertiesForSdkSimpleModifierGroup plus
 * SetFreeOfChargeAmountForSimpleModifierGroup, which read the items already added.
 */
using Get.KioskData.Enums;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.Converters;
using ObriRel.Front.Kiosk.Services;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObriRel.Front.Kiosk.DTOs.Menu
{
    public class MenuGroupModifier
    {
		[JsonProperty("groupId")]
		public Guid GroupId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonConverter(typeof(TranslationsConverter))]
        [JsonProperty("nameTranslations")]
        public Dictionary<string, string> NameTranslations { get; set; }

        [JsonProperty("items")]
        public List<MenuChildModifier> Items { get; set; }

        [JsonProperty("isHidden")]
        public bool IsHidden { get; set; }

        [JsonProperty("minimumAmount")]
        public int MinimumAmount { get; set; }

        [JsonProperty("maximumAmount")]
        public int MaximumAmount { get; set; }

        [JsonProperty("freeOfChargeAmount")]
        public int FreeOfChargeAmount { get; set; }

        [JsonProperty("menuIndex")]
        public int MenuIndex { get; set; }

        [JsonProperty("hideImage")]
        public bool HideImage { get; set; }

        [JsonProperty("addingType")]
        public GroupModifierAddingType AddingType { get; set; }

        [JsonProperty("visualType")]
        public GroupModifierVisualType VisualType { get; set; }

        /// <summary>
        /// The JSON key differs from the property name, so renaming either side alone changes the
        /// serialized output.
        /// </summary>
        [JsonProperty("isGroupModifierFromSimpleModifier")]
        public bool IsSimpleModifierGroup { get; set; }

        public MenuGroupModifier() { }

        /// <summary>
        /// Id.Value throws if the info carries no id; the new group id is registered in
        /// SSTMenu.SimpleModifierGroupIds so later steps can treat it as a simple-modifier group.
        /// </summary>
        public MenuGroupModifier(ModifierGroupInfo modifierGroupInfo)
        {
            GroupId = modifierGroupInfo.Id.Value;
            Name = modifierGroupInfo.Name;
            NameTranslations = modifierGroupInfo.NameTranslations;
            AddingType = GroupModifierAddingType.Append;
            VisualType = GroupModifierVisualType.Traditional;
            Items = new List<MenuChildModifier>();

            FreeOfChargeAmount = 0;
            IsSimpleModifierGroup = true;
            SSTMenu.SimpleModifierGroupIds.Add(GroupId);
        }

        /// <summary>
        /// Uses the product's own id as the group id; when no languages are configured
        /// NameTranslations stays null, otherwise every non-default language gets the same text
        /// keyed by its locale, and ToDictionary throws if two such languages share a locale.
        /// </summary>
        public MenuGroupModifier(IProduct product)
        {
            GroupId = product.Id;

            Name = "Дополнительно";
            if(ConfigStorage.LanguagesFromConfig.Count > 0)
            {
				NameTranslations = ConfigStorage.LanguagesFromConfig
					.Where(l => !string.Equals(l.Id, ConfigStorage.DefaultLanguageId, StringComparison.InvariantCultureIgnoreCase))
					.ToDictionary(k => k.Locale, v => "Additional");
			}
            AddingType = GroupModifierAddingType.Append;
            VisualType = GroupModifierVisualType.Traditional;
            Items = new List<MenuChildModifier>();

            FreeOfChargeAmount = 0;
            IsSimpleModifierGroup = true;
            SSTMenu.SimpleModifierGroupIds.Add(GroupId);
        }

        public MenuGroupModifier(IGroupModifier groupModifier, ProductLanviLor productLanviLor = null, 
            ExternalMenuSettings lanviLorMenu = null, bool isTemplate = false,
            IReadOnlyList<ITemplatedModifierParams> templatedParams = null)
        {
            try
            {
                // Picks the group-level template entry (no product, same product group); when
                // isTemplate is true templatedParams must not be null, since Where on null throws.
                ITemplatedModifierParams templatedParam = isTemplate
                    ? templatedParams.Where(w => w.Product == null && w.ProductGroup != null && w.ProductGroup.Id == groupModifier.ProductGroup.Id).FirstOrDefault()
                    : null;
                List<TemplatedChildModifier> itemModifiers = new List<TemplatedChildModifier>();
                ModifierGroupInfo groupModifierLanviLorInfo = lanviLorMenu?.ModifierGroups?.FirstOrDefault(g => g.Id == groupModifier.ProductGroup.Id);
                Get.KioskData.Menu.ModifierGroup productStructureModifierGroup = productLanviLor?.ProductStructure?.ModifierGroups?
                    .FirstOrDefault(x => x.Id == groupModifierLanviLorInfo?.Id);
                // Template limits apply only when set: a template MinimumAmount of null with an
                // SDK minimum of 1 gives 1.
                MinimumAmount = isTemplate && templatedParam != null ? templatedParam.MinimumAmount ?? groupModifier.MinimumAmount : groupModifier.MinimumAmount;
                MaximumAmount = isTemplate && templatedParam != null ? templatedParam.MaximumAmount ?? groupModifier.MaximumAmount : groupModifier.MaximumAmount;
                if (productStructureModifierGroup != null)
                {
                    IsHidden = productStructureModifierGroup.IsHidden;
                    // The structure minimum is raised to only while it still fits under the
                    // maximum: min 0, structure Min 2, max 3 gives 2, but with max 1 the minimum
                    // stays 0.
                    if (MinimumAmount < productStructureModifierGroup.Min &&
                        productStructureModifierGroup.Min <= MaximumAmount)
                    {
                        MinimumAmount = productStructureModifierGroup.Min;
                    }
                    // A structure Max of 0 means no cap; otherwise it can only lower the maximum,
                    // e.g. max 5 with structure Max 3 gives 3.
                    if (productStructureModifierGroup.Max > 0 && MaximumAmount > productStructureModifierGroup.Max)
                    {
                        MaximumAmount = productStructureModifierGroup.Max;
                    }
                    Name = groupModifierLanviLorInfo.Name;
                    MenuIndex = productStructureModifierGroup.Order;
                    HideImage = productStructureModifierGroup.HideImages;
                    NameTranslations = groupModifierLanviLorInfo.NameTranslations;
                    // Adding and visual types come from the external group type when one with the
                    // matching id exists; any other case falls back to Append and Traditional.
                    if (groupModifierLanviLorInfo?.ModifierGroupTypeId != null &&
                        lanviLorMenu.ModifierGroupTypes != null &&
                        lanviLorMenu.ModifierGroupTypes.Any(x => x.Id == groupModifierLanviLorInfo.ModifierGroupTypeId))
                    {
                        ModifierGroupType modifierGroupType = lanviLorMenu.ModifierGroupTypes
                            .First(x => x.Id == groupModifierLanviLorInfo.ModifierGroupTypeId);
                        AddingType = modifierGroupType.AddingType;
                        VisualType = modifierGroupType.VisualType;
                    }
                    else
                    {
                        AddingType = GroupModifierAddingType.Append;
                        VisualType = GroupModifierVisualType.Traditional;
                    }
                }
                else
                {
                    // Without an external structure group only the name is set, so IsHidden,
                    // MenuIndex, HideImage and the two type fields keep their default values.
                    Name = groupModifier.ProductGroup.Name;
                }

                //шаблонные модификаторы
                if (isTemplate)
                {
                    // Product-level entries for this group are the per-child overrides.
                    // Template entries are kept only for products the kiosk menu contains.
                    var templatedModifiers = templatedParams
                        .Where(w => w.Product != null && w.ProductGroup != null && w.ProductGroup.Id == groupModifier.ProductGroup.Id)
                        .Where(m => SSTMenu.AllProductsIds.Contains(m.Product.Id))
                        .ToList();

                    // Fallback display order starts at 20 and advances only when a child has no
                    // external order, because the right side of ?? is evaluated only then.
                    int menuAdditionalIndex = 20;
                    foreach (var modifier in templatedModifiers)
                    {
                        // A product-level template entry is used only if the SDK group really
                        // contains that product as a child and the external structure lists it
                        // too.
                        var itemModifier = groupModifier.Items.FirstOrDefault(w => w.Product.Id == modifier.Product.Id);
                        if (itemModifier != null)
                        {
                            ModifierProduct modifierLanviLor = productStructureModifierGroup?.ModifierProducts?
                                .FirstOrDefault(x => x.ModifierId == itemModifier.Product.Id);
                            if (modifierLanviLor != null)
                            {
                                // The last argument is 0 when there is no structure group or its
                                // children carry their own min/max, and the group's MaximumAmount
                                // otherwise.
                                itemModifiers.Add(new TemplatedChildModifier(itemModifier, modifierLanviLor?.Order ?? menuAdditionalIndex++, isTemplate, modifier, 
                                    modifierLanviLor, productStructureModifierGroup != null ? (productStructureModifierGroup.ChildModifiersHaveMinMaxRestrictions ? 0 : MaximumAmount) : 0));
                            }
                        }
                    }
                }

                // Second pass adds the remaining SDK children; a child already produced by the
                // template pass is skipped, so template entries win, and children with
                // MaximumAmount 0 or absent from AllProductsIds are left out.
                int menuIndex = 20;
                foreach (IChildModifier modifier in groupModifier.Items)
                {
                    ModifierProduct modifierLanviLor = productStructureModifierGroup?.ModifierProducts?
                        .FirstOrDefault(x => x.ModifierId == modifier.Product.Id);
                    if (modifier.MaximumAmount > 0 && 
                        !itemModifiers.Any(a => a.ProductId == modifier.Product.Id) &&
                        SSTMenu.AllProductsIds.Contains(modifier.Product.Id))
                    {
                        itemModifiers.Add(new TemplatedChildModifier(modifier, modifierLanviLor?.Order ?? menuIndex++, false, null, modifierLanviLor,
                            productStructureModifierGroup != null ? (productStructureModifierGroup.ChildModifiersHaveMinMaxRestrictions ? 0 : MaximumAmount) : 0));
                    }
                }

                // Unlike the min/max limits, the template free amount is taken as is, without
                // falling back to the SDK value.
                FreeOfChargeAmount = isTemplate && templatedParam != null ? templatedParam.FreeOfChargeAmount : groupModifier.FreeOfChargeAmount;
                GroupId = groupModifier.ProductGroup.Id;
                // Children whose resulting maximum is 0 are dropped here, and only the kept ids
                // are added to SSTMenu.TargetModifiersIds.
                Items = itemModifiers.Where(w => w.MaximumAmount > 0).Select(i => new MenuChildModifier(i)).ToList();
                var targetModifierIds = Items.Select(i => i.ProductId).ToList();
                SSTMenu.TargetModifiersIds.AddRange(targetModifierIds);
            }
            catch (Exception ex)
            {
                // Logs the failing group id with the exception and rethrows, so the caller still
                // receives the original exception; the null-conditional chain keeps the logging
                // itself from throwing on a null argument.
                PluginContext.Log.Warn($"MenuGroupModifier: {groupModifier?.ProductGroup?.Id}.\n{ex}");
                throw;
            }
        }

		/// <summary>
		/// Adds a child built only from SDK data, always visible; Items must already exist, which
		/// the argument-taking constructors ensure and the parameterless one does not.
		/// </summary>
		public MenuChildModifier AddSimpleModifierToGroup(ISimpleModifier simpleModifierSdk)
        {
            MenuChildModifier simpleModifier = new MenuChildModifier(
                simpleModifierSdk.Product.Id,
                simpleModifierSdk.DefaultAmount,
                false,
                simpleModifierSdk.MinimumAmount,
                simpleModifierSdk.MaximumAmount,
                simpleModifierSdk.FreeOfChargeAmount,
                simpleModifierSdk.MenuIndex);
            Items.Add(simpleModifier);
            SSTMenu.TargetModifiersIds.Add(simpleModifierSdk.Product.Id);
            return simpleModifier;
        }

        public MenuChildModifier AddSimpleModifierToGroup(ISimpleModifier simpleModifierSdk, Get.KioskData.Menu.ModifierProduct simpleModifierLanviLor, 
            bool childModifiersHaveMinMaxRestrictions)
        {
            // When children carry their own restrictions the external child min/max are used,
            // otherwise the child inherits the group's limits.
            int simpleModifierMinimumAmount = childModifiersHaveMinMaxRestrictions ? simpleModifierLanviLor.Min : MinimumAmount;
            int simpleModifierMaximumAmount = childModifiersHaveMinMaxRestrictions ? simpleModifierLanviLor.Max : MaximumAmount;
            // The default amount is the larger of the two sources: external 0 and SDK 1 gives 1.
            MenuChildModifier simpleModifier = new MenuChildModifier(
                simpleModifierSdk.Product.Id,
                simpleModifierLanviLor.DefaultAmount < simpleModifierSdk.DefaultAmount ? simpleModifierSdk.DefaultAmount : simpleModifierLanviLor.DefaultAmount,
                simpleModifierLanviLor.IsHidden,
                simpleModifierMinimumAmount,
                simpleModifierMaximumAmount,
                simpleModifierSdk.FreeOfChargeAmount,
                simpleModifierLanviLor.Order);
            Items.Add(simpleModifier);
            SSTMenu.TargetModifiersIds.Add(simpleModifierSdk.Product.Id);
            return simpleModifier;
        }

        /// <summary>
        /// Overwrites min and max unconditionally, unlike the main constructor, which only narrows
        /// them.
        /// </summary>
        public void AddProductStructureProperties(Get.KioskData.Menu.ModifierGroup productStructureModifierGroup)
        {
            MinimumAmount = productStructureModifierGroup.Min;
            MaximumAmount = productStructureModifierGroup.Max;
            IsHidden = productStructureModifierGroup.IsHidden;
            MenuIndex = productStructureModifierGroup.Order;
            HideImage = productStructureModifierGroup.HideImages;
        }

        /// <summary>
        /// Group limits are the sums of the child limits, e.g. children with maximums 1 and 2 give
        /// 3, so all children must be added before this call; MenuIndex receives the passed value
        /// itself.
        /// </summary>
        public void AddPropertiesForSdkSimpleModifierGroup(int currentMaxMenuIndex)
        {
            MinimumAmount = Items.Sum(i => i.MinimumAmount);
            MaximumAmount = Items.Sum(i => i.MaximumAmount);
            IsHidden = false;
            MenuIndex = currentMaxMenuIndex++;
            HideImage = false;
        }

        /// <summary>
        /// Takes the largest child free amount, e.g. 0, 2 and 1 give 2; with no items the previous
        /// value is kept.
        /// </summary>
        public void SetFreeOfChargeAmountForSimpleModifierGroup()
        {
            if(Items.Count > 0)
            { 
                FreeOfChargeAmount = Items.Max(i => i.FreeOfChargeAmount);
            }
        }

        /// <summary>
        /// Items is compared by reference, so two groups with equal but separate item lists are not
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return false;
                }
                MenuGroupModifier modifier = obj as MenuGroupModifier;
                if (modifier == null)
                {
                    return false;
                }
                return GroupId == modifier.GroupId && MinimumAmount == modifier.MinimumAmount
                    && MaximumAmount == modifier.MaximumAmount && Name == modifier.Name
                    && FreeOfChargeAmount == modifier.FreeOfChargeAmount && Items == modifier.Items;
            }
            catch (Exception)
            {
                // Any exception during comparison is reported as inequality rather than
                // propagated.
                return false;
            }
        }
	}
}
