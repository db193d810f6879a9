/*
 * Builds the order payload for the loyalty service from a POS order, and is also the order shape
 * read back in CustomerInfoResponse. Both constructors optionally set the total and external id,
 * attach the coupon code, then call GetOrderLines, which turns each order item into lines through
 * BuildLinesForItem or, with a coupon, substitutes stored second-drink-free lines. Line numbers
 * come from the usedLineNumbers set on the instance, so they stay unique across modifiers, items
 * and substituted lines within one OrderInfo. POS discount shares are split into unit-price
 * adjustments and requested promotions, and rounding discounts are left out of the promotions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using static ObriRel.MindBox.MindBoxPlugin;
using static ObriRel.MindBox.Properties.Settings;
using Settings = ObriRel.MindBox.Properties.Settings;

namespace ObriRel.MindBox.DTOs
{
    public class OrderInfo : EntityIdContainer
    {

        /// <summary>
        /// Ignore omits totalPrice when it is 0, which is so whenever isCreateOrder is false, since
        /// only the create path assigns it.
        /// </summary>
        [JsonProperty("totalPrice", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public decimal TotalPrice { get; set; }

        [JsonProperty("processingStatus")]
        public string ProcessingStatus { get; set; }

        [JsonProperty("mobilePhone")]
        public string MobilePhone { get; set; }

        [JsonProperty("bonusPoints")]
        public List<BonusPoint> BonusPoints { get; set; }

        [JsonProperty("issuedCoupons")]
        public List<IssuedCoupon> IssuedCoupons { get; set; }

        [JsonProperty("placeholders")]
        public List<Placeholder> Placeholders { get; set; }

        [JsonProperty("purchasedGiftCards")]
        public List<PurchasedGiftCard> PurchasedGiftCards { get; set; }

        [JsonProperty("bonusPointsChanges")]
        public List<BonusPointsChange> BonusPointsChanges { get; set; }

        [JsonProperty("coupons")]
        public List<Coupon> Coupons { get; set; }

        [JsonProperty("couponsInfo")]
        public List<CouponsInfo> CouponsInfo { get; set; }

        [JsonProperty("lines")]
        public List<Line> Lines { get; set; }

        [JsonProperty("deliveryCost")]
        public decimal DeliveryCost { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("cashdesk")]
        public EntityIdContainer Cashdesk { get; set; }

        [JsonProperty("area")]
        public Area Area { get; set; }

        [JsonProperty("payments")]
        public List<Payment> Payments { get; set; }

        [JsonProperty("bonusPointsInfoPerBalanceType")]
        public List<BonusPointsInfoPerBalanceType> BonusPointsInfoPerBalanceType { get; set; }

        [JsonProperty("statusDescription")]
        public string StatusDescription { get; set; }
        
        /// <summary>
        /// Line numbers handed out so far for this instance, shared by every line-building method
        /// so modifier, item and substituted free lines never reuse a number. As a private field it
        /// is not serialized by Newtonsoft.Json.
        /// </summary>
        private HashSet<int> usedLineNumbers = new HashSet<int>();

        public OrderInfo()
        {
        }

        /// <summary>
        /// Request with a phone identifier and one bonus-point entry; with isCreateOrder the total
        /// and the POS order id are also sent, otherwise only lines, coupon and bonus points. Only
        /// this constructor passes the coupon to GetOrderLines, so second-drink-free substitution
        /// can happen only here.
        /// </summary>
        public OrderInfo(IOrder order, string identifier, BalanceType balanceType, decimal amountBonus, decimal totalPrice, bool isCreateOrder, string coupon)
        {
            MobilePhone = identifier;
            BonusPoints = new List<BonusPoint> {new BonusPoint(balanceType, amountBonus)};
            if (isCreateOrder)
            {
                TotalPrice = totalPrice;
                Ids[Settings.Default.ExternalIdFenvoDexPropName] = order.Id.ToString();
            }
            SetCoupon(coupon);
            Lines = GetOrderLines(order, coupon);
        }
        /// <summary>
        /// A null or empty code leaves Coupons null; otherwise a single coupon carries the code
        /// under the settings key.
        /// </summary>
        private void SetCoupon(string coupon)
        {
            if (!string.IsNullOrEmpty(coupon))
            {
                Coupons = new List<Coupon> { new Coupon() };
                Coupons.First().Ids[Settings.Default.CodePropName] = coupon; 
            }
        }
        /// <summary>
        /// Same as the other constructor without phone or bonus points; GetOrderLines gets the
        /// default empty coupon, so ShouldApplySecondDrinkFree returns false for every item.
        /// </summary>
        public OrderInfo(IOrder order, decimal totalPrice, bool isCreateOrder, string coupon)
        {
            if (isCreateOrder)
            {
                TotalPrice = totalPrice;
                Ids[Settings.Default.ExternalIdFenvoDexPropName] = order.Id.ToString();
            }
            SetCoupon(coupon);
            Lines = GetOrderLines(order);
        }
        
        private List<Line> GetOrderLines(IOrder order, string coupon = "")
        {
            var lines = new List<Line>();
            
            var freeLines = GetSecondDrinkFreeLines(order);
            
            // An order with no items still gets one placeholder line: price 0, quantity 1, no
            // promotion, and line number 1 fixed rather than taken from usedLineNumbers.
            if (order.Items.Count == 0)
            {
                lines.Add(CreateLine(0, 1, 1, 0, "", "0000"));
                return lines;
            }

            foreach (var item in order.Items)
            {
                string itemNumber = null;
                if (item is IOrderProductItem productItem)
                {
                    itemNumber = productItem.Product?.Number;
                }
                else if (item is IOrderCompoundItem compoundItem)
                {
                    itemNumber = compoundItem.PrimaryComponent?.Product?.Number;
                }
                
                // Skips an item once the lines for its product number already total the order's
                // full quantity of that number. Example: items A×1 and A×2 with free lines for A
                // totalling 3 are all added on the first item; on the second item 3 equals 3, so
                // it is skipped.
                if (HasAllItemsAlreadyAdded(order, lines, itemNumber)) continue;
                // When substitution applies and the plugin's DiscountType is set, every stored
                // free line for this product is added as stored, with only its LineNumber replaced
                // by a fresh one. With DiscountType null the item falls through to the normal
                // build.
                if (ShouldApplySecondDrinkFree(order, coupon, lines, item, freeLines))
                {
                    var type = MindBoxPlugin.DiscountType;
                    if (type != null)
                    {
                        foreach (var line in freeLines.Where(a => a.Product.Ids[Settings.Default.ProductIdPropName] == itemNumber))
                        {
                            var number = GetNextLineNumber(usedLineNumbers);
                            line.LineNumber = number;
                            usedLineNumbers.Add(number);
                            lines.Add(line);
                        }
                        continue;
                    }
                }
                // All applied discounts of the order are passed; BuildLinesForItem picks the
                // shares keyed by this item's id and its modifiers' ids.
                var itemLines = BuildLinesForItem(item, order.AppliedDiscounts.ToList());
                lines.AddRange(itemLines);
            }

            return lines;
        }

        /// <summary>
        /// Compares the summed Amount of all order items whose product, or compound primary
        /// component, has this number with the summed Quantity of lines already built for that
        /// number. Modifier lines count only when their own product number matches.
        /// </summary>
        private bool HasAllItemsAlreadyAdded(IOrder order, List<Line> existingLines, string itemNumber)
        {
            decimal alreadyCapturedQuantity = order.Items
                .Where(i =>
                    (i is IOrderProductItem p && p.Product.Number == itemNumber) ||
                    (i is IOrderCompoundItem c && c.PrimaryComponent.Product.Number == itemNumber))
                .Sum(i =>
                    i is IOrderProductItem p0 ? p0.Amount :
                    i is IOrderCompoundItem c0 ? c0.Amount : 0);
            
            var alreadyCapturedByProducts = existingLines.Where(l => l.Product.Ids[Settings.Default.ProductIdPropName] == itemNumber).Sum(l => l.Quantity);
            
            return alreadyCapturedByProducts == alreadyCapturedQuantity;
        }


        /// <summary>
        /// Получение списка бесплатных позиций из внешних данных заказа
        /// </summary>
        private List<Line> GetSecondDrinkFreeLines(IOrder order)
        {
            // The value stored under MindBoxSecondDrinkFree is read as a JSON array of Line
            // objects; blank data or a literal null gives an empty list, while malformed JSON
            // makes Newtonsoft throw out of the constructor.
            var secondDrinkFreeData =
                Resto.Front.Api.PluginContext.Operations.TryGetOrderExternalDataByKey(order, "MindBoxSecondDrinkFree");

            List<Line> freeLines;

            if (!string.IsNullOrWhiteSpace(secondDrinkFreeData))
            {
                freeLines = JsonConvert.DeserializeObject<List<Line>>(secondDrinkFreeData);
                if (freeLines == null)
                {
                    return new List<Line>();
                }
            }
            else
            {
                freeLines = new List<Line>();
            }

            return freeLines;

        }

        /// <summary>
        /// True only when all of these hold: the product numbered by the SecondDrinkProduct setting
        /// is active, the coupon is non-blank, free lines exist, no line for this item's number is
        /// built yet, the free lines include that number, and their quantities for it sum to the
        /// order's total amount of it. Example: free lines A×1 and A×1 against one order item A×2
        /// give 2 equals 2.
        /// </summary>
        private bool ShouldApplySecondDrinkFree(IOrder order, string coupon, List<Line> existingLines, IOrderRootItem item, List<Line> freeLines)
        {
            var product = PluginContext.Operations.GetActiveProducts()
                .FirstOrDefault(p => p.Number == Settings.Default.SecondDrinkProduct && p.IsActive);
            if (product == null || string.IsNullOrWhiteSpace(coupon))
            {
                return false; 
            }
            if (freeLines == null || freeLines.Count == 0)
            {
                return false;
            }
            string itemNumber = null;
            if (item is IOrderProductItem productItem)
            {
                itemNumber = productItem.Product?.Number;
            }
            else if (item is IOrderCompoundItem compoundItem)
            {
                itemNumber = compoundItem.PrimaryComponent?.Product?.Number;
            }
            
            if (string.IsNullOrEmpty(itemNumber) || existingLines.Any(l => l.Product.Ids[Settings.Default.ProductIdPropName] == itemNumber))
            {
                return false;
            }
            if (!freeLines.Any(l => l.Product.Ids[Settings.Default.ProductIdPropName] == itemNumber))
            {
                return false;
            }
            
            var alreadyAdded = freeLines
                .Where(l => l.Product.Ids[Settings.Default.ProductIdPropName] == itemNumber)
                .Sum(l => l.Quantity);
            
            var capturedQty = order.Items
                .Where(i =>
                    (i is IOrderProductItem p && p.Product.Number == itemNumber) ||
                    (i is IOrderCompoundItem c && c.PrimaryComponent.Product.Number == itemNumber))
                .Sum(i =>
                    i is IOrderProductItem p0 ? p0.Amount :
                    i is IOrderCompoundItem c0 ? c0.Amount : 0);

            return alreadyAdded == capturedQty;
        }
        
        /// <summary>
        /// Returns the smallest positive number not yet in the set and records it, so with {1, 2,
        /// 4} it returns 3 and the set becomes {1, 2, 3, 4}.
        /// </summary>
        private int GetNextLineNumber(HashSet<int> used)
        {
            int number = 1;
            while (used.Contains(number)) number++;
            used.Add(number);
            return number;
        }
        
        private List<Line> BuildLinesForItem(IOrderRootItem item, List<IAppliedDiscountItem> discounts)
        {
            var result = new List<Line>();

            decimal basePrice = 0m;
            decimal itemDiscount = 0m;
            decimal totalAmount = 0m;
            string productNumber = "";
            Guid linkedDiscountTypeId = Guid.Empty;

            if (item is IOrderProductItem p)
            {
                totalAmount = p.Amount;
                productNumber = p.Product.Number;
                basePrice = p.Price;

                foreach (var mod in p.AssignedModifiers)
                {
                    decimal modPrice = mod.Price;
                    // The modifier amount is per item, so it is scaled by the item amount: 2 per
                    // item on an item of 3 gives quantity 6.
                    decimal modAmount = mod.Amount * p.Amount;
                    var discountTypeId = Guid.Empty;
                    decimal modifierDiscount = 0;
                    foreach (var disc in discounts)
                    {
                        // Discounts with a negative total are folded into the unit price instead
                        // of being requested as promotions. This test runs before the rounding
                        // check, so it covers rounding types too. Example: a share of -6 over
                        // quantity 6 turns price 10 into 11. Quantity 0 is skipped so there is no
                        // division by zero.
                        if (disc.DiscountSum < 0)
                        {
                            if (disc.DiscountSumByOrderItemId.TryGetValue(mod.Id, out var discAmount) && modAmount != 0)
                            {
                                modPrice -= discAmount / modAmount;
                            }
                        }
                        else if (!IsRoundingDiscount(disc))
                        {
                            // Positive shares are summed, but only the last matching discount type
                            // id is kept, so shares 5 and 3 from types X then Y become one
                            // promotion of 8 under Y.
                            if (disc.DiscountSumByOrderItemId.TryGetValue(mod.Id, out var discAmount))
                            {
                                modifierDiscount += discAmount;
                                discountTypeId = disc.Discount.DiscountType.Id;
                            }
                        }
                    }

                    result.Add(CreateLine(
                        modPrice,
                        modAmount,
                        GetNextLineNumber(usedLineNumbers),
                        modifierDiscount,
                        discountTypeId.ToString(),
                        mod.Product.Number
                    ));
                }

                // Same split for the product item's own share; the per-unit price adjustment
                // divides by p.Amount.
                foreach (var disc in discounts)
                {
                    if (disc.DiscountSumByOrderItemId.TryGetValue(p.Id, out var itemAmount))
                    {
                        if (disc.DiscountSum < 0)
                        {
                            basePrice -= itemAmount / p.Amount;
                        }
                        else if (!IsRoundingDiscount(disc))
                        {
                            itemDiscount += itemAmount;
                            linkedDiscountTypeId = disc.Discount.DiscountType.Id;
                        }
                    }
                }
            }
            else if (item is IOrderCompoundItem compound)
            {
                totalAmount = compound.Amount;
                productNumber = compound.PrimaryComponent.Product.Number;
                // A compound's base price is the primary component product's price, not a price
                // taken from the order item.
                basePrice = compound.PrimaryComponent.Product.Price;

                foreach (var mod in compound.CommonModifiers)
                {
                    decimal modPrice = mod.Price;
                    decimal modAmount = mod.Amount * compound.Amount;
                    decimal modifierDiscount = 0;
                    var discountTypeId = Guid.Empty;

                    foreach (var disc in discounts)
                    {
                        if (disc.DiscountSum < 0)
                        {
                            if (disc.DiscountSumByOrderItemId.TryGetValue(mod.Id, out var discAmount) && modAmount != 0)
                            {
                                modPrice -= discAmount / modAmount;
                            }
                        }
                        else if (!IsRoundingDiscount(disc))
                        {
                            if (disc.DiscountSumByOrderItemId.TryGetValue(mod.Id, out var discAmount))
                            {
                                modifierDiscount += discAmount;
                                discountTypeId = disc.Discount.DiscountType.Id;
                            }
                        }
                    }

                    result.Add(CreateLine(
                        modPrice,
                        modAmount,
                        GetNextLineNumber(usedLineNumbers),
                        modifierDiscount,
                        discountTypeId.ToString(),
                        mod.Product.Number
                    ));
                }

                // Unlike the product branch, there is no negative-total split here: every
                // non-rounding share on the compound item adds to itemDiscount.
                foreach (var disc in discounts)
                {
                    if (disc.DiscountSumByOrderItemId.TryGetValue(item.Id, out var itemAmount) &&
                        !IsRoundingDiscount(disc))
                    {
                        itemDiscount += itemAmount;
                        linkedDiscountTypeId = disc.Discount.DiscountType.Id;
                    }
                }
            }

            result.Add(CreateLine(
                basePrice,
                totalAmount,
                GetNextLineNumber(usedLineNumbers),
                itemDiscount,
                linkedDiscountTypeId.ToString(),
                productNumber
            ));

            return result;
        }
        
        /// <summary>
        /// Counts as rounding the plugin's own DiscountType, when it is set, and the two named
        /// rounding types; these never become requested promotions.
        /// </summary>
        private bool IsRoundingDiscount(IAppliedDiscountItem discount)
        {
            var discountTypeId = discount.Discount.DiscountType.Id;

            return (MindBoxPlugin.DiscountType != null && discountTypeId == MindBoxPlugin.DiscountType.Id)
                   || discount.Discount.DiscountType.Name == "Округление в пользу гостя"
                   || discount.Discount.DiscountType.Name == "Округление цены за единицу в пользу гостя";
        }

        /// <summary>
        /// Status is always the paid value from settings. A discount of 0 or less gives no
        /// requested promotion; otherwise one promotion carries the whole amount under discountId,
        /// which is the discount type Guid as a string.
        /// </summary>
        private Line CreateLine(decimal basePricePerItem, decimal totalAmount, int lineNumber, decimal totalDiscount, string discountId, string productNumber)
        {
            return new Line
            {
                BasePricePerItem = basePricePerItem,
                Quantity = totalAmount,
                LineNumber = lineNumber,
                Product = new EntityIdContainer().SetId(Settings.Default.ProductIdPropName, productNumber),
                Status = new EntityIdContainer().SetId(Settings.Default.ExternalIdPropName, Settings.Default.PaidStatusValue),
                RequestedPromotions = totalDiscount <= 0
                    ? null
                    : new List<RequestedPromotion>
                    {
                        new RequestedPromotion
                        {
                            Amount = totalDiscount,
                            Promotion = new EntityIdContainer().SetId(Settings.Default.ExternalIdPropName, discountId),
                        }
                    }
            };
        }
    }
}
