/*
 * Builds gift lines in a Front API edit session from menu item DTOs. AddGiftOrderItem finds the
 * active product by number, prices it through its percent discount, and adds either a plain
 * product item or, when the product has a template, a compound item with a primary component. It
 * then calls the matching FillOrderItemModifiers overload, which picks the required or requested
 * simple and group modifiers and passes each one to a method that settles its amount and price and
 * adds it. Every modifier lookup uses the shared price category of the host terminals group.
 */
using System;
using System.Linq;
using ObriRel.SyveTor.DTOs;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;

namespace ObriRel.SyveTor
{
    internal class Helpers
    {
        /// <summary>
        /// Evaluated once, when the type is initialised, and reused by every modifier lookup below.
        /// </summary>
        public static readonly IPriceCategory PriceCategory = PluginContext.Operations.GetHostTerminalsGroup().PriceCategory;

        /// <summary>
        /// BaseUtcOffset is the standard offset, so daylight saving time is not reflected in the
        /// result.
        /// </summary>
        internal static String GetTimeZone()
        {
            // The custom "hh\:mm" format drops the sign, so it is added back by hand: an offset of
            // -05:00 gives "-05:00", and an offset of +03:00 gives "03:00".
            string timeZone = (System.TimeZoneInfo.Local.BaseUtcOffset < TimeSpan.Zero ? "-" : "") + System.TimeZoneInfo.Local.BaseUtcOffset.ToString(@"hh\:mm");
            // A missing sign means the offset is zero or positive, so "+" is added. This gives
            // "GMT+03:00" or "GMT-05:00".
            return "GMT" + ( timeZone.StartsWith("-") ? "" : "+" ) + timeZone;
        }

        private decimal GetPriceOfGiftProduct(MenuItemDTO item, IProduct product)
        {
            // Only the first discount whose Type equals "percent", ignoring case, is used. Any
            // other discounts on the item are skipped.
            var discount = item.Discounts.FirstOrDefault(x => string.Equals(x.Type, "percent", StringComparison.InvariantCultureIgnoreCase));

            if (discount == null)
            {
                throw new InvalidOperationException("Gift item should have discount with Type \"percent\"");
            }

            // Value is a percentage of the catalogue price. For example, a price of 200 with Value
            // 15 gives a discount of 30 and a result of 170, and Value 100 gives a result of 0.
            decimal discountAmount = (product.Price / 100m) * discount.Value;
            decimal priceWithDiscount = product.Price - discountAmount;

            PluginContext.Log.Info($"{nameof(GetPriceOfGiftProduct)}, discount sum: {discountAmount}, item price with discount: {priceWithDiscount}");

            return priceWithDiscount;
        }

        internal object AddGiftOrderItem(MenuItemDTO item, IEditSession session, IOrderStub order,
            IOrderGuestItemStub orderGuestItem)
        {
            // The product is matched on its Number against ItemNumber, and the first active match
            // wins.
            var product = PluginContext.Operations.GetActiveProducts().FirstOrDefault(i => i.Number == item.ItemNumber);
            // A quantity of zero or less becomes 1, so a line is still added.
            var amount = item.Quantity <= 0 ? 1 : item.Quantity;

            if (product == null)
            {
                throw new Exception("Product with number " + item.ItemNumber + " not found.");
            }

            // Compound products take their default size from the template's scale, and plain
            // products take it from their own scale.
            var productSize = product.Template != null ? product.Template.Scale?.DefaultSize : product?.Scale?.DefaultSize;

            var itemBasePrice = GetPriceOfGiftProduct(item, product);

            PluginContext.Log.Info($"Adding {product.Name} of count {amount} with price {itemBasePrice}");

            // Plain products get the discounted price directly on the product line, and their
            // modifiers are attached to that line.
            if (product.Template == null)
            {
                var priceProductOrderStub = session.AddOrderProductItem(amount, product, order, orderGuestItem, productSize,
                    OrderItemCourse.Auto, itemBasePrice);

                FillOrderItemModifiers(item, session, order, priceProductOrderStub, product);

                return priceProductOrderStub;
            }
            
            // For compound products, the discounted price goes on the primary component instead.
            IOrderCompoundItemStub orderCompoundItem = session.AddOrderCompoundItem(product, order, orderGuestItem, productSize, OrderItemCourse.Auto);

            IOrderCompoundItemComponentStub primary = session.AddPrimaryComponent(product, order, orderCompoundItem, itemBasePrice);

            // The amount is set only after the compound item and its component exist, because
            // AddOrderCompoundItem takes no amount.
            session.ChangeOrderCookingItemAmount(amount, orderCompoundItem as IOrderCookingItemStub, order);

            PluginContext.Log.Info($"And it is compound: {product.Template.Name} with price {itemBasePrice}");

            FillOrderItemModifiers(item, product, session, primary, order, orderCompoundItem);

            return orderCompoundItem;
        }

        /// <summary>
        /// Handles plain product lines. A simple modifier is chosen when its minimum is above zero
        /// or when a requested modifier has the same product number. Each chosen one is added with
        /// that request, or with null when none matches.
        /// </summary>
        private void FillOrderItemModifiers(MenuItemDTO item, IEditSession session, IOrderStub orderStub, IOrderProductItemStub productStub, IProduct product)
        {
            // Every modifier allowed at all (maximum above zero) is a candidate. It is added when
            // required or when requested.
            var allowedSimpleModifiers = product.GetSimpleModifiers(PriceCategory)?.Where(x => x.MaximumAmount > 0).ToList();

            allowedSimpleModifiers?.Where(x => x.MinimumAmount > 0 ||
                                                ( item.Modifiers != null && item.Modifiers.Any(y => y.ItemNumber == x.Product.Number) ))
                .ToList().ForEach(requiredSimpleModifier =>
                    FillOrderItemsSimpleModifier(
                        requiredSimpleModifier, item.Modifiers?.FirstOrDefault(y => y.ItemNumber == requiredSimpleModifier.Product.Number),
                        session, orderStub, productStub));

            var allowedGroupModifiers = product.GetGroupModifiers(PriceCategory)?.Where(x => x.MaximumAmount > 0).ToList();

            // A group is chosen when its minimum is above zero or when any of its children was
            // requested. Only the first requested modifier that matches one of the group's
            // children is passed on, so each group adds one child.
            allowedGroupModifiers?.Where(x => x.MinimumAmount > 0 || ( item.Modifiers != null && x.Items.Any(z => item.Modifiers
                                                                                  .Any(y => y.ItemNumber == z.Product.Number)) ))
                .ToList().ForEach(requiredGroupModifier =>
                    FillOrderItemsGroupModifier(requiredGroupModifier,
                    item.Modifiers != null ? item.Modifiers.FirstOrDefault(y => requiredGroupModifier.Items.Any(x => x.Product.Number == y.ItemNumber)) : null,
                    session, orderStub, productStub));
        }

        private void FillOrderItemsSimpleModifier(ISimpleModifier modifier, MenuItemDTO modifierDto,IEditSession session, IOrderStub orderStub, IOrderProductItemStub productStub)
        {
            // The amount falls back from DefaultAmount to MinimumAmount, and a request overrides
            // it. For example, a default of 0 with a minimum of 2 gives 2, and a requested
            // quantity of 0 ends up as 1 through the clamp below.
            int amount = modifier.DefaultAmount == 0 ? modifier.MinimumAmount : modifier.DefaultAmount;
            decimal? itemPrice = null;

            if (modifierDto != null)
            {
                amount = modifierDto.Quantity;

                // The request's price replaces the price only when a request exists. Otherwise it
                // stays null.
                itemPrice = modifierDto.Price;
            }

            amount = amount <= 0 ? 1 : amount;

            session.AddOrderModifierItem(amount, modifier.Product, null, orderStub, productStub, null, itemPrice);
        }

        private void FillOrderItemsGroupModifier(IGroupModifier groupModifier, MenuItemDTO modifierDto, IEditSession session, IOrderStub orderStub, IOrderProductItemStub productStub)
        {
            // A request selects the child with the same product number. Without a request, the
            // first child with a default amount above zero is taken.
            IChildModifier child = modifierDto == null ? groupModifier.Items.FirstOrDefault(x => x.DefaultAmount > 0) : groupModifier.Items.FirstOrDefault(x => x.Product.Number == modifierDto.ItemNumber);

            if (child == null)
            {
                // If nothing matches, the group's first child is used. First() throws when the
                // group has no children.
                child = groupModifier.Items.First();
            }

            // A child with a zero default takes the group's minimum, so for example a minimum of 1
            // gives 1.
            int amount = child.DefaultAmount == 0 ? groupModifier.MinimumAmount : child.DefaultAmount;
            decimal? itemPrice = null;

            if (modifierDto != null)
            {
                amount = modifierDto.Quantity;
                itemPrice = modifierDto.Price;
            }

            amount = amount <= 0 ? 1 : amount;

            // The group's ProductGroup is passed with the child, unlike simple modifiers, which
            // pass null.
            session.AddOrderModifierItem(amount, child.Product, groupModifier.ProductGroup, orderStub, productStub, null, itemPrice);
        }

        /// <summary>
        /// Compound-item version of the selection above. It applies the same rules for choosing
        /// modifiers and requests, but also passes the product and both compound stubs on to the
        /// per-modifier methods.
        /// </summary>
        private void FillOrderItemModifiers(MenuItemDTO item, IProduct product, 
            IEditSession session, IOrderCompoundItemComponentStub primaryComponent, IOrderStub orderStub, IOrderCompoundItemStub cookingItemCompound)
        {
            var allowedSimpleModifiers = product.GetSimpleModifiers(PriceCategory)?.Where(x => x.MaximumAmount > 0).ToList();

            allowedSimpleModifiers?.Where(x => x.MinimumAmount > 0 ||
                                                ( item.Modifiers != null && item.Modifiers.Any(y => y.ItemNumber == x.Product.Number) ))
                .ToList().ForEach(requiredSimpleModifier =>
                    FillOrderItemsSimpleModifier(requiredSimpleModifier,
                    item.Modifiers?.FirstOrDefault(y => y.ItemNumber == requiredSimpleModifier.Product.Number),
                    product,
                    session, primaryComponent, orderStub, cookingItemCompound));

            var allowedGroupModifiers = product.GetGroupModifiers(PriceCategory)?.Where(x => x.MaximumAmount > 0).ToList();

            allowedGroupModifiers?.Where(x => x.MinimumAmount > 0 || ( item.Modifiers != null && x.Items.Any(z => item.Modifiers
                                                                                  .Any(y => y.ItemNumber == z.Product.Number)) ))
                .ToList().ForEach(requiredGroupModifier =>
                    FillOrderItemsGroupModifier(requiredGroupModifier,
                    item.Modifiers != null ? item.Modifiers.FirstOrDefault(y => requiredGroupModifier.Items.Any(x => x.Product.Number == y.ItemNumber)) : null,
                    product,
                    session, primaryComponent, orderStub, cookingItemCompound));
        }

        private void FillOrderItemsSimpleModifier(ISimpleModifier modifier, MenuItemDTO modifierDto, IProduct product,
            IEditSession session, IOrderCompoundItemComponentStub primaryComponent, IOrderStub orderStub, IOrderCompoundItemStub cookingItemCompound)
        {
            var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.Product.Id);

            // The sales list starts with the product's own simple modifiers and gains the
            // template's common ones below. The splittable list holds only the template's
            // splittable modifiers.
            var salesModifierList = product.GetSimpleModifiers(PriceCategory).ToList();
            
            var splittableModifierList = new System.Collections.Generic.List<ISimpleModifier>();

            int amount = modifier.DefaultAmount == 0 ? modifier.MinimumAmount : modifier.DefaultAmount;
            decimal? itemPrice = null;

            if (modifierDto != null)
            {
                amount = modifierDto.Quantity;

                itemPrice = modifierDto.Price;
            }
            
            amount = amount <= 0 ? 1 : amount;

            // Plain products get no template modifiers, so their splittable list stays empty.
            if (product.Template != null)
            {
                var templateCommonModifiers = PluginContext.Operations.GetCommonSimpleModifiers(product.Template, PriceCategory);

                salesModifierList.AddRange(templateCommonModifiers);

                var templateSplittableModifiers = PluginContext.Operations.GetSplittableSimpleModifiers(product.Template, PriceCategory);

                splittableModifierList.AddRange(templateSplittableModifiers);
            }

            // Membership is tested by product Id. The sales list is checked first, so a modifier
            // found there goes on the whole compound item, even if it is also splittable.
            if (product != null && primaryComponent != null && modifierProduct != null && salesModifierList.Any(m => m.Product.Id == modifierProduct.Id))
            {
                PluginContext.Log.Info($"Trying to add {product.Name} | Mod Id: {modifier.Product.Id} | of count {amount}.");
                session.AddOrderModifierItem(amount, modifierProduct, null, orderStub, cookingItemCompound, null, itemPrice);
            }
            else if (product != null && primaryComponent != null && modifierProduct != null && splittableModifierList.Any(m => m.Product.Id == modifierProduct.Id))
            {
                PluginContext.Log.Info($"Trying to add {product.Name} | Mod Id: {modifier.Product.Id} | of count {amount}.");
                // Splittable modifiers go on the primary component instead of on the compound
                // item.
                session.AddOrderModifierItem(amount, modifierProduct, null, orderStub, primaryComponent, null, itemPrice);
            }
            else
            {
                // When the modifier is in neither list, or cannot be resolved, only this log line
                // is written and nothing is added.
                PluginContext.Log.Info(
                    $"No modifier found, trying to add Mod Id: {modifier.Product.Id} of count {amount}. Adding modifier name as comment...");
            }
        }

        private void FillOrderItemsGroupModifier(IGroupModifier groupModifier, MenuItemDTO modifierDto, IProduct product,
            IEditSession session, IOrderCompoundItemComponentStub primaryComponent, IOrderStub orderStub, IOrderCompoundItemStub cookingItemCompound)
        {
            var salesModifierList = product.GetGroupModifiers(PriceCategory).ToList();
            var splittableModifierList = new System.Collections.Generic.List<IGroupModifier>();

            // The child is chosen the same way as in the plain-product group method, and the same
            // fallback to the first child applies.
            IChildModifier child = modifierDto == null ? groupModifier.Items.FirstOrDefault(x => x.DefaultAmount > 0) : groupModifier.Items.FirstOrDefault(x => x.Product.Number == modifierDto.ItemNumber);

            if (child == null)
            {
                child = groupModifier.Items.First();
            }

            // The chosen child's product is resolved by Id. A null result sends control to the
            // final branch, which only logs.
            var modifierProduct = PluginContext.Operations.TryGetProductById(child.Product.Id);

            int amount = child.DefaultAmount == 0 ? groupModifier.MinimumAmount : child.DefaultAmount;
            decimal? itemPrice = null;

            if (modifierDto != null)
            {
                amount = modifierDto.Quantity;
                itemPrice = modifierDto.Price;
            }

            amount = amount <= 0 ? 1 : amount;

            if (product.Template != null)
            {
                var templateCommonModifiers = PluginContext.Operations.GetCommonGroupModifiers(product.Template, PriceCategory);

                salesModifierList.AddRange(templateCommonModifiers);

                var templateSplittableModifiers = PluginContext.Operations.GetSplittableGroupModifiers(product.Template, PriceCategory);

                splittableModifierList.AddRange(templateSplittableModifiers);
            }

            // A group matches when any of its children has the resolved product's Id. The parent
            // from TryGetParent is passed as the modifier's group.
            if (product != null && primaryComponent != null && modifierProduct != null && salesModifierList.Any(m => m.Items.Any(cm => cm.Product.Id == modifierProduct.Id)))
            {
                PluginContext.Log.Info($"Trying to add {product.Name} | Mod Id: {child.Product.Id} | of count {amount}.");
                session.AddOrderModifierItem(amount, modifierProduct, modifierProduct.TryGetParent(), orderStub, cookingItemCompound, null, itemPrice);
            }
            else if (product != null && primaryComponent != null && modifierProduct != null && splittableModifierList.Any(m => m.Items.Any(cm => cm.Product.Id == modifierProduct.Id)))
            {
                PluginContext.Log.Info($"Trying to add {product.Name} | Mod Id: {child.Product.Id} | of count {amount}.");
                // Splittable group modifiers attach to the primary component, as with simple ones.
                session.AddOrderModifierItem(amount, modifierProduct, modifierProduct.TryGetParent(), orderStub, primaryComponent, null, itemPrice);
            }
            else
            {

                PluginContext.Log.Info(
                    $"No modifier found, trying to add Mod Id: {child.Product.Id} of count {amount}. Adding modifier name as comment...");
            }
        }
    }
}
