/*
 * Brings the dishes and combos already in an open order in line with the kiosk's edited basket,
 * making every change through the IEditSession passed in. CheckOrdersPackage finds the order's
 * combo for a kiosk package. It then either rebuilds the combo through RecreateCombo, or converts
 * each group dish to basket form and hands both versions to CheckOrderDishSizeAndModifiers before
 * syncing the amounts. The dish check changes the size, then deletes, adds and re-amounts group
 * modifiers. Its errors are logged and swallowed, while a failed rebuild always ends as a
 * JsonRpcException that passes up through CheckOrdersPackage.
 */
using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using Get.KioskData.Enums;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Transport.Models.SubmitBasket;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    public partial class OrderRpcService
    {
        /// <summary>
        /// Проверка добавки/блюда на соответствие размера и внесенным модификаторам
        /// </summary>
        /// <param name="iikoItem">Блюдо в заказе</param>
        /// <param name="kioskDishFromIikoItem">Блюдо в заказе, приведенное к виду корзины киоска</param>
        /// <param name="kioskDish">Блюдо из корзины киоска</param>
        private void CheckOrderDishSizeAndModifiers(IEditSession session, IOrderRootItem iikoItem,
            NewOrderRequestDish kioskDishFromIikoItem, NewOrderRequestDish kioskDish, IOrder order)
        {
            // Any failure in the dish check is logged as a warning and swallowed, so the calling
            // combo check carries on with its other groups. Session edits already made before the
            // failure are not undone here.
            try
            {
                var product = PluginContext.Operations.TryGetProductById(kioskDish.ProductId);

                // The size changes only when the kiosk sends one that differs, so a null kiosk
                // size keeps the existing size. For example, order size S and kiosk size M changes
                // the size, while order size S and kiosk null changes nothing.
                if (kioskDish.Size.HasValue && kioskDishFromIikoItem.Size != kioskDish.Size)
                {
                    var productSize = PluginContext.Operations.TryGetProductSizeById((Guid)kioskDish.Size);
                    session.ChangeOrderCookingItemSize(productSize, iikoItem as IOrderCookingItem, (IOrderStub)order);

                    PluginContext.Log.Info($"Changing size for product {product.Name} {product.Id}");
                }

                // Modifiers to delete are those on the order item whose product the kiosk dish no
                // longer lists, and an empty kiosk list deletes them all. Example: order has A and
                // B, kiosk has B and C, so only A is deleted.
                var deleteGModifiers = kioskDish.GroupModifiers.Count == 0
                    ? kioskDishFromIikoItem.GroupModifiers
                    : kioskDishFromIikoItem.GroupModifiers.Where(x => kioskDish.GroupModifiers.All(y => y.ProductId != x.ProductId)).ToList();
                // itemModifiers holds the item's current modifiers. A product item supplies its
                // assigned modifiers, and a compound item supplies its common modifiers plus those
                // of its primary component. The list is built before any deletion and is reused by
                // the add and change steps below.
                var isSimpleItem = false;
                var itemModifiers = new List<IOrderModifierItem>();
                IOrderProductItem orderProductItem = null;
                IOrderCompoundItem orderCompoundItem = null;

                if (iikoItem is IOrderProductItem prItem)
                {
                    isSimpleItem = true;
                    orderProductItem = prItem;
                    itemModifiers = prItem.AssignedModifiers.ToList();
                }
                else
                {
                    if (iikoItem is IOrderCompoundItem compItem)
                    {
                        orderCompoundItem = compItem;
                        itemModifiers = compItem.CommonModifiers.ToList();
                        if (compItem.PrimaryComponent.Modifiers.Any())
                        {
                            itemModifiers.AddRange(compItem.PrimaryComponent.Modifiers);
                        }
                    }
                }
                if (isSimpleItem)
                {
                    foreach (var deleteGItem in deleteGModifiers)
                    {

                        // The existing modifier is matched to the basket one by product id.
                        var m = itemModifiers.FirstOrDefault(x => x.Product.Id == deleteGItem.ProductId);

                        // A printed item needs the printed-deletion call with a reason and
                        // write-off options. It uses the first active removal type whose write-off
                        // type is None, so nothing is written off. First throws if no such type
                        // exists, which lands in the outer catch.
                        if (iikoItem.PrintTime != null)
                        {
                            var r = PluginContext.Operations.GetActiveRemovalTypes().First(x => x.WriteoffType == Resto.Front.Api.Data.Orders.WriteoffType.None);
                            session.DeletePrintedOrderModifierItem("Order changed from kiosk", WriteoffOptions.WithoutWriteoff(r), order,
                                orderProductItem,
                                m);
                        }
                        else
                        {
                            session.DeleteOrderModifierItem(order, orderProductItem, m);
                        }
                    }
                }
                else
                {
                    foreach (var deleteGItem in deleteGModifiers)
                    {
                        // The compound branch mirrors the product branch but passes the compound
                        // item, whose modifiers may sit on the item or its primary component.
                        var m = itemModifiers.FirstOrDefault(x => x.Product.Id == deleteGItem.ProductId);
                        if (iikoItem.PrintTime != null)
                        {

                            var r = PluginContext.Operations.GetActiveRemovalTypes().First(x => x.WriteoffType == Resto.Front.Api.Data.Orders.WriteoffType.None);
                            session.DeletePrintedOrderModifierItem("Order changed from kiosk", WriteoffOptions.WithoutWriteoff(r), order, orderCompoundItem,
                                m);

                        }
                        else
                        {
                            session.DeleteOrderModifierItem(order, orderCompoundItem, m);
                        }
                    }
                }


                // Modifiers to add are kiosk ones whose product is not on the item yet. Continuing
                // the example, C is added, and B is left to the amount step.
                var addGModifiers = kioskDish.GroupModifiers?.Where(x => itemModifiers.All(y => x.ProductId != y.Product.Id)).ToList();
                if (addGModifiers != null)
                    foreach (var newOrderRequestGroupModifier in addGModifiers)
                    {

                        // Simple and group modifier groups go to different fill helpers. For a
                        // compound item the helper also gets the product and the primary
                        // component, so the modifier is attached there.
                        if (IsSimpleModifierGroup(newOrderRequestGroupModifier.GroupId))
                        {
                            if (isSimpleItem)
                            {
                                FillOrderItemsSimpleModifier(newOrderRequestGroupModifier, session, order, iikoItem as IOrderProductItem, kioskDish.Size);
                            }
                            else
                            {
                                var orderModifierItem = itemModifiers.FirstOrDefault(x => x.Product.Id == newOrderRequestGroupModifier.ProductId);
                                FillOrderItemsSimpleModifier(newOrderRequestGroupModifier, product, session, (iikoItem as IOrderCompoundItem).PrimaryComponent, order,
                                    iikoItem as IOrderCompoundItem, kioskDish.Size);
                            }

                        }
                        else
                        {
                            if (isSimpleItem)
                            {
                                FillOrderItemsGroupModifier(newOrderRequestGroupModifier, session, order, iikoItem as IOrderProductItem, kioskDish.Size);
                            }
                            else
                            {
                                var orderModifierItem = itemModifiers.FirstOrDefault(x => x.Product.Id == newOrderRequestGroupModifier.ProductId);
                                FillOrderItemsGroupModifier(newOrderRequestGroupModifier, product, session, (iikoItem as IOrderCompoundItem).PrimaryComponent, order,
                                    iikoItem as IOrderCompoundItem, kioskDish.Size);
                            }

                        }
                    }
                // Modifiers to re-amount are kiosk ones that already exist in the basket-form item
                // with a different amount. Example: B has amount 1 in the order and 2 in the
                // kiosk, so it is set to 2. C is absent from the basket form and is excluded.
                var changeGModifiers = kioskDish.GroupModifiers?.Where(x => deleteGModifiers.All(y => x.ProductId != y.ProductId) &&
                                                                            kioskDishFromIikoItem.GroupModifiers.FirstOrDefault(y => y.ProductId == x.ProductId && y.Amount != x.Amount) != null).ToList();
                if (changeGModifiers != null)
                    foreach (var item in changeGModifiers)
                    {
                        if (isSimpleItem)
                        {
                            var orderModifierItem = itemModifiers.FirstOrDefault(x => x.Product.Id == item.ProductId);
                            // The amount is set to the kiosk value, not increased by the
                            // difference.
                            session.ChangeOrderModifierItemAmount(item.Amount, order, iikoItem as IOrderProductItem, orderModifierItem);
                        }
                        else
                        {
                            var orderModifierItem = itemModifiers.FirstOrDefault(x => x.Product.Id == item.ProductId);
                            session.ChangeOrderModifierItemAmount(item.Amount, order, iikoItem as IOrderCompoundItem, orderModifierItem);
                        }
                    }

            }
            catch (Exception e)
            {
                // The log uses the kiosk dish's order item id, so a failing dish can be traced to
                // its order item.
                PluginContext.Log.Warn($"CheckOrderDishSizeAndModifiers [{kioskDish.IikoOrderItemId}] error\n {e}");
            }
        }

        /// <summary>
        /// Reconciles one kiosk package with its combo in the order. Any group without an order
        /// item id, or with an id that no longer matches an order item, rebuilds the whole combo.
        /// Otherwise each dish is aligned and the amount is synced. Returns a value only when the
        /// combo was rebuilt, and null otherwise; a failed rebuild throws, so the basket is not
        /// submitted.
        /// </summary>
        private CreatedOrderItemInfo CheckOrdersPackage(BasketContent basketContent, IEditSession session,
            NewOrderRequestPackage package, IOrder order, HashSet<Guid> usedId,
            List<Guid> usedGroupId, Dictionary<Guid, List<DishBehaviorFlag>> readonlyDishBehaviorFlagsById)
        {
            try
            {
                // First throws when no combo has this id. The generic catch then logs the error
                // and returns null, so that package is skipped rather than failing the basket.
                var combo = order.Combos.First(x => x.Id == package.IikoOrderItemId);
                PluginContext.Log.Info($"Check combo: { combo.Name}.");
                //No iikoOrderItemId
                if (package.Groups.Any(x => !x.Dish.IikoOrderItemId.HasValue))
                    return RecreateCombo(session, combo, package, order);

                //Not mathed groups or dishs
                foreach (var group in package.Groups)
                {
                    // Each group dish must still point to an item in the order, and one missing
                    // item is enough to rebuild the combo.
                    var iikoItem = order.Items.FirstOrDefault(x => x.Id == group.Dish.IikoOrderItemId);
                    if (iikoItem == null)
                        return RecreateCombo(session, combo, package, order);

                    // The order item is converted to basket form only to be compared with the
                    // kiosk dish field by field; it claims no ids, so the answer still lists the
                    // item under its combo.
                    var kioskDish = GenerateDishProduct(basketContent, iikoItem, usedId, usedGroupId, ProductsType.Dish, readonlyDishBehaviorFlagsById.TryGetValue(iikoItem.Id, out var flags) ? flags : new List<DishBehaviorFlag>(), 1, onlyGenerate: true);
                    // Errors inside the dish check are logged there and never reach the catches
                    // below, so they do not trigger a rebuild.
                    CheckOrderDishSizeAndModifiers(session, iikoItem, kioskDish, group.Dish, order);
                }

                //Change amount
                if (combo.Amount != package.Amount)
                {
                    // Every cooking item in the combo's groups gets the new amount before the
                    // combo itself does. Example: combo amount 1 and package amount 2 set each
                    // group item to 2, then the combo to 2.
                    PluginContext.Log.Info($"Changed amount of combo '{combo.Name}'({combo.Id}) from {combo.Amount} to {package.Amount}");

                    foreach (var orderRootItemId in combo.OrderRootItemsByGroups.Values)
                    {
                        var item = order.Items.FirstOrDefault(i => i.Id.Equals(orderRootItemId));
                        session.ChangeOrderCookingItemAmount(package.Amount, item as IOrderCookingItem, order);
                    }
                    session.ChangeComboAmount(package.Amount, combo, order);
                }

            }
            catch (JsonRpcException)
            {
                // Only a JsonRpcException, which is what RecreateCombo throws, escapes this
                // method, and any other error counts as nothing rebuilt.
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Warn($"Check package item [{package.IikoOrderItemId}] error \n {e}");
                return null;
            }

            return null;
        }

        /// <summary>
        /// Deletes the combo and every item in its groups, then builds the package again from the
        /// kiosk data for the order's first guest. It returns what CreateOrderItemPackage returns.
        /// </summary>
        private CreatedOrderItemInfo RecreateCombo(IEditSession session,
            IOrderCombo combo, NewOrderRequestPackage package, IOrder order)
        {
            try
            {
                // Guests[0] assumes the order has at least one guest; an empty list throws into
                // the catch and nothing is rebuilt. The catch fails the basket, so a combo deleted
                // here is never submitted without its rebuild.
                var guest = order.Guests[0];
                // The logged item ids come from the combo before it is deleted.
                PluginContext.Log.Info($"Recreate combo: {combo.Name}({combo.Id}) [{string.Join("; ", combo.OrderRootItemsByGroups.Values)}]");

                // The combo is deleted first, and its items are then resolved from the ids it
                // held. First throws if an id no longer matches an order item, which ends in the
                // catch.
                session.DeleteOrderCombo(combo, order);
                var itemsForDelete = combo.OrderRootItemsByGroups.Values
                    .Select(x => order.Items.First(y => y.Id == x))
                    .ToList();
                if (itemsForDelete != null)
                    foreach (var orderRootItem in itemsForDelete)
                    {
                        if (orderRootItem is IOrderProductItem orderProductItem)
                        {
                            PluginContext.Log.Info($"Delete combo dish: {orderProductItem.Product.Name} ({orderRootItem.Id})");
                        }
                        else
                        {
                            if (orderRootItem is IOrderCompoundItem orderCompoundItem)
                            {
                                PluginContext.Log.Info($"Delete combo dish: {orderCompoundItem.PrimaryComponent.Product.Name} ({orderRootItem.Id})");
                            }
                        }

                        // Printed items are removed with a reason and a removal type whose
                        // write-off type is None, and unprinted items are simply deleted.
                        if (orderRootItem.PrintTime != null)
                        {
                            var r = PluginContext.Operations.GetActiveRemovalTypes().First(x => x.WriteoffType == Resto.Front.Api.Data.Orders.WriteoffType.None);
                            session.DeletePrintedOrderItems("Order changed from kiosk", WriteoffOptions.WithoutWriteoff(r), order,
                                new List<IOrderRootItem> { orderRootItem });
                        }
                        else
                        {
                            session.DeleteOrderItem(order, orderRootItem);
                        }
                    }

                // The guest read before the deletions receives the rebuilt package.
                return CreateOrderItemPackage(package, session, order, guest);
            }
            catch (Exception e)
            {
                PluginContext.Log.Warn($"Check package item [{package.IikoOrderItemId}] error \n {e}");
                // An existing JsonRpcException is rethrown as it is, and any other error is
                // wrapped in a new one carrying its message.
                throw e as JsonRpcException ?? new JsonRpcException(-27000, e.Message, null);
            }
        }
    }
}
