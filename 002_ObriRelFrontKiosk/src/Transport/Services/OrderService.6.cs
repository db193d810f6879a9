/*
 * Part of the kiosk's order service: it reconciles a combo that is already in a front order with
 * the package the kiosk sent for it. CheckOrdersPackage finds the combo by the package's remote id
 * and compares each group's dish with the matching order item. If any group cannot be matched,
 * RecreateCombo deletes the combo and its items and rebuilds it from the package. If every group
 * matches, each item's size and modifiers are checked and the amounts are brought in line with the
 * package. All changes go through the edit session that the caller supplies, and failures from the
 * rebuild reach the JSON-RPC caller as JsonRpcException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using ObriRel.Front.Kiosk.Data;
using ObriRel.Front.Kiosk.Data.Attributes;
using ObriRel.Front.Kiosk.Transport.Contexts;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Newtonsoft.Json.Linq;
using ObriRel.Front.Kiosk.Data.Extensions;
using ObriRel.Front.Kiosk.Services;
using Resto.Data;
using Resto.Front.Api;
using Resto.Front.Api.Data.Operations;
using Resto.Front.Api.Data.Orders;
using JsonRpcService = AustinHarris.JsonRpc.JsonRpcService;
using Resto.Front.Api.Data.Payments;
using ObriRel.Front.Kiosk.Data.Extensions.Json.Parsers;
using Order = Resto.Front.Api.Data.Orders.Order;
using Get.Provider.Fiscal.Contracts.Orders;
using Get.Provider.Fiscal.Contracts;
using Sentry;
using ObriRel.Front.Kiosk.Cache;
using ObriRel.Front.Kiosk.Cache.Interfaces;
using ObriRel.Front.Kiosk.DTO;
using LogLevel = ObriRel.Front.Kiosk.Log.LogLevel;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Data.Common;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    /// <summary>
    /// Сервис заказов
    /// </summary>
    public partial class OrderService : JsonRpcService, IOrderService
    {
        private const string Recreate = "recreateToDelivery";
        private const string BasketContent = "basketContent";

        /// <summary>
        /// Uses one edit session for every change to one combo. The same usedId and usedGroupId
        /// collections are passed to each conversion, so all the conversions for the basket work on
        /// shared tracking state.
        /// </summary>
        private void CheckOrdersPackage(BasketContent basketContent, Resto.Front.Api.Editors.IEditSession session,
            NewOrderRequestPackage package, IOrder order, HashSet<Guid> usedId,
            List<Guid> usedGroupId)
        {
            try
            {
                
                // First throws if the order has no combo with this id. The general catch below
                // then only logs a warning, so the basket carries on with this package unchanged.
                var combo = order.Combos.First(x => x.Id == package.RemoteItemId);
                PluginContext.Log.Info("Check combo: " + combo.Name + ".");
                
                // A group dish without a RemoteItemId cannot be matched to an order item. The
                // whole combo is rebuilt instead of being patched group by group.
                var any = package.Groups.Any(x => x.Dish.RemoteItemId == null);
                if (any)
                {
                    //Рекриейтим комбо если есть в комплексах нет в общем списке
                    RecreateCombo(session, combo, package, order);
                    return;
                }

                //Коллекция позиций в комплексе
                foreach (NewOrderRequestPackageGroup group in package.Groups)
                {
                    // A remote id that is not among the order's items is handled the same way as a
                    // missing id, by rebuilding the whole combo.
                    var item = order.Items.FirstOrDefault(x => x.Id == group.Dish.RemoteItemId);

                    if (item == null)
                    {
                        RecreateCombo(session, combo, package, order);
                        return;
                    }
                    
                    // The conversion uses onlyConvert and amount 1. Its result is used only as the
                    // order-side value that CheckOrderDishSizeAndModifiers compares with the
                    // kiosk's dish.
                    var dish = ProductToTypeConverter(basketContent, item, usedId, usedGroupId, amount: 1, onlyConvert: true);
                    CheckOrderDishSizeAndModifiers(session, item, dish, group.Dish, order);
                }

                // Example: the combo holds amount 1 and the package asks for 3. Each root item of
                // every group is set to 3 first, and then the combo itself is set to 3.
                if (combo.Amount != package.Amount)
                {
                    PluginContext.Log.Info(
                        $"Changed amount of combo '{combo.Name}'({combo.Id}) from {combo.Amount} to {package.Amount}");
                    foreach (var orderRootItemId in combo.OrderRootItemsByGroups.Values)
                    {
                        IOrderRootItem orderRootItem = order.Items.FirstOrDefault(i => i.Id.Equals(orderRootItemId));
                        session.ChangeOrderCookingItemAmount(package.Amount, orderRootItem as IOrderCookingItem, order);
                    }

                    session.ChangeComboAmount(package.Amount, combo, order);
                }

            }
            catch (JsonRpcException)
            {
                // A JsonRpcException, such as the one RecreateCombo throws, is passed on unchanged
                // so the failure reaches the JSON-RPC caller.
                throw;
            }
            catch (Exception ex)
            {
                // Any other error is logged and swallowed, and edits already made in the session
                // for this package stay in place.
                PluginContext.Log.Warn($"Check package item [{package.RemoteItemId}] error \n {ex}");
            }
        }

        private void RecreateCombo(Resto.Front.Api.Editors.IEditSession session, IOrderCombo combo,
            NewOrderRequestPackage package, IOrder order)
        {
            try
            {
                var guest = order.Guests[0];
                PluginContext.Log.Info(
                    $"Recreate combo: {combo.Name}({combo.Id}) [{string.Join("; ", combo.OrderRootItemsByGroups.Values)}]");
                // The combo grouping is removed first, and its items are then deleted one by one
                // below.
                session.DeleteOrderCombo(combo, order);
                // This runs after DeleteOrderCombo, but it reads the combo object captured
                // earlier. First throws if a group's item is no longer among the order's items,
                // and the catch below then fails the basket, so nothing is submitted.
                List<IOrderRootItem> itemsList = combo.OrderRootItemsByGroups.Values
                    .Select(x => order.Items.First(y => y.Id == x)).ToList();

                if (itemsList != null)
                {
                    foreach (var orderItem in itemsList)
                    {
                        // The log names a product item by its product and a compound item by its
                        // primary component's product.
                        if (orderItem is IOrderProductItem orderProductItem)
                            PluginContext.Log.Info(
                                $"Delete combo dish: {(orderProductItem as IOrderProductItem).Product.Name} ({orderItem.Id})");
                        else if (orderItem is IOrderCompoundItem compoundItem)
                            PluginContext.Log.Info(
                                $"Delete combo dish: {(compoundItem as IOrderCompoundItem).PrimaryComponent.Product.Name} ({orderItem.Id})");

                        // Items that were already printed cannot be deleted directly. They are
                        // removed with the first active removal type that has no write-off. If no
                        // such type exists, First throws and the basket fails unsubmitted.
                        if (orderItem.PrintTime != null)
                        {
                            var removalTypesActive = PluginContext.Operations.GetActiveRemovalTypes();
                            var removalType =
                                removalTypesActive.First(x => x.WriteoffType == WriteoffType.None);

                            session.DeletePrintedOrderItems("Order changed from kiosk",
                                WriteoffOptions.WithoutWriteoff((IRemovalType)removalType), order,
                                new List<IOrderRootItem> { orderItem });
                        }
                        else
                        {
                            // Items that were never printed are removed directly, without a
                            // removal type.
                            session.DeleteOrderItem(order, orderItem);
                        }
                    }
                }


                // The guest is read before the deletions, and the combo is rebuilt for that guest
                // from the kiosk's package. If the order has no guests, the exception fails the
                // basket and nothing is deleted.
                CreateOrderItemPackage(package, session, order, guest);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Warn($"Check package item [{package.RemoteItemId}] error \n {ex}");
                // Errors that are not already JsonRpcException are wrapped with the
                // CreateOrderException code and the original message. The caller's rethrow then
                // passes them to the client.
                throw ex as JsonRpcException ?? new JsonRpcException((int) ErrorTypes.CreateOrderException, ex.Message, null);
            }
            
        }

        #region Методы конвертирования NewOrderBasketDish в NewOrderRequestDish


        /// <summary>
        /// Picks the converter by item kind. Compound items go to GenerateCompoundProduct and all
        /// other root items go to GenerateDishProduct. With the defaults, the result is a
        /// non-readonly Dish with amount 1 that belongs to no kiosk combo.
        /// </summary>
        private NewOrderRequestDish ProductToTypeConverter(BasketContent basketContent,
            IOrderRootItem orderRootItem,
            HashSet<Guid> usedId, List<Guid> usedGroupId, bool isReadonly = false,
            ProductsType productsType = ProductsType.Dish,  int amount = 1, NewOrderRequestPackage kioskCombo = null, bool onlyConvert = false)
        {
            if (orderRootItem is IOrderCompoundItem compoundItem)
                return GenerateCompoundProduct(basketContent, compoundItem, usedId, usedGroupId, productsType,
                    orderRootItem,
                    isReadonly, onlyConvert, kioskCombo, amount);

            return GenerateDishProduct(basketContent, orderRootItem, usedId, usedGroupId, productsType, isReadonly, amount, kioskCombo, onlyConvert);
        }

        #endregion
    }
}
