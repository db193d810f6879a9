/*
 * Builds the kiosk's JSON description of one dish: its id, related goods, behavior flags, display
 * type and the modifier groups a customer can choose from. The main constructor loads the product
 * through the Resto.Front.Api plugin context and merges it with the LanviLor menu settings in
 * stages. First come the LanviLor simple-modifier groups, then the SDK simple modifiers, then the
 * SDK group modifiers, and for templated products the common and splittable modifiers of the
 * template. Each stage logs under its own marker, so a failing stage keeps what earlier stages
 * built, and SSTMenu's id sets decide which related products and simple modifiers are shown.
 */
using Get.KioskData.Enums;
using ObriRel.Front.Kiosk.DTO;
using ObriRel.Front.Kiosk.Helpers;
using ObriRel.Front.Kiosk.Services;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using System;
using System.Collections.Generic;
using System.Linq;
using Get.KioskData.Menu;
using ProductType = Resto.Front.Api.Data.Assortment.ProductType;

namespace ObriRel.Front.Kiosk.DTOs.Menu
{
    public class MenuDish
    {
        /// <summary>
        /// Product id. The constructor also uses it to look up both the SDK product and the
        /// matching LanviLor entry.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Starts empty and is replaced only when the product or its containing LanviLor group has
        /// related products.
        /// </summary>
        [JsonProperty("relatedGoods")] 
        public List<RelatedGood> RelatedGoods{ get; set; } = new List<RelatedGood>();
        
        /// <summary>
        /// Has no initializer, so it stays null after the parameterless constructor. The main
        /// constructor stores the passed list without copying it.
        /// </summary>
        [JsonProperty("comboSpecification")] 
        public List<Guid> ComboSpecification { get; set; }

        /// <summary>
        /// A public field rather than a property, which Newtonsoft.Json still serializes. The main
        /// constructor replaces this initial list before adding any groups.
        /// </summary>
        [JsonProperty("groupModifiers")] 
        public List<MenuGroupModifier> GroupModifiers = new List<MenuGroupModifier>();

        /// <summary>
        /// The main constructor leaves this list empty. Simple modifiers are placed inside entries
        /// of GroupModifiers instead.
        /// </summary>
        [JsonProperty("simpleModifiers")] 
        public List<MenuSimpleModifier> SimpleModifiers = new List<MenuSimpleModifier>();
        
        /// <summary>
        /// Never null after the main constructor, because a null argument is replaced with an empty
        /// list.
        /// </summary>
        [JsonProperty("behaviorFlags")] 
        public List<DishBehaviorFlag> BehaviorFlags { get; set; } = new List<DishBehaviorFlag>();

        [JsonProperty("tags")] 
        public List<Tag> Tags { get; set; } = new List<Tag>();
        
        /// <summary>
        /// Nullable for the parameterless path. The main constructor sets a non-null value once it
        /// gets past the LanviLor lookup.
        /// </summary>
        [JsonProperty("modifiersDisplayType")] 
        public ModifiersDisplayType? ModifiersDisplayType { get; set; }
        
        /// <summary>
        /// Get-only, so it can be set only inside a constructor. It is true when the group-modifier
        /// stage fails or the whole constructor throws, and JsonIgnore keeps it out of the output.
        /// </summary>
        [JsonIgnore]
        public bool IsBug { get; }

        /// <summary>
        /// Newtonsoft.Json uses this public parameterless constructor when deserializing, which
        /// keeps the list initializers in place.
        /// </summary>
        public MenuDish()
        {
        }
        
        /// <summary>
        /// The id must resolve to an SDK product and lanviLorMenu must be non-null. Its Products
        /// and ModifierGroups are dereferenced directly, so a null menu throws, the outer catch
        /// handles it, and the dish is marked IsBug.
        /// </summary>
        public MenuDish(Guid id, List<Guid> comboSpecification, ExternalMenuSettings lanviLorMenu, List<DishBehaviorFlag> behaviorFlags = null)
        {
            // Declared outside the try so the outer catch can still log the product name and the
            // LanviLor entry when a later step throws.
            IProduct product = null;
            ProductLanviLor productLanviLor = null;
            try
            {
                // Stored before the product lookup, so the combo ids survive even when a later
                // step throws.
                ComboSpecification = comboSpecification;
                // The product is used later without a null check, so a lookup that returns null or
                // throws ends in the outer catch.
                product = Resto.Front.Api.PluginContext.Operations.GetProductById(id);
                Id = id;

                // Null when LanviLor has no entry for this id. Many later branches switch between
                // LanviLor-driven and SDK-only behavior on this null.
                productLanviLor = lanviLorMenu.Products.FirstOrDefault(x => x.Id == id);
                // Serializes as an empty array instead of null when the caller passes no flags.
                BehaviorFlags = behaviorFlags ?? new List<DishBehaviorFlag>();

                // When LanviLor has no display type, the enum's default value is sent rather than
                // null.
                ModifiersDisplayType = productLanviLor?.ProductStructure?.ModifiersDisplayType ?? default(Get.KioskData.Enums.ModifiersDisplayType);

                // Uses LastOrDefault, so when several LanviLor groups with related products list
                // this product, the last one in menu order wins.
                var containingGroup = lanviLorMenu?.Groups?.LastOrDefault(group =>
                    group.RelatedProducts != null &&
                    group.RelatedProducts.Any() &&
                    group.GroupStructure != null &&
                    group.GroupStructure.ProductsInGroup.Any(prod => prod.ProductId == product.Id));

                // The `??` falls back only on null. If the product's own list exists but is empty,
                // the group's list is not used and RelatedGoods stays empty.
                var relatedProducts = productLanviLor?.RelatedProducts ?? containingGroup?.RelatedProducts;
                if (relatedProducts != null && relatedProducts.Count > 0)
                {
                    // Each related good takes its position in the source list as its index. Its
                    // product ids are kept only if they appear in both SSTMenu.TargetDishesIds and
                    // SSTMenu.AllProductsIds, and a null Products list passes on as null.
                    RelatedGoods = relatedProducts.Select((relatedProductInfo, index) => new RelatedGood(
                        index,
                        false,
                        relatedProductInfo.Name,
                        relatedProductInfo.NameTranslations,
                        relatedProductInfo.Products?.Where(id => SSTMenu.TargetDishesIds.Contains(id) && SSTMenu.AllProductsIds.Contains(id)).ToList()))
                        .ToList();

                    // Only the first related good is flagged as basket-related. Every other entry
                    // was created with false.
                    RelatedGoods[0].BasketRelated = true;
                }

                // Set before each step so the log line names the step that threw.
                var metadataString = string.Empty;
                // Holds the single SDK-only group for simple modifiers. It is created at most
                // once, because each later creation point checks it for null first.
                var simpleModifierVirtualGroup = (MenuGroupModifier)null;

                //Ищем простые модификаторы в структуре продукта (из LanviLor)
                //Если в LanviLor нет информации об простом модификаторе,
                //или он не является простым модификатором,
                //смотрим в SDK иерархию продуктов 
                var simpleGroupStructureIds = lanviLorMenu.ModifierGroups
                    .Where(groupInfo =>
                        productLanviLor != null &&
                        productLanviLor.ProductStructure != null &&
                        productLanviLor.ProductStructure.ModifierGroups.Any(g => groupInfo.Id == g.Id) &&
                        groupInfo.IsSimpleModifiersGroup)
                    .ToList();
                // Replaces the initial list, so LanviLor simple-modifier groups always come first in
                // GroupModifiers.
                GroupModifiers = simpleGroupStructureIds.Select(g => new MenuGroupModifier(g)).ToList();

                // A failure in this stage is only logged and does not set IsBug, so the
                // group-modifier stage still runs.
                try
                {
                    metadataString = "simpleModifs";
                    // Prices are taken with the plugin's price category, the same one used by
                    // every other modifier lookup here.
                    var simpleModifs = product.GetSimpleModifiers(FenvoDexPlugin.PriceCategory);
                    metadataString = "simpleModifsWhere1";
                    // Keeps only products of Modifier type that can be chosen at least once
                    // (MaximumAmount above 0).
                    var simpleModifsWhere1 = simpleModifs.Where(m =>
                        m.Product.Type == ProductType.Modifier && m.MaximumAmount > 0);
                    metadataString = "simpleModifsWhere2";
                    // Drops modifiers whose product is not in SSTMenu.AllProductsIds.
                    var simpleModifsWhere2 =
                        simpleModifsWhere1.Where(m => SSTMenu.AllProductsIds.Contains(m.Product.Id));
                    metadataString = "SimpleModifiers";
                    var simpleModifiers = simpleModifsWhere2.ToList();
                    // The SDK-only virtual group is created only when LanviLor knows nothing about
                    // the product. Otherwise the simple modifiers are attached to the LanviLor
                    // groups below.
                    if (productLanviLor == null && simpleModifiers.Any())
                    {
                        simpleModifierVirtualGroup = new MenuGroupModifier(product);
                        GroupModifiers.Add(simpleModifierVirtualGroup);
                        simpleModifiers.ForEach(sm => simpleModifierVirtualGroup.AddSimpleModifierToGroup(sm));
                    }

                    // At this point GroupModifiers holds the LanviLor simple groups plus the
                    // virtual group, if one was created. Only groups whose id appears in the
                    // product's LanviLor structure pass the check below.
                    foreach (var simpleModifiersGroup in GroupModifiers)
                    {
                        var productSimpleModifierGroup = productLanviLor?.ProductStructure?.ModifierGroups?.FirstOrDefault(x =>
                            x.Id == simpleModifiersGroup.GroupId);

                        // A simple modifier is attached to a LanviLor group only when that group
                        // lists it in ModifierProducts.
                        if (productSimpleModifierGroup?.ModifierProducts != null && productSimpleModifierGroup.ModifierProducts.Count > 0) //Информация в LanviLor о простом модификаторе
                        {
                            // Copies the LanviLor group settings onto the group before its items
                            // are added.
                            simpleModifiersGroup.AddProductStructureProperties(productSimpleModifierGroup);
                            // Each matching modifier is added with its own LanviLor entry and the
                            // group's min/max restriction flag. When LanviLor knows the product, a
                            // simple modifier that no LanviLor group lists is left out.
                            simpleModifiers.Where(sm => productSimpleModifierGroup.ModifierProducts.Any(gsm => gsm.ModifierId == sm.Product.Id))
                                .ToList()
                                .ForEach(sm => simpleModifiersGroup.AddSimpleModifierToGroup(sm,
                                    productSimpleModifierGroup.ModifierProducts.First(gsm => gsm.ModifierId == sm.Product.Id),
                                    productSimpleModifierGroup.ChildModifiersHaveMinMaxRestrictions));
                        }
                    }
                }
                catch (Exception e)
                {
                    Resto.Front.Api.PluginContext.Log.Error($"SimpleModifiers construct error [{metadataString}]: {e}");
                }

                metadataString = string.Empty;
                // Unlike the simple-modifier stage, a failure here sets IsBug, but the template
                // stage below still runs.
                try
                {
                    metadataString = "groupModifiers";
                    var groupModifiers = product.GetGroupModifiers(FenvoDexPlugin.PriceCategory);

                    metadataString = "groupModifiers2";
                    var groupsToOutput = new List<IGroupModifier>();
                    // Iterates a snapshot array of the SDK group modifiers.
                    foreach (var groupModifier in groupModifiers.ToArray())
                    {
                        // Required groups (minimum above 0) are always shown. Optional groups are
                        // shown only when LanviLor knows the product and the group has a maximum
                        // above 0 and at least one item.
                        if (groupModifier.MinimumAmount > 0)
                        {
                            groupsToOutput.Add(groupModifier);
                        }
                        else if (productLanviLor != null)
                        {
                            // The marker includes the group's name and id, so a failing group can
                            // be identified in the log.
                            metadataString = $"isContains [{groupModifier.ProductGroup.Name} ('{groupModifier.ProductGroup.Id}')]";
                            // First check: at least one of the product's LanviLor modifier groups
                            // is a known non-simple LanviLor group.
                            if (productLanviLor.ProductStructure.ModifierGroups
                                .Any(x => lanviLorMenu.ModifierGroups
                                .Where(y => !y.IsSimpleModifiersGroup)
                                .FirstOrDefault(g => g.Id == x.Id) != null))
                            {
                                metadataString = $"isSuccessCondition [{groupModifier.ProductGroup.Name} ('{groupModifier.ProductGroup.Id}')]";
                                // Second check: one of those non-simple LanviLor groups has this
                                // SDK group's id. For example, an optional SDK group G with
                                // maximum 2 and three items is shown only if the product's
                                // LanviLor structure references a non-simple group whose id is G's
                                // id.
                                if (productLanviLor.ProductStructure.ModifierGroups.Where(x => x.Id.HasValue)
                                    .Any(x => lanviLorMenu.ModifierGroups.Where(a => !a.IsSimpleModifiersGroup).FirstOrDefault(g => x.Id == g.Id)?.Id == groupModifier.ProductGroup.Id &&
                                              groupModifier.MaximumAmount > 0 &&
                                              groupModifier.Items.Count > 0))
                                {
                                    groupsToOutput.Add(groupModifier);
                                }
                            }
                        }
                    }

                    // Falls back to the required groups only when nothing was selected.
                    if (!groupsToOutput.Any() && TryGetRequiredGroupModifiers(groupModifiers, out var requiredGroupModifiers))
                    {
                        groupsToOutput = requiredGroupModifiers.ToList();
                    }

                    metadataString = "GroupModifiers";
                    // Each group is wrapped with the LanviLor product and menu context and
                    // appended after the simple-modifier groups.
                    GroupModifiers.AddRange(groupsToOutput.Select(m => new MenuGroupModifier(m, productLanviLor, lanviLorMenu)).ToList());
                }
                catch (Exception e)
                {
                    Resto.Front.Api.PluginContext.Log.Error($"GroupModifiers construct error [{metadataString}]: {e}");
                    IsBug = true;
                }

                // Only templated products go through this stage. It has no catch of its own apart
                // from the per-item ones inside, so other failures here reach the outer catch and
                // mark IsBug.
                if (product.Template != null)
                {
                    // Per-template parameters. An entry with a null Product applies to a whole
                    // group, and an entry with a Product applies to a single modifier; both can
                    // override the SDK amounts below.
                    var productAssignedModifierParams = product.GetTemplatedModifiersParams();

                    var commonGroupModifiers = product.Template.GetCommonGroupModifiers(FenvoDexPlugin.PriceCategory);
                    if (commonGroupModifiers != null)
                    {
                        foreach (var commonGroupModifier in commonGroupModifiers)
                        {
                            // `&&` binds tighter than `||`. A group is added when it has a
                            // positive maximum and at least one item, or when it is required. For
                            // example, a group with minimum 1, maximum 0 and no items is still
                            // added.
                            if (commonGroupModifier.MaximumAmount > 0 && commonGroupModifier.Items.Count > 0 ||
                                commonGroupModifier.MinimumAmount > 0)
                            {
                                GroupModifiers.Add(new MenuGroupModifier(commonGroupModifier, productLanviLor, lanviLorMenu));
                            }
                        }

                        // Falls back only when GroupModifiers is still completely empty. These
                        // wrappers are built without LanviLor context.
                        if (!GroupModifiers.Any() && TryGetRequiredGroupModifiers(commonGroupModifiers,
                            out var requiredGroupModifiers))
                        {
                            GroupModifiers.AddRange(requiredGroupModifiers.Select(x => new MenuGroupModifier(x)));
                        }
                    }

                    // Template simple modifiers are filtered by SSTMenu.AllProductsIds, just like
                    // the SDK ones.
                    var commonSimpleModifiers = product.Template.GetCommonSimpleModifiers(FenvoDexPlugin.PriceCategory)
                        .Where(m => SSTMenu.AllProductsIds.Contains(m.Product.Id))
                        .ToList();
                    if (commonSimpleModifiers != null)
                    {
                        // Without a LanviLor entry, template simple modifiers go into the single
                        // virtual group, which is reused if the SDK stage already created it.
                        if (productLanviLor == null && commonSimpleModifiers.Any())
                        {
                            if (simpleModifierVirtualGroup == null)
                            {
                                simpleModifierVirtualGroup = new MenuGroupModifier(product);
                                GroupModifiers.Add(simpleModifierVirtualGroup);
                                commonSimpleModifiers.ForEach(sm => simpleModifierVirtualGroup.AddSimpleModifierToGroup(sm));
                            }
                            else
                            {
                                commonSimpleModifiers.ForEach(sm => simpleModifierVirtualGroup.AddSimpleModifierToGroup(sm));
                            }
                        }

                        // With a LanviLor entry, each modifier that can be chosen is attached only
                        // to LanviLor simple groups that list it.
                        foreach (var modifier in commonSimpleModifiers)
                        {
                            if (modifier.MaximumAmount > 0)
                            {
                                try
                                {
                                    foreach (var simpleModifiersGroup in GroupModifiers)
                                    {
                                        // The IsSimpleModifierGroup test inside the predicate
                                        // keeps non-simple groups from matching a LanviLor group
                                        // by id.
                                        var productSimpleModifierGroup = productLanviLor?.ProductStructure?.ModifierGroups?
                                            .FirstOrDefault(x =>
                                                simpleModifiersGroup.IsSimpleModifierGroup &&
                                                x.Id == simpleModifiersGroup.GroupId);

                                        if (productSimpleModifierGroup?.ModifierProducts != null && productSimpleModifierGroup.ModifierProducts.Count > 0)
                                        {
                                            simpleModifiersGroup.AddProductStructureProperties(productSimpleModifierGroup);
                                            // The modifier is added only to LanviLor groups that
                                            // list it. The surrounding catch only logs a
                                            // warning with the modifier's parent group, and the
                                            // rest of the dish is still built.
                                            if (productSimpleModifierGroup.ModifierProducts.Any(gsm => gsm.ModifierId == modifier.Product.Id))
                                                simpleModifiersGroup.AddSimpleModifierToGroup(modifier,
                                                    productSimpleModifierGroup.ModifierProducts.First(gsm => gsm.ModifierId == modifier.Product.Id),
                                                    productSimpleModifierGroup.ChildModifiersHaveMinMaxRestrictions);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    var productGroup = modifier.Product.TryGetParent();
                                    Resto.Front.Api.PluginContext.Log.Warn(
                                    $"Product {product.Name}({product.Id}). Simple modifier: {modifier.Product.Id} | {modifier.Product.Name} | {(productGroup == null ? "null" : $"{productGroup.Id} | {productGroup.Name}")}\n{e}");
                                }
                            }
                        }
                    }

                    // Splittable group modifiers of the template are checked one by one against
                    // LanviLor and the template parameters.
                    var splittableGroupModifiers = product.Template.GetSplittableGroupModifiers(FenvoDexPlugin.PriceCategory);
                    if (splittableGroupModifiers != null)
                    {
                        foreach (var modifier in splittableGroupModifiers)
                        {
                            try
                            {
                                // First throws when LanviLor has no group with this id. The catch
                                // logs a warning and skips only this group.
                                var lanviLorModifGroupInfo = lanviLorMenu.ModifierGroups.First(g => g.Id == modifier.ProductGroup.Id);
                                var productGroupModifier = productLanviLor?.ProductStructure?.ModifierGroups?.FirstOrDefault(x =>
                                    x.Id == lanviLorModifGroupInfo?.Id);

                                // Starts at 0, so a group with no usable maximum is skipped.
                                // Example: no LanviLor min/max and the template params give min 1
                                // and max 3, so the max is 3 and the group is added. If the params
                                // give min 0, the max stays 0 and the group is dropped. If LanviLor
                                // gives Max 2, the max is 2 whatever the params say.
                                int? modifierMaxAmount = 0;
                                // LanviLor amounts win unless both are 0 or there is no matching
                                // LanviLor group, in which case the template parameters or SDK
                                // amounts are used.
                                if (productGroupModifier == null ||
                                    productGroupModifier.Min == 0 && productGroupModifier.Max == 0)
                                {
                                    // Takes the group-level template minimum when one is set.
                                    // Otherwise it uses the SDK group's MinimumAmount.
                                    var smMinimumAmount = productAssignedModifierParams.Any(a =>
                                        a.Product == null && a.ProductGroup.Id == modifier.ProductGroup.Id &&
                                        a.MinimumAmount.HasValue)
                                        ? productAssignedModifierParams
                                            .Where(w => w.Product == null && w.ProductGroup.Id == modifier.ProductGroup.Id)
                                            .Select(s => s.MinimumAmount).FirstOrDefault()
                                        : modifier.MinimumAmount;
                                    if (smMinimumAmount != null && smMinimumAmount > 0)
                                    {
                                        // The maximum is read only when the minimum is above 0. A
                                        // group-level template maximum takes precedence over the
                                        // SDK maximum.
                                        modifierMaxAmount = productAssignedModifierParams.Any(a =>
                                            a.Product == null && a.ProductGroup.Id == modifier.ProductGroup.Id &&
                                            a.MaximumAmount.HasValue)
                                            ? productAssignedModifierParams
                                                .Where(w => w.Product == null && w.ProductGroup.Id == modifier.ProductGroup.Id)
                                                .Select(s => s.MaximumAmount).FirstOrDefault()
                                            : modifier.MaximumAmount;
                                    }
                                }
                                else
                                {
                                    modifierMaxAmount = productGroupModifier.Max;
                                }

                                // A null or zero maximum, or a group with no items, drops the
                                // group.
                                if (modifierMaxAmount != null && modifierMaxAmount > 0 &&
                                    modifier.Items.Count > 0)
                                {
                                    // The true flag and the template parameters are passed so the
                                    // wrapper can apply the same parameter overrides.
                                    GroupModifiers.Add(new MenuGroupModifier(modifier, productLanviLor, lanviLorMenu, true, productAssignedModifierParams));
                                }
                            }
                            catch (Exception e)
                            {
                                Resto.Front.Api.PluginContext.Log.Warn($"Product {product.Name}({product.Id}). Group modifier: {modifier.ProductGroup.Id} | {modifier.ProductGroup.Name}\n{e}");
                            }
                        }

                        // Same fallback as for the common groups: used only when no group of any
                        // kind was added.
                        if (!GroupModifiers.Any() && TryGetRequiredGroupModifiers(splittableGroupModifiers,
                                out var requiredGroupModifiers))
                        {
                            GroupModifiers.AddRange(requiredGroupModifiers.Select(x => new MenuGroupModifier(x)));
                        }
                    }

                    // Same filter as for the common simple modifiers.
                    var splittableSimpleModifiers = product.Template.GetSplittableSimpleModifiers(FenvoDexPlugin.PriceCategory)
                        .Where(m => SSTMenu.AllProductsIds.Contains(m.Product.Id))
                        .ToList();
                    if (splittableSimpleModifiers != null)
                    {
                        // Template splittable simple modifiers join the same virtual group when
                        // LanviLor has no entry for the product.
                        if (productLanviLor == null && splittableSimpleModifiers.Any())
                        {
                            if (simpleModifierVirtualGroup == null)
                            {
                                simpleModifierVirtualGroup = new MenuGroupModifier(product);
                                GroupModifiers.Add(simpleModifierVirtualGroup);
                                splittableSimpleModifiers.ForEach(sm => simpleModifierVirtualGroup.AddSimpleModifierToGroup(sm));
                            }
                            else
                            {
                                splittableSimpleModifiers.ForEach(sm => simpleModifierVirtualGroup.AddSimpleModifierToGroup(sm));
                            }
                        }

                        foreach (var modifier in splittableSimpleModifiers)
                        {
                            // A template parameter for this exact product, when it has a maximum,
                            // overrides the SDK maximum.
                            var modifierMaxAmount = productAssignedModifierParams.Any(a => a.Product != null && a.Product.Id == modifier.Product.Id &&
                                                                a.MaximumAmount.HasValue)
                                ? productAssignedModifierParams
                                    .Where(w => w.Product != null && w.Product.Id == modifier.Product.Id)
                                    .Select(s => s.MaximumAmount).FirstOrDefault()
                                : modifier.MaximumAmount;

                            // modifierMaxAmount is nullable, and a null maximum compares as not
                            // greater than 0, so the modifier is skipped.
                            if (modifierMaxAmount > 0)
                            {
                                foreach (var simpleModifiersGroup in GroupModifiers)
                                {
                                    var productSimpleModifierGroup = productLanviLor?.ProductStructure?.ModifierGroups?
                                        .FirstOrDefault(x =>
                                            simpleModifiersGroup.IsSimpleModifierGroup &&
                                            x.Id == simpleModifiersGroup.GroupId);

                                    if (productSimpleModifierGroup?.ModifierProducts != null && productSimpleModifierGroup.ModifierProducts.Count > 0)
                                    {
                                        simpleModifiersGroup.AddProductStructureProperties(productSimpleModifierGroup);
                                        // The modifier is added only to LanviLor groups that list
                                        // it. There is no local catch here, so any failure is
                                        // logged by the outer catch and marks the dish as IsBug.
                                        if (productSimpleModifierGroup.ModifierProducts.Any(gsm => gsm.ModifierId == modifier.Product.Id))
                                            simpleModifiersGroup.AddSimpleModifierToGroup(modifier,
                                                productSimpleModifierGroup.ModifierProducts.First(gsm => gsm.ModifierId == modifier.Product.Id),
                                                productSimpleModifierGroup.ChildModifiersHaveMinMaxRestrictions);
                                    }
                                }
                            }
                        }
                    }
                }

                // Runs after every group has been added. GroupModifiers contains at least the
                // virtual group here, so Max has an element, and the highest MenuIndex among all
                // groups is passed, the virtual group's own included.
                simpleModifierVirtualGroup?.AddPropertiesForSdkSimpleModifierGroup(GroupModifiers.Max(g => g.MenuIndex));

                // Runs last, once every simple group has all its items, so the free-of-charge
                // amount is set on the final contents.
                GroupModifiers.Where(g => g.IsSimpleModifierGroup).ToList().ForEach(gm => gm.SetFreeOfChargeAmountForSimpleModifierGroup());
            }
            catch (Exception e)
            {
                // Logs the ids, the combo ids and the serialized LanviLor entry, then marks the dish
                // as faulty. Whatever was built before the failure is kept.
                Resto.Front.Api.PluginContext.Log.Error($"MenuDish constructor error id: {id} name: {product?.Name} ComboSpecIds: [{string.Join(" ,", comboSpecification)}].\nLanviLorProduct: {JsonConvert.SerializeObject(productLanviLor)} ", e);
                // Marks the dish as faulty for any failure not caught by an inner handler.
                IsBug = true;
            }
        }

        /// <summary>
        /// Returns false only for null or empty input. Otherwise it returns true with the modifiers
        /// whose MinimumAmount is above 0, a list that may be empty. The exclusion list starts
        /// empty and nothing is added to it, so it removes no modifier.
        /// </summary>
        private bool TryGetRequiredSimpleModifiers(IEnumerable<ISimpleModifier> simpleModifiers,
            out List<ISimpleModifier> requiredSimpleModifiers)
        {
            requiredSimpleModifiers = null;
            if (simpleModifiers is null || !simpleModifiers.Any())
                return false;

            var groupSimpleModifiers = simpleModifiers?.Where(x => x.MinimumAmount > 0).ToList();
            if (groupSimpleModifiers is not null)
            {
                var defaultAmountSimpleModifiers = new List<ISimpleModifier>();
                requiredSimpleModifiers = groupSimpleModifiers.Where(x =>
                    x.MinimumAmount > 0
                    && defaultAmountSimpleModifiers.All(d => d.Product.Id != x.Product.Id))
                    .ToList();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only when at least one group has MinimumAmount above 0, and then yields
        /// exactly those groups. Null or empty input, or no required group, gives false and a null
        /// out value.
        /// </summary>
        private bool TryGetRequiredGroupModifiers(IReadOnlyList<IGroupModifier> groupModifiers,
            out IReadOnlyList<IGroupModifier> requiredGroupModifiers)
        {
            requiredGroupModifiers = null;
            if (groupModifiers is null || !groupModifiers.Any())
                return false;

            var modifiers = groupModifiers?.Where(x => x.MinimumAmount > 0).ToList();
            if (modifiers is not null && modifiers.Any())
            {
                requiredGroupModifiers = modifiers;
                return true;
            }


            return false;
        }

        /// <summary>
        /// Picks child modifiers and amounts until the group minimum is met, counting default
        /// amounts first. Example: the group minimum is 3, A has DefaultAmount 1 and MaximumAmount
        /// 0, B has minimum 2, and C has minimum 0, both with a positive maximum. The first loop
        /// gives a total of 1 with (A,1), then B adds 2 for a total of 3 and the loop stops, so the
        /// result is (A,1),(B,2).
        /// </summary>
        private List<(IChildModifier, int)> GetRequiredChildModifiers(ObriRel.Front.Kiosk.DTO.RequiredGroupModifier groupModifier)
        {
            var childModifiers = new List<(IChildModifier, int)>();

            var realMinimumAmount = 0;

            var autoAddedModifiers = groupModifier.Items.Where(x => x.DefaultAmount > 0);
            if (autoAddedModifiers.Any())
            {
                foreach (var autoAddedModifier in autoAddedModifiers.Where(x => x.DefaultAmount > 0))
                {
                    realMinimumAmount += autoAddedModifier.DefaultAmount;
                    childModifiers.Add((autoAddedModifier, autoAddedModifier.DefaultAmount));
                }
            }

            // The second pass runs only when the default amounts do not reach the group minimum.
            if (realMinimumAmount < groupModifier.MinimumAmount)
            {
                foreach (var childModifier in groupModifier.Items.Where(x => x.MaximumAmount > 0))
                {
                    // A child with no minimum of its own counts as 1.
                    var requiredAmount = childModifier.MinimumAmount > 0 ? childModifier.MinimumAmount : 1;

                    realMinimumAmount += requiredAmount;
                    childModifiers.Add((childModifier, requiredAmount));

                    // Stops as soon as the total reaches the minimum, so the total can overshoot
                    // when the last child's minimum is large.
                    if (realMinimumAmount >= groupModifier.MinimumAmount)
                        break;
                }
            }

            return childModifiers;
        }

        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                    return false;

                if (!(obj is MenuDish))
                    return false;

                // Ids are compared by value, but GroupModifiers is compared by reference, so two
                // dishes are equal only when they share the same list instance.
                return (this.Id == (obj as MenuDish)?.Id) && 
                    this.GroupModifiers == (obj as MenuDish)?.GroupModifiers;
            }
            catch(Exception)
            {
                // Any exception during the comparison is treated as "not equal".
                return false;
            }
        }
    }
}
