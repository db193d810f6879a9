/*
 * Turns an order item into a NewOrderRequestDish for the kiosk basket, with one path for compound
 * items built from a primary component and one for plain product items. Both paths build per-unit
 * product and group modifier lists and add up a modifiers price. Then, by products type, they
 * either place the dish into a matching kiosk combo group or match it to an existing basket dish.
 * The caller's usedId set and usedGroupId list are shared across calls and changed here, so one
 * basket dish or combo group is claimed by only one order item. The onlyGenerate flag matches
 * without recording those claims, and any other products type yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    public partial class OrderService : JsonRpcService, IOrderService
    {
        /// <summary>
        /// Builds the request dish for a compound order item, dividing modifier amounts and sums by
        /// the item amount so they describe one unit. For Combo the dish takes the id of a free
        /// combo group dish; for Dish it takes the id of a free equal basket dish, or stays without
        /// one.
        /// </summary>
        private NewOrderRequestDish GenerateCompoundProduct(
            BasketContent basketContent,
            IOrderCompoundItem orderProduct,
            HashSet<Guid> usedId,
            List<Guid> usedGroupId,
            ProductsType productsType,
            IOrderRootItem orderRootItem,
            bool isReadonly,
            bool onlyGenerate,
            NewOrderRequestPackage kioskCombo,
            int amount)
        {
            // Simple modifiers are common modifiers listed among the available simple ones, not
            // deleted and without a product group. The amount is divided as integers, so a
            // modifier amount of 5 on an item amount of 2 gives 2.
            var Modifiers = orderProduct.CommonModifiers.Where(m => orderProduct.AvailableCommonSimpleModifiers
                    .Any(s => s.Product.Id.Equals(m.Product.Id)))
                   .Where(mod => !mod.Deleted && mod.ProductGroup == null)
                   .Select(modifier => new NewOrderRequestProductModifier(
                       int.Parse(modifier.Amount.ToString())/(int)orderProduct.Amount,
                       modifier.ResultSum / (int)orderProduct.Amount,
                       modifier.Product.Id)).ToList();

            // Group modifiers are common modifiers found in some available group modifier's items,
            // not deleted and with a product group.
            var GroupModifiers = orderProduct.CommonModifiers.Where(m => orderProduct.AvailableCommonGroupModifiers
                                 .Any(g => g.Items.Any(i => i.Product.Id.Equals(m.Product.Id))))
                                .Where(mod => !mod.Deleted && mod.ProductGroup != null).Select(modifier =>
                                 new NewOrderRequestGroupModifier(
                                  modifier.ProductGroup.Id,
                                  modifier.Product.Id,
                                   int.Parse(modifier.Amount.ToString())/(int)orderProduct.Amount,
                                   modifier.ResultSum / (int)orderProduct.Amount)).ToList();
            // Primary component modifiers with a product group join the group list; those without
            // a group go into neither list.
            var FreeDeleteModifiers = orderProduct.PrimaryComponent.Modifiers
                                .Where(mod => !mod.Deleted && mod.ProductGroup != null).Select(modifier =>
                                 new NewOrderRequestGroupModifier(
                                  modifier.ProductGroup.Id,
                                  modifier.Product.Id,
                                   int.Parse(modifier.Amount.ToString())/(int)orderProduct.Amount,
                                   modifier.ResultSum / (int)orderProduct.Amount)).ToList();
            
            if (FreeDeleteModifiers.Any())
            {
                GroupModifiers.AddRange(FreeDeleteModifiers);
            }

            // Adds every ResultSum of the primary component modifiers and of the common modifiers,
            // with no filtering, on top of the component price.
            decimal modifiersPrice = default;
            foreach (var sum in orderProduct.PrimaryComponent.Modifiers.Select(s => s.ResultSum))
            {
                modifiersPrice += sum;
            }

            foreach (var sum in orderProduct.CommonModifiers.Select(s => s.ResultSum))
            {
                modifiersPrice += sum;
            }

            NewOrderRequestDish basketDish = null;

            switch (productsType)
            {
                case ProductsType.Combo:
                    {
                        // A combo line holds one unit at a per-unit price: a component sum of 300
                        // plus modifiers of 60 with amount 2 gives 180. kioskCombo must be
                        // non-null here because its Groups is read directly.
                        basketDish = new NewOrderRequestDish(orderProduct.PrimaryComponent.Product.Id, null,
                            orderRootItem.Id,
                            orderProduct.Size?.Id, 1, (orderProduct.PrimaryComponent.ResultSum + modifiersPrice) /
                                orderProduct.Amount, isReadonly, Modifiers, GroupModifiers,
                            GetFiscalDataForBasketItem(orderProduct.PrimaryComponent.Product.Id, 1));

                        // Candidate groups share the readonly flag, hold a dish that compares
                        // equal, and are not yet claimed.
                        var possibleItems = kioskCombo.Groups.Where(g => g.Dish.Readonly.Equals(isReadonly))
                            .Where(g => g.Dish.Equals(basketDish) && !usedGroupId.Contains(g.Id))
                            .ToList();

                        // The root item is recorded as used before matching, unless this is only a
                        // trial generation.
                        if (!onlyGenerate)
                        {
                            usedId.Add(orderRootItem.Id);
                        }

                        // Takes the first candidate whose dish id is set and unclaimed. With
                        // onlyGenerate the id is assigned but neither the group nor the dish id is
                        // recorded, so a later call can still claim them.
                        foreach (var group in possibleItems)
                        {
                            if (group.Dish.Id.HasValue)
                            {
                                if (!usedId.Contains(group.Dish.Id.Value))
                                {
                                    basketDish.Id = group.Dish.Id.Value;
                                    if (onlyGenerate)
                                    {
                                        break;
                                    }
                                    usedGroupId.Add(group.Id);
                                    usedId.Add(basketDish.Id.Value);
                                    break;
                                }
                            }
                        }
                        break;
                    }
                case ProductsType.Dish:
                    {
                        // A dish line keeps the full amount and the total price rather than a
                        // per-unit price.
                        basketDish = new NewOrderRequestDish(orderProduct.PrimaryComponent.Product.Id, null,
                            orderProduct.Id,
                            orderProduct.Size?.Id, orderProduct.Amount, orderProduct.PrimaryComponent.ResultSum +
                            modifiersPrice, isReadonly, Modifiers, GroupModifiers, GetFiscalDataForBasketItem(orderProduct.PrimaryComponent.Product.Id, orderProduct.Amount));

                        // Reuses the id of the first basket dish with the same readonly flag that
                        // compares equal and is unclaimed; nothing matches once the root item
                        // itself is in usedId. A null Dishes list also leaves the id null, so the
                        // dish goes in as new.
                        var tc = basketContent.Dishes?.Where(d => d.Readonly.Equals(isReadonly))
                            .FirstOrDefault(prod => prod.Equals(basketDish) && !usedId.Contains(orderRootItem.Id) && !usedId.Contains(prod.Id.Value))?.Id;
                        basketDish.Id = tc;

                        // Claims are recorded only for a real generation; a dish with no matched
                        // id records just the root item.
                        if (!onlyGenerate)
                        {
                            usedId.Add(orderRootItem.Id);
                            if (basketDish.Id.HasValue)
                            {
                                usedId.Add(basketDish.Id.Value);
                            }
                        }
                        break;
                    }
                // Any products type other than Combo or Dish yields null.
                default:
                    basketDish = null;
                    break;
            }

            return basketDish;
        }
        
        /// <summary>
        /// Builds the request dish for a plain product item. orderRootItem must be an
        /// IOrderProductItem, because the cast result is used without a null check.
        /// </summary>
        private NewOrderRequestDish GenerateDishProduct(
            BasketContent basketContent,
            IOrderRootItem orderRootItem,
            HashSet<Guid> usedId, List<Guid> usedGroupId,
            ProductsType productsType,
            bool isReadonly,
            int amount = 1,
            NewOrderRequestPackage kioskCombo = null,
            bool onlyGenerate = false)
        {
            var item = orderRootItem as IOrderProductItem;
            // Amounts are divided as decimals and rounded by Convert.ToInt32 to the nearest
            // integer, with ties going to even: 3 over 2 gives 2, and 5 over 2 also gives 2.
            var Modifiers = item.AssignedModifiers.Where(mod => !mod.Deleted && mod.ProductGroup == null)
                                .Select(modifier => new NewOrderRequestProductModifier(
                                    Convert.ToInt32(modifier.Amount / item.Amount),
                                    modifier.ResultSum / item.Amount,
                                    modifier.Product.Id)).ToList();
            var GroupModifiers = item.AssignedModifiers.Where(mod => !mod.Deleted && mod.ProductGroup != null).Select(modifier =>
                                new NewOrderRequestGroupModifier(
                                    modifier.ProductGroup.Id,
                                    modifier.Product.Id,
                                    Convert.ToInt32(modifier.Amount / item.Amount),
                                    modifier.ResultSum / item.Amount)).ToList();

            // The price adds the assigned modifier sums, deleted ones skipped.
            decimal modifiersPrice = default;
            foreach (var sum in item.AssignedModifiers.Where(s => !s.Deleted).Select(s => s.ResultSum))
            {
                modifiersPrice += sum;
            }

            NewOrderRequestDish basketDish = null;

            switch (productsType)
            {
                case ProductsType.Combo:
                    {
                        // Follows the same combo placement as the compound path: one unit at the
                        // per-unit price, with kioskCombo required.
                        basketDish = new NewOrderRequestDish(item.Product.Id, null,
                            orderRootItem.Id,
                            item.Size?.Id, 1, (item.ResultSum + modifiersPrice) / item.Amount, isReadonly,
                            Modifiers, GroupModifiers,
                            GetFiscalDataForBasketItem(item.Product.Id, 1));

                        var possibleItems = kioskCombo.Groups.Where(g => g.Dish.Readonly.Equals(isReadonly))
                            .Where(g => g.Dish.Equals(basketDish) && !usedGroupId.Contains(g.Id))
                            .ToList();

                        if (!onlyGenerate)
                        {
                            usedId.Add(orderRootItem.Id);
                        }

                        foreach (var group in possibleItems)
                        {
                            if (group.Dish.Id.HasValue)
                            {
                                if (!usedId.Contains(group.Dish.Id.Value))
                                {
                                    basketDish.Id = group.Dish.Id.Value;
                                    if (onlyGenerate)
                                    {
                                        break;
                                    }
                                    usedGroupId.Add(group.Id);
                                    usedId.Add(basketDish.Id.Value);
                                    break;
                                }
                            }
                        }

                        break;
                    }
                case ProductsType.Dish:
                    {
                        // A product counts as weighted when its id appears in
                        // MenuLoader.WeightAndPieceDishes with the second tuple value true. A
                        // weighted dish is sent as readonly whatever isReadonly says.
                        bool isWeighted = MenuLoader.WeightAndPieceDishes.Where(x => x.Item2).Any(x => x.Item1.Equals(item.Product.Id));

                        basketDish = new NewOrderRequestDish(item.Product.Id, null,
                            orderRootItem.Id,
                            item.Size?.Id, item.Amount,
                            item.ResultSum + modifiersPrice, isWeighted || isReadonly, Modifiers, GroupModifiers,
                            GetFiscalDataForBasketItem(item.Product.Id, item.Amount));
                        // Copies the basket dishes into a list; unlike the compound path, Dishes
                        // must be non-null here because the List constructor throws on null.
                        var basketDishes = new List<NewOrderRequestDish>(basketContent.Dishes);

                        // A basket dish already tied to the same remote item is taken first, and
                        // its id and readonly flag are copied as they are.
                        var existDish =
                            basketDishes.FirstOrDefault(d => d.RemoteItemId is { } && d.RemoteItemId.Value.Equals(basketDish.RemoteItemId.Value));

                        if (existDish != null)
                        {
                            basketDish.Id = existDish.Id;
                            basketDish.Readonly = existDish.Readonly;
                        }
                        
                        // Without such a link, the dish falls back to matching by equality.
                        if (!basketDish.Id.HasValue)
                        {
                            // Non-weighted dishes must share the readonly flag; weighted ones may
                            // match a basket dish with either flag.
                            if (!isWeighted)
                            {
                                basketDishes = basketDishes.Where(d => d.Readonly.Equals(basketDish.Readonly)).ToList();
                            }

                            // Uses the same rule as the compound path: the first equal, unclaimed
                            // dish, and none once the root item is already used.
                            basketDish.Id = basketDishes?.FirstOrDefault(prod => prod.Equals(basketDish) && !usedId.Contains(orderRootItem.Id)
                                 && !usedId.Contains(prod.Id.Value))?.Id;
                        }

                        // Claims are recorded only for a real generation; an unmatched dish
                        // records only the root item.
                        if (!onlyGenerate)
                        {
                            usedId.Add(orderRootItem.Id);

                            if (basketDish.Id.HasValue)
                            {
                                usedId.Add(basketDish.Id.Value);
                            }
                        }

                        break;
                    }
                // Any products type other than Combo or Dish yields null.
                default:
                    basketDish = null;
                    break;
            }

            return basketDish;
        }

        private const string BasketContent = "basketContent";
    }
}
