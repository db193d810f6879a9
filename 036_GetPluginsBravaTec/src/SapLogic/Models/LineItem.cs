/*
 * Builds one serialisable sales line from a POS order item, filling item codes, quantity, unit,
 * sales amount, the tax share, the discount amount, discount type and reason codes, a promotion
 * id, the service charge and the salesperson. The root-item constructor advances the caller's
 * sequence counter through a ref parameter and appends one extra line per eligible modifier to the
 * caller's list, built with the modifier constructor. Discount codes come from discount type names
 * split on '/', ranked by keyword when an item carries several discounts. Configuration values
 * come from the plugin's settings, and failures are logged and rethrown.
 */
using Get.Plugins.BravaTec.Helpers;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;
using SettingsProps = Get.Plugins.BravaTec.Properties.Settings;

namespace Get.Plugins.BravaTec.SapLogic.Models
{
    public class LineItem
    {
        #region Constructors

        /// <summary>
        /// Parameterless constructor used by Json.NET, so deserialised instances get only the
        /// values present in the JSON.
        /// </summary>
        [JsonConstructor]
        public LineItem()
        {
 
        }

        /// <summary>
        /// Builds a line for a modifier of a product. The salesperson comes from its parent line,
        /// and a non-empty barcode marks the modifier as tied to that parent product.
        /// </summary>
        public LineItem(int sequenceNumber, IOrderModifierItem orderModifierItem, 
            Dictionary<Guid, decimal> orderItemDiscounts, IEnumerable<IAppliedDiscountItem> appliedDiscountItems, 
            bool isReturn, (string employeeId, string employeeName) orderItemWaiterInfo,
            string modifiableItemBarcode = "")
        {
            try
            {
                // Stays 0 when no service charge discount is configured. The lookup below also
                // yields 0 when that discount exists but has no entry for this modifier, because a
                // missing key gives a default pair whose Value is 0.
                decimal parsedServiceCharge = 0;
                Guid serviceChargeId = SettingsProps.Default.ServiceCharge;
                if (serviceChargeId != Guid.Empty)
                {
                    parsedServiceCharge = appliedDiscountItems
                            .FirstOrDefault(d => d.Discount.DiscountType.Id == serviceChargeId)
                            ?.DiscountSumByOrderItemId?
                            .FirstOrDefault(i => i.Key == orderModifierItem.Id)
                            .Value ?? 0;
                }

                // When the modifier has no entry in the totals, TryGetValue leaves parsedDiscount
                // at 0. Otherwise the service charge share is taken out of the total, e.g. a total
                // of 12 with a 2 service charge leaves 10; if the item has no service charge
                // entry, 0 is subtracted.
                if (orderItemDiscounts.TryGetValue(orderModifierItem.Id, out decimal parsedDiscount))
                {
                    parsedDiscount -= appliedDiscountItems
                        .Any(d => d.Discount.DiscountType.Id == serviceChargeId)
                        ? parsedServiceCharge
                        : decimal.Zero;
                }

                // Unlike the root-item constructor, this list does not exclude the service charge
                // discount, so it counts toward the one-or-many decision below.
                var parsedOrderModifierItems = appliedDiscountItems
                    .Where(d => d.DiscountSumByOrderItemId.ContainsKey(orderModifierItem.Id))
                    .ToList();

                // No discount on this modifier leaves both codes empty rather than null.
                if (parsedOrderModifierItems.Count == 0)
                {
                    DiscountTypeCode = string.Empty;
                    DiscountReasonCode = string.Empty;
                }

                if (parsedOrderModifierItems.Count > 1)
                {
                    DiscountTypeCode = SettingsProps.Default.MultiDiscountSapTypeCode;
                    DiscountReasonCode = SettingsProps.Default.MultiDiscountSapReasonCode;

                }
                else if(parsedOrderModifierItems.Count > 0)
                {
                    // Spaces are removed before splitting, so "Staff / D01 / R5" gives
                    // ["Staff","D01","R5"]: type code D01 and reason R5. Two segments give a type
                    // code with an empty reason. One segment, or four or more, falls back to the
                    // configured multi-discount codes.
                    var parseDiscountName = parsedOrderModifierItems.First().Discount.DiscountType
                        .Name.Replace(" ", "").Split('/');
                    switch (parseDiscountName.Length)
                    {
                        case 2:
                            DiscountTypeCode = parseDiscountName[1];
                            DiscountReasonCode = string.Empty;
                            break;
                        case 3:
                            DiscountTypeCode = parseDiscountName[1];
                            DiscountReasonCode = parseDiscountName[2];
                            break;
                        default:
                            DiscountTypeCode = SettingsProps.Default.MultiDiscountSapTypeCode;
                            DiscountReasonCode = SettingsProps.Default.MultiDiscountSapReasonCode;
                            break;
                    }
                }

                FillPromotionId(parsedOrderModifierItems);

                // Stored as a positive number whatever sign the applied discount carries.
                ServiceCharge = Math.Abs(parsedServiceCharge);

                SequenceNumber = sequenceNumber;
                DiscountAmount = parsedDiscount.GetFloatingPointNumber();
                // A return and a sale differ only in these two code pairs; the amounts are copied
                // as they are.
                RetailTypeCode = isReturn ? "RETURN" : "SALE";
                RetailReasonCode = isReturn ? "2801" : "2001";

                ItemIdentityQualifier = "EANNUMBER";
                
                ItemEntryMethodCode = "KEYED";
                
                SalesPersonEmployeeId = orderItemWaiterInfo.employeeId;
                SalesPersonEmployeeName = orderItemWaiterInfo.employeeName;

                ArticleBarCode = orderModifierItem.Product.Number;
                ArticleNumber = TryParseArticleFromDescription(orderModifierItem.Product.Description);

                Quantity = orderModifierItem.Amount;
                UnitOfMeasure = orderModifierItem.Product.MeasuringUnit.Name;
                ActualSalesAmount = orderModifierItem.ResultSum.GetFloatingPointNumber().ToString();
                // Takes the tax out of a tax-inclusive sum: ResultSum × p / (100 + p). With 118 at
                // 18%, that is 118 × 18 / 118 = 18. A null rate gives zero tax.
                TaxAmount = orderModifierItem.TaxPercent == null
                    ? decimal.Zero
                    : (orderModifierItem.ResultSum * (decimal)orderModifierItem.TaxPercent / (100 + (decimal)orderModifierItem.TaxPercent))
                      .GetFloatingPointNumber();

                // An empty barcode leaves the property null, and the JSON output then omits it.
                if (!string.IsNullOrEmpty(modifiableItemBarcode))
                {
                    ModifiableItemBarcode = modifiableItemBarcode;
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got exception in LineItem", e);
                throw;
            }
        }

        /// <summary>
        /// Builds a line for a root order item, and for products also builds lines for their
        /// modifiers. sequenceNumber is passed by ref, so the caller sees it after the modifier
        /// numbers have been used. yellowLabelItems maps item ids to a discount amount used when
        /// the item has no entry in orderItemDiscounts.
        /// </summary>
        public LineItem(ref int sequenceNumber, IOrderRootItem orderItem, 
            Dictionary<Guid, decimal> orderItemDiscounts, IEnumerable<IAppliedDiscountItem> appliedDiscountItems, bool isReturn, 
            ref List<LineItem> parentProductList, bool isOrderFromEMenu,
            Dictionary<Guid, decimal> yellowLabelItems = null)
        {
            try
            {
                decimal parsedServiceCharge = 0;
                Guid serviceChargeId = SettingsProps.Default.ServiceCharge;
                if (serviceChargeId != Guid.Empty)
                {
                    parsedServiceCharge = appliedDiscountItems
                            .FirstOrDefault(d => d.Discount.DiscountType.Id == serviceChargeId)
                            ?.DiscountSumByOrderItemId?
                            .FirstOrDefault(i => i.Key == orderItem.Id)
                            .Value ?? 0;
                }

                // True only when the optional map was passed and holds this item's id.
                var isCurrentOrderItemFromYellowBarcode = yellowLabelItems != null && yellowLabelItems.ContainsKey(orderItem.Id); 

                // The discount amount is picked in priority order: the order's per-item total,
                // minus any service charge share; then the yellow-label amount; otherwise zero.
                if (orderItemDiscounts.TryGetValue(orderItem.Id, out decimal parsedDiscount))
                {
                    if (appliedDiscountItems.Any(d => d.Discount.DiscountType.Id == serviceChargeId))
                    {
                        parsedDiscount -= parsedServiceCharge;
                    }
                }
                else if (isCurrentOrderItemFromYellowBarcode)
                {
                    parsedDiscount = yellowLabelItems[orderItem.Id];
                }
                else
                {
                    parsedDiscount = decimal.Zero;
                }

                // The service charge is left out here, so it never affects the discount codes or
                // the promotion id of a root item.
                var parsedOrderItems = appliedDiscountItems
                    .Where(d => d.DiscountSumByOrderItemId.ContainsKey(orderItem.Id)
                                && d.Discount.DiscountType.Id != serviceChargeId)
                    .ToList();

                // Sets DiscountTypeCode, DiscountReasonCode and, when names are parsed,
                // DiscountName.
                DistributeDiscountsByPriority(parsedOrderItems, isCurrentOrderItemFromYellowBarcode);

                FillPromotionId(parsedOrderItems);

                ServiceCharge = Math.Abs(parsedServiceCharge);

                SequenceNumber = sequenceNumber;
                DiscountAmount = parsedDiscount.GetFloatingPointNumber();
                RetailTypeCode = isReturn ? "RETURN" : "SALE";
                RetailReasonCode = isReturn ? "2801" : "2001";
                ItemIdentityQualifier = "EANNUMBER";
                ItemEntryMethodCode = "KEYED";

                // Both branches log the three possible salesperson sources before picking one, so
                // the choice can be traced in the log.
                if (isOrderFromEMenu)
                {
                    PluginContext.Log.Info(string.Concat("Order item id: ", orderItem.Id, "."));
                    PluginContext.Log.Info("Is Order From EMenu");

                    PluginContext.Log.Info(orderItem.Waiter == null ? "orderItem.Waiter is null" : "orderItem.Waiter: " + JsonConvert.SerializeObject(orderItem.Waiter));
                    PluginContext.Log.Info(PluginContext.Operations.GetCurrentUser() == null ? "PluginContext.Operations.GetCurrentUser() return null" : "PluginContext.Operations.GetCurrentUser(): " + JsonConvert.SerializeObject(PluginContext.Operations.GetCurrentUser()));
                    PluginContext.Log.Info(BravaTecHandler.CurrentUser == null ? "BravaTecHandler.CurrentUser from notification return null" : "BravaTecHandler.CurrentUser: from notification " + JsonConvert.SerializeObject(BravaTecHandler.CurrentUser));

                    // Items entered under the waiter named "API user" (any letter case) get the
                    // employee configured for eMenu orders.
                    if (string.Equals(orderItem.Waiter?.Name, "API user", StringComparison.OrdinalIgnoreCase))
                    {
                        SalesPersonEmployeeId = SettingsProps.Default.EmployeeIdForEMenu;
                        SalesPersonEmployeeName = SettingsProps.Default.EmployeeNameForEMenu;
                    }
                    else
                    {
                        // Each field takes the first non-null value, in order: the item's waiter,
                        // the current terminal user, the user held by BravaTecHandler, and a
                        // literal default.
                        SalesPersonEmployeeId = orderItem.Waiter?.Code 
                                                ?? PluginContext.Operations.GetCurrentUser()?.Code 
                                                ?? BravaTecHandler.CurrentUser?.Code 
                                                ?? "123";
                        SalesPersonEmployeeName = orderItem.Waiter?.Name 
                                                  ?? PluginContext.Operations.GetCurrentUser()?.Name 
                                                  ?? BravaTecHandler.CurrentUser?.Code 
                                                  ?? "eMenu";
                    }
                }
                else
                {
                    PluginContext.Log.Info(string.Concat("Order item id: ", orderItem.Id, "."));


                    PluginContext.Log.Info(orderItem.Waiter == null ? "orderItem.Waiter is null" 
                        : "orderItem.Waiter: " + JsonConvert.SerializeObject(orderItem.Waiter));
                    PluginContext.Log.Info(PluginContext.Operations.GetCurrentUser() == null ? "PluginContext.Operations.GetCurrentUser() return null" 
                        : "PluginContext.Operations.GetCurrentUser(): " + JsonConvert.SerializeObject(PluginContext.Operations.GetCurrentUser()));
                    PluginContext.Log.Info(BravaTecHandler.CurrentUser == null ? "BravaTecHandler.CurrentUser from notification return null" 
                        : "BravaTecHandler.CurrentUser: from notification " + JsonConvert.SerializeObject(BravaTecHandler.CurrentUser));
                    
                    // Same fallback order as the eMenu branch, but with different literal
                    // defaults.
                    SalesPersonEmployeeId = orderItem.Waiter?.Code 
                                            ?? PluginContext.Operations.GetCurrentUser()?.Code 
                                            ?? BravaTecHandler.CurrentUser?.Code
                                            ?? "1234";
                    SalesPersonEmployeeName = orderItem.Waiter?.Name 
                                              ?? PluginContext.Operations.GetCurrentUser()?.Name 
                                              ?? BravaTecHandler.CurrentUser?.Code
                                              ?? "DefaultUser";
                }

                // Article, quantity, unit, amount and tax depend on the item kind. An item
                // matching none of the three cases leaves those properties at their defaults.
                switch (orderItem)
                {
                    case IOrderProductItem orderProductItem:
                        {
                            var tips = Tips.TipsProduct;

                            // A tips product is credited to the current terminal user instead of
                            // the waiter, except on API orders. Without a current user the
                            // salesperson chosen above is kept.
                            if (!string.Equals(orderItem.Waiter?.Name, "API user", StringComparison.OrdinalIgnoreCase)
                                && tips != null
                                && tips.Id == orderProductItem.Product.Id)
                            {
                                SalesPersonEmployeeId = PluginContext.Operations.GetCurrentUser()?.Code ?? SalesPersonEmployeeId;
                                SalesPersonEmployeeName = PluginContext.Operations.GetCurrentUser()?.Name ?? SalesPersonEmployeeName;
                            }

                            // The product number becomes the barcode, and the article comes from
                            // JSON stored in the product description.
                            ArticleBarCode = orderProductItem.Product.Number;
                            ArticleNumber = TryParseArticleFromDescription(orderProductItem.Product.Description);

                            Quantity = orderProductItem.Amount;
                            UnitOfMeasure = orderProductItem.Product.MeasuringUnit.Name;
                            ActualSalesAmount = orderProductItem.ResultSum.GetFloatingPointNumber().ToString();
                            TaxAmount = orderProductItem.TaxPercent == null
                                ? decimal.Zero
                                : (orderProductItem.ResultSum * (decimal) orderProductItem.TaxPercent /
                                   (100 + (decimal) orderProductItem.TaxPercent))
                                .GetFloatingPointNumber();

                            foreach (var orderModifier in orderProductItem.AssignedModifiers
                                .Where(m => !m.Deleted)
                                .ToList())
                            {
                                if (!string.IsNullOrEmpty(orderModifier.Product.Description))
                                {
                                    // The modifier's top-level product group decides whether the
                                    // line carries the parent product's barcode.
                                    var parentProductGroupId = GetModifierParentProductGroupId(orderModifier.ProductGroup);
                                    sequenceNumber++;

                                    // Only modifiers under the configured removable-modifier
                                    // folder are tied to the parent's barcode. The empty barcode
                                    // in the other branch leaves ModifiableItemBarcode null on the
                                    // new line.
                                    if (SettingsProps.Default.RemovableModifierFolderId == parentProductGroupId)
                                    {
                                        // The salesperson passed down is the value after any tips
                                        // override above, so modifier lines match their parent.
                                        parentProductList.Add(new LineItem(sequenceNumber, orderModifier,
                                                    orderItemDiscounts, appliedDiscountItems, isReturn,
                                                    (SalesPersonEmployeeId, SalesPersonEmployeeName),
                                                    orderProductItem.Product.Number
                                                    )
                                                );
                                    }
                                    else
                                    {
                                        parentProductList.Add(new LineItem(sequenceNumber, orderModifier,
                                                    orderItemDiscounts, appliedDiscountItems, isReturn,
                                                    (SalesPersonEmployeeId, SalesPersonEmployeeName), ""
                                                    )
                                                );
                                    }
                                }

                            }
                            break;
                        }
                    // Service items are always sent with quantity 1, whatever amount the order
                    // holds.
                    case IOrderServiceItem orderServiceItem:
                        {
                            ArticleBarCode = orderServiceItem.Service.Number;
                            ArticleNumber = TryParseArticleFromDescription(orderServiceItem.Service.Description);

                            Quantity = 1;
                            UnitOfMeasure = orderServiceItem.Service.MeasuringUnit.Name;
                            ActualSalesAmount = orderServiceItem.ResultSum.GetFloatingPointNumber().ToString();
                            TaxAmount = orderServiceItem.TaxPercent == null
                                ? decimal.Zero
                                : (orderServiceItem.ResultSum * (decimal) orderServiceItem.TaxPercent /
                                   (100 + (decimal) orderServiceItem.TaxPercent))
                                .GetFloatingPointNumber();

                            break;
                        }
                    // A compound item is reported through its primary component alone; the other
                    // components are not read here.
                    case IOrderCompoundItem orderCompoundItem:
                        {
                            ArticleBarCode = orderCompoundItem.PrimaryComponent.Product.Number;
                            ArticleNumber = TryParseArticleFromDescription(orderCompoundItem.PrimaryComponent.Product.Description);

                            Quantity = 1;
                            UnitOfMeasure = orderCompoundItem.PrimaryComponent.Product.MeasuringUnit.Name;
                            ActualSalesAmount = orderCompoundItem.PrimaryComponent.ResultSum.GetFloatingPointNumber().ToString();
                            TaxAmount = orderCompoundItem.PrimaryComponent.TaxPercent == null 
                                ? decimal.Zero
                                : (orderCompoundItem.PrimaryComponent.ResultSum * (decimal)orderCompoundItem.PrimaryComponent.TaxPercent / (100 + (decimal)orderCompoundItem.PrimaryComponent.TaxPercent))
                                    .GetFloatingPointNumber();

                            break;
                        }
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got exception in LineItem", e);
                throw;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Position of the line within the document; product modifiers take the numbers right after
        /// their parent.
        /// </summary>
        [JsonProperty("sequenceNumber")] public int SequenceNumber { get; set; }

        [JsonProperty("retailTypeCode")] public string RetailTypeCode { get; set; }

        [JsonProperty("retailReasonCode")] public string RetailReasonCode { get; set; }

        [JsonProperty("itemIdentityQualifier")]
        public string ItemIdentityQualifier { get; set; }

        [JsonProperty("itemEntryMethodCode")] public string ItemEntryMethodCode { get; set; }

        [JsonProperty("articleBarCode")] public string ArticleBarCode { get; set; }

        [JsonProperty("articleNumber")] public string ArticleNumber { get; set; }

        /// <summary>
        /// Always non-negative when set by either constructor.
        /// </summary>
        [JsonProperty("serviceCharge")] public decimal ServiceCharge { get; set; }

        [JsonProperty("quantity")] public decimal Quantity { get; set; }

        [JsonProperty("unitOfMeasure")] public string UnitOfMeasure { get; set; }

        /// <summary>
        /// Kept as text, unlike the other amounts, which are decimals.
        /// </summary>
        [JsonProperty("actualSalesAmount")] public string ActualSalesAmount { get; set; }

        [JsonProperty("salesPersonEmployeeId")]
        public string SalesPersonEmployeeId { get; set; }

        [JsonProperty("salesPersonEmployeeName")]
        public string SalesPersonEmployeeName { get; set; }

        [JsonProperty("taxAmount")] public decimal TaxAmount { get; set; }

        [JsonProperty("discountTypeCode")] public string DiscountTypeCode { get; set; }

        [JsonProperty("discountReasonCode")] public string DiscountReasonCode { get; set; }

        /// <summary>
        /// Set only by ParseDiscountFromDiscountName and never written to JSON.
        /// </summary>
        [JsonIgnore] public string DiscountName { get; set; }

        [JsonProperty("promotionId")] public string PromotionId { get; set; }

        [JsonProperty("discountAmount")] public decimal DiscountAmount { get; set; }

        /// <summary>
        /// Omitted from JSON when null, which is the case for every root line and for modifiers
        /// outside the removable folder.
        /// </summary>
        [JsonProperty("modifiableItemBarcode", NullValueHandling = NullValueHandling.Ignore)]
        public string ModifiableItemBarcode { get; set; }
        #endregion

        #region Helpers

        /// <summary>
        /// Product descriptions hold JSON, and only its SapArticle value is used. Any exception,
        /// such as malformed JSON or a null result when reading the property, is logged and yields
        /// an empty string, so a bad description never stops a line from being built.
        /// </summary>
        internal static string TryParseArticleFromDescription(string jsonDescription)
        {
            try
            {
                var description = JsonConvert.DeserializeObject<Description>(jsonDescription);
                return description.SapArticle;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got exception in TryParseArticleFromDescription", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Walks parent links with TryGetParentByProductGroup until none is returned, and gives the
        /// topmost group's id. For group A under B under C the result is C. A group without a
        /// parent returns its own id.
        /// </summary>
        private Guid GetModifierParentProductGroupId(IProductGroup productGroup)
        {
            IProductGroup productGroupNext = null;
            var parentGroup = productGroup.Id;
            do
            {
                // On each pass after the first, the walk moves one level up before asking for the
                // next parent.
                if (productGroupNext != null)
                {
                    productGroup = productGroupNext;
                }

                productGroupNext = PluginContext.Operations.TryGetParentByProductGroup(productGroup);
                if (productGroupNext != null)
                {
                    parentGroup = productGroupNext.Id;
                }
            } while (productGroupNext != null);

            return parentGroup;
        }

        /// <summary>
        /// Split result of a discount type name. Split always returns at least one element, so
        /// index 0 always exists. One segment, or four or more, uses the configured multi-discount
        /// codes but still records the first segment as the name.
        /// </summary>
        private void ParseDiscountFromDiscountName(IReadOnlyList<string> parseDiscountName)
        {
            switch (parseDiscountName.Count)
            {
                case 2:
                    DiscountTypeCode = parseDiscountName[1];
                    DiscountReasonCode = string.Empty;
                    DiscountName = parseDiscountName[0];
                    break;
                case 3:
                    DiscountTypeCode = parseDiscountName[1];
                    DiscountReasonCode = parseDiscountName[2];
                    DiscountName = parseDiscountName[0];
                    break;
                default:
                    DiscountTypeCode = SettingsProps.Default.MultiDiscountSapTypeCode;
                    DiscountReasonCode = SettingsProps.Default.MultiDiscountSapReasonCode;
                    DiscountName = parseDiscountName[0];
                    break;
            }
        }

        /// <summary>
        /// Called after the discount codes are set. An empty list clears PromotionId, so it is
        /// never left null.
        /// </summary>
        private void FillPromotionId(IReadOnlyCollection<IAppliedDiscountItem> discountItems)
        {
            if (discountItems.Count == 0)
            {
                PromotionId = string.Empty;
            }

            // Items are read in list order, and each item that does not stop the loop overwrites
            // the value from the one before.
            foreach (var discount in discountItems)
            {
                var parseDiscountName = discount.Discount.DiscountType
                    .Name.Replace(" ", "").Split('/');

                // A segment containing "promo" in any letter case sets the id to the name's first
                // segment and ends the search. For example, "SummerPromo/D01" gives "SummerPromo".
                if (parseDiscountName.Any(name => name.ToLower().Contains("promo")))
                {
                    PromotionId = parseDiscountName[0];
                    break;
                }

                // A name without '/' counts as a promotion only when the configured multi-discount
                // type code itself contains "promo".
                if (parseDiscountName.Length == 1 && 
                    SettingsProps.Default.MultiDiscountSapTypeCode.ToLower()
                        .Contains("promo"))
                {
                    PromotionId = parseDiscountName[0];
                }
                else
                {
                    PromotionId = string.Empty;
                }
            }
        }

        /// <summary>
        /// Chooses the discount codes for a root item. No discounts give "Markdown" for
        /// yellow-label items and empty codes otherwise. One discount is parsed from its own name.
        /// With several, the first name containing a keyword is parsed, by priority: Markdown, then
        /// Promo, then Complaint, PriceMismatch or Other. If none matches, yellow-label items get
        /// "Markdown" and the rest get the configured multi-discount codes.
        /// </summary>
        private void DistributeDiscountsByPriority(List<IAppliedDiscountItem> orderItemDiscountItems, bool isOrderItemFromYellowBarcode)
        {
            if (orderItemDiscountItems.Count == 0)
            {
                if (isOrderItemFromYellowBarcode)
                {
                    DiscountTypeCode = "Markdown";
                    DiscountReasonCode = string.Empty;
                }
                else
                {
                    DiscountTypeCode = string.Empty;
                    DiscountReasonCode = string.Empty;
                }
            }

            if (orderItemDiscountItems.Count > 1)
            {
                
                
                // Keyword tests are case-sensitive and run on the name before spaces are removed,
                // so "Mark down" would not match.
                if (orderItemDiscountItems.Any(d => d.Discount.DiscountType.Name.Contains("Markdown")))
                {
                    var parseDiscountName = orderItemDiscountItems
                        .First(d => d.Discount.DiscountType.Name.Contains("Markdown"))
                        .Discount.DiscountType
                        .Name.Replace(" ", "").Split('/');

                    ParseDiscountFromDiscountName(parseDiscountName);
                }
                else if (orderItemDiscountItems.Any(d => d.Discount.DiscountType.Name.Contains("Promo")))
                {
                    var parseDiscountName = orderItemDiscountItems
                        .First(d => d.Discount.DiscountType.Name.Contains("Promo"))
                        .Discount.DiscountType
                        .Name.Replace(" ", "").Split('/');

                    ParseDiscountFromDiscountName(parseDiscountName);
                }
                else if (orderItemDiscountItems.Any(d => d.Discount.DiscountType.Name.Contains("Complaint")
                                                        || d.Discount.DiscountType.Name.Contains("PriceMismatch") 
                                                        || d.Discount.DiscountType.Name.Contains("Other")))
                {
                    var parseDiscountName = orderItemDiscountItems.First(
                        d => d.Discount.DiscountType.Name.Contains("Complaint")
                             || d.Discount.DiscountType.Name.Contains("PriceMismatch") 
                             || d.Discount.DiscountType.Name.Contains("Other"))
                        .Discount.DiscountType
                        .Name.Replace(" ", "").Split('/');

                    ParseDiscountFromDiscountName(parseDiscountName);
                }
                else if (isOrderItemFromYellowBarcode)
                {
                    DiscountTypeCode = "Markdown";
                    DiscountReasonCode = string.Empty;
                }
                else
                {
                    DiscountTypeCode = SettingsProps.Default.MultiDiscountSapTypeCode;
                    DiscountReasonCode = SettingsProps.Default.MultiDiscountSapReasonCode;
                }
            }
            else if (orderItemDiscountItems.Count > 0)
            {
                // With exactly one discount the yellow-label flag is not used, so that discount's
                // name decides the codes even for yellow-label items.
                var parseDiscountName = orderItemDiscountItems.First()
                    .Discount.DiscountType
                    .Name.Replace(" ", "").Split('/');

                ParseDiscountFromDiscountName(parseDiscountName);
            }
        }
        #endregion
    }
}
