/*
 * Converts a marketing campaign into a program object with position-numbered actions and
 * conditions. The OrgProgram constructor walks only the campaign's order bindings. It keeps
 * entries whose type names contain one of the discount, special-price or product-in-order texts,
 * and wraps each in an Action or Condition. Those constructors parse the Settings JSON for the
 * matched type and turn product masks into product ids through OrgProgramsHelper, which searches
 * TRNOrgPrograms.AllProducts by number or full name. Lookups that throw are logged and dropped, so
 * id lists can be shorter than the masks behind them.
 */
using Get.KioskData.TRNs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObriRel.Front.Kiosk.DTOs.Menu
{
    public class OrgProgram
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("order")]
        public int Order { get; set; }
        [JsonProperty("conditions")]
        public List<Condition> Conditions { get; set; }
        [JsonProperty("actions")]
        public List<Action> Actions { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Requires non-null OrderActionConditionBindings, and non-null Actions, Conditions and
        /// TypeName values in each binding, or a NullReferenceException escapes; a null Description
        /// becomes an empty string. Settings parse errors thrown by Action or Condition also
        /// propagate, as nothing here catches them.
        /// </summary>
        public OrgProgram(MarketingCampaign marketingCampaign, int order)
        {
            this.Id = marketingCampaign.Id;
            this.Order = order;
            this.Name = marketingCampaign.Name;
            this.Description = marketingCampaign.Description ?? string.Empty;
            // Each binding appends to Actions and Conditions; with no bindings both stay null.
            foreach (var b in marketingCampaign.OrderActionConditionBindings)
            {
                // Order is 1-based across the filtered lists, e.g. three matching actions get 1, 2,
                // 3.
                var orderAction = (this.Actions?.Count ?? 0) + 1;
                this.Actions = this.Actions ?? new List<Action>();
                // orderAction++ runs as the filtered sequence is enumerated, so only matching
                // actions take a number, and numbering carries across bindings: a second binding
                // with two matches after a first with two gets 3 and 4.
                this.Actions.AddRange(b.Actions.Where(w => w.TypeName.Contains("OrderPercentDiscountAction") || w.TypeName.Contains("OrderFixedSumDiscountAction") || w.TypeName.Contains("SpecialPriceAction")).Select(i => new Action(i, orderAction++)).ToList());

                // Conditions keep a separate counter based on their own list, so an action and a
                // condition can share an order number.
                orderAction = (this.Conditions?.Count ?? 0) + 1;
                this.Conditions = this.Conditions ?? new List<Condition>();
                // Only ProductInOrderCondition type names pass, so each Condition built here takes
                // its settings branch; other condition types are dropped.
                this.Conditions.AddRange(b.Conditions.Where(w => w.TypeName.Contains(@"ProductInOrderCondition")).Select(i => new Condition(i, orderAction++)).ToList());
            }
        }
    }

    /// <summary>
    /// Conditions holds a ProductInOrderCondition for matching type names and stays null for any
    /// other type.
    /// </summary>
    public class Condition
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("order")]
        public int Order { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("condition")]
        public object Conditions { get; set; }

        public Condition(ConditionBiz conditionsBiz, int order)
        {
            this.Id = conditionsBiz.Id;
            this.Order = order;
            this.Type = conditionsBiz.TypeName;

            ProductInOrderCondition productInOrderCondition = null;
            if (conditionsBiz.TypeName.Contains("ProductInOrderCondition"))
            {
                // Settings must be JSON for ProductInOrderConditionBiz; a parse failure throws out
                // of this constructor. Unresolvable mask values are left out, so Items can be
                // empty.
                var settings = JsonConvert.DeserializeObject<ProductInOrderConditionBiz>(conditionsBiz.Settings);
                productInOrderCondition = new ProductInOrderCondition
                {
                    Amount = settings.ItemsCount,
                    CompareType = settings.CheckedType,
                    Items = OrgProgramsHelper.MaskConverter(settings.MaskItems),
                    MultiplicityEnabled = settings.MultiplicityEnabled,
                    IgnoreFreeItems = settings.IgnoreFreeItems,
                };
            }

            this.Conditions = productInOrderCondition;
        }
    }

    /// <summary>
    /// Actions stays null when the type name matches none of the three branches, or when a
    /// special-price action resolves no items.
    /// </summary>
    public class Action
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("order")]
        public int Order { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("action")]
        public object Actions { get; set; }

        public Action(Get.KioskData.TRNs.ActionBiz actionBiz, int order)
        {
            this.Id = actionBiz.Id;
            this.Order = order;
            this.Type = actionBiz.TypeName;

            // Branches match by substring and are tried in this order, so a type name containing
            // more than one of these texts takes the first match.
            if (actionBiz.TypeName.Contains("OrderPercentDiscountAction"))
            {
                // Amount takes DiscountPercent here; the fixed-sum branch below uses DiscountSum
                // instead.
                var settings = JsonConvert.DeserializeObject<OrderPercentOrgProgramsActionBiz>(actionBiz.Settings);
                var action = new OrderPercentDiscountAction
                {
                    Amount = settings.DiscountPercent,
                    AppliedToDiscountedItems = settings.AppliedToDiscountedItems,
                };
                this.Actions = action;
            }
            else if (actionBiz.TypeName.Contains("OrderFixedSumDiscountAction"))
            {
                var settings = JsonConvert.DeserializeObject<OrderFixedSumOrgProgramsActionBiz>(actionBiz.Settings);
                var action = new OrderFixedSumDiscountAction
                {
                    Amount = settings.DiscountSum,
                };
                this.Actions = action;
            }
            else if (actionBiz.TypeName.Contains("SpecialPriceAction"))
            {
                var settings = JsonConvert.DeserializeObject<SpecialPriceActionBiz>(actionBiz.Settings);
                var action = new SpecialPriceAction
                {
                    IncludeModifiers = settings.IncludeModifiers,
                    Items = OrgProgramsHelper.ItemBizConverter(settings.Items),
                };

                // With no resolved items, Actions stays null, yet OrgProgram still adds this
                // Action to its list and it keeps its order number.
                if (action.Items.Count != 0)
                {
                    this.Actions = action;
                }
            }
        }
    }

    /// <summary>
    /// Resolves product masks and item codes to lists of product ids; the one-argument
    /// MaskConverter and ItemBizConverter search TRNOrgPrograms.AllProducts, while the other two
    /// search the given external menu's products.
    /// </summary>
    public static class OrgProgramsHelper
    {
        /// <summary>
        /// Преобразователь маски товаров в дто условия
        /// </summary>
        public static List<Guid> MaskConverter(List<MaskItem> maskItems)
        {
            // AllProducts is read once per call; every mask value is then a linear scan over it.
            var products = TRNOrgPrograms.AllProducts;
            List<Guid> ids = new List<Guid>();
            foreach (var item in maskItems)
            {
                foreach (var mask in GetMaskValues(item.MaskValue))
                {
                    try
                    {
                        // MaskType 3 compares the mask value with FullName, any other type with
                        // Number; MaskValue "A;B" of type 3 looks up FullName A, then B, adding
                        // one id per match in that order, with duplicates kept.
                        ids.Add(item.MaskType == 3 ? products.Where(w => w.FullName == mask).FirstOrDefault().Id : products.Where(w => w.Number == mask).FirstOrDefault().Id);
                    }
                    catch (Exception)
                    {

                        // An exception skips only this mask value after logging it, and the loop
                        // continues with the next.
                        PluginContext.Log.Warn($"Condition MaskConverter failed. Item with mask: {mask} doesnt found");
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// Преобразователь маски товаров в дто действия
        /// </summary>
        public static List<Guid> MaskConverter(List<Get.KioskData.TRNs.MaskItem> maskItems, Get.KioskData.Menu.ExternalMenuSettings lanviLorMenu)
        {
            List<Guid> ids = new List<Guid>();
            foreach (var item in maskItems)
            {
                foreach (var mask in GetMaskValues(item.MaskValue))
                {
                    try
                    {
                        // Same rules against the external menu: type 3 compares Name, others Sku;
                        // Id is nullable, so a product with no Id throws from Value and is logged
                        // like a miss.
                        ids.Add(item.MaskType == 3 ? lanviLorMenu.Products.Where(w => w.Name == mask).FirstOrDefault().Id.Value : lanviLorMenu.Products.Where(w => w.Sku == mask).FirstOrDefault().Id.Value);
                    }
                    catch (Exception)
                    {

                        PluginContext.Log.Warn($"Condition MaskConverter failed. Item with mask: {mask} doesnt found");
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// Splits on ';' keeping empty segments, so "A;" yields "A" and an empty value; a null mask
        /// throws from the caller's foreach, outside its try block.
        /// </summary>
        private static List<string> GetMaskValues(string mask)
        {
            return mask.Split(';').ToList();
        }

        /// <summary>
        /// Преобразователь списка товаров в дто ProductsAction
        /// </summary>
        public static List<Guid> ItemConverter(List<Get.KioskData.TRNs.Item> items, Get.KioskData.Menu.ExternalMenuSettings lanviLorMenu)
        {
            List<Guid> ids = new List<Guid>();

            foreach (var item in items)
            {
                try
                {
                    // Each item's Code is matched against Sku, giving at most one id per item.
                    ids.Add(lanviLorMenu.Products.Where(w => w.Sku == item.Code).FirstOrDefault().Id.Value);
                }
                catch (Exception)
                {

                    PluginContext.Log.Warn($"Condition MaskConverter failed. Item with mask: {item.Code} doesnt found");
                }
            }

            return ids;
        }

        /// <summary>
        /// Преобразователь списка товаров в дто ProductsAction
        /// </summary>
        public static List<ItemAction> ItemBizConverter(List<ItemBiz> itemsBiz)
        {
            // Yields one ItemAction per ItemBiz, carrying its quantity, size, filter and price
            // type alongside the resolved product ids.
            List<ItemAction> actions = new List<ItemAction>();
            var products = TRNOrgPrograms.AllProducts;

            foreach (var item in itemsBiz)
            {
                List<Guid> ids = new List<Guid>();

                // MaskType 3 matches FullName and any other type matches Number, as in
                // MaskConverter.
                if (item.MaskType != 3)
                {
                    foreach (var mask in item.MaskValue.Split(';').ToList())
                    {
                        try
                        {
                            ids.Add(products.Where(w => w.Number == mask).FirstOrDefault().Id);
                        }
                        catch (Exception)
                        {

                            PluginContext.Log.Warn($"Action MaskConverter failed. Item with mask: {mask} doesnt found");
                        }
                    }
                }
                else
                {
                    foreach (var mask in item.MaskValue.Split(';').ToList())
                    {
                        try
                        {
                            ids.Add(products.Where(w => w.FullName == mask).FirstOrDefault().Id);
                        }
                        catch (Exception)
                        {

                            PluginContext.Log.Warn($"Action MaskConverter failed. Item with mask: {mask} doesnt found");
                        }
                    }
                }

                // An ItemBiz whose masks resolve nothing is dropped, which is how
                // SpecialPriceAction.Items can end up empty and leave Action.Actions null.
                if (ids.Count > 0)
                    actions.Add(new ItemAction { Products = ids, Amount = item.Quantity, Size = item.Size, ApplyType = item.ApplyMaskFilter, SpecialPriceType = item.SpecialPriceType });
            }

            return actions;
        }
    }
}
