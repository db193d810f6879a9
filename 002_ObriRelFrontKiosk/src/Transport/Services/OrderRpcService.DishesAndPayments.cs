/*
 * Builds kiosk basket dish entries from order items of the front API, and serves two kiosk RPC
 * calls about payments. GenerateDishProduct turns an order product and its non-deleted modifiers
 * into a NewOrderRequestDish. It matches that dish to an existing basket or combo entry and
 * records each match in the caller's usedId and usedGroupId collections, so later calls that share
 * them skip entries already taken. AddPayment checks the session, connection authorization and
 * kiosk configuration, then adds an external payment and refreshes the order caches, retrying
 * while the order is in use. PaymentReturned stores the refund outcome in the order cache and then
 * tries to remove the kiosk payment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using Get.KioskData.Enums;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.DTOs.Menu;
using ObriRel.Front.Kiosk.Extensions;
using ObriRel.Front.Kiosk.iiko;
using ObriRel.Front.Kiosk.Properties;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Services.ExternalDataOperationService;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    public partial class OrderRpcService : JsonRpcService, IOrderService
    {
        /// <summary>
        /// Callers pass the same usedId and usedGroupId across calls, and this method adds to them.
        /// onlyGenerate stops those additions in the Dish branch and in the kioskCombo branch, but
        /// not in the dishPackage branch. Product types other than Dish and Combo return null and
        /// change neither collection.
        /// </summary>
        private NewOrderRequestDish GenerateDishProduct(BasketContent basketContent, IOrderRootItem orderRootItem, HashSet<Guid> usedId, List<Guid> usedGroupId, ProductsType productsType, List<DishBehaviorFlag> dishBehaviorFlags, int amount = 1,
             NewOrderRequestPackage kioskCombo = null, bool onlyGenerate = false, DishPackage dishPackage = null)
        {
            // orderRootItem must be a product item, because orderProduct is dereferenced below
            // without a null check.
            var orderProduct = orderRootItem as IOrderProductItem;

            // Group modifiers (those with a ProductGroup) are scaled to one dish by dividing by
            // the line amount. For example, a line amount of 2 with a modifier amount of 4 and a
            // ResultSum of 100 gives an Amount of 2 and a sum of 50. Convert.ToInt32 rounds a
            // fractional quotient to the nearest integer, with ties going to even, so 2.5 becomes
            // 2.
            List<NewOrderRequestGroupModifier> tempModifiersList = orderProduct.AssignedModifiers
                .Where(mod => mod.Deleted == false && mod.ProductGroup != null)
                .Select(modifier => new
                {
                    ProductGroupId = modifier.ProductGroup.Id,
                    IikoOrderItemId = modifier.Product.Id,
                    Amount = Convert.ToInt32(modifier.Amount / orderProduct.Amount),
                    ResultSum = modifier.ResultSum / orderProduct.Amount,
                    FiscalData = ExternalDataMarkingOperationsService.GetFiscalData(modifier.Product.Id, modifier.Amount / orderProduct.Amount)
                })
                .Select(r => new NewOrderRequestGroupModifier(r.ProductGroupId, r.IikoOrderItemId,
                    r.Amount, r.ResultSum, r.FiscalData)).ToList();

            // Simple modifiers carry no group, so a group id is looked up in the cached menu. The
            // code finds the first dish with this product id, then its first simple modifier group
            // that lists the modifier product. If either lookup finds nothing, First throws
            // InvalidOperationException.
            var kioskModifiersList = orderProduct.AssignedModifiers
                .Where(mod => mod.Deleted == false && mod.ProductGroup == null)
                .Select(modifier => new
                {
                    ProductGroupId = MenuLoader.CachedMenu.Dishes.First(d => d.Id == orderProduct.Product.Id).GroupModifiers.
                        Where(g => g.IsSimpleModifierGroup && g.Items.Any(i => i.ProductId == modifier.Product.Id)).First().GroupId,
                    IikoOrderItemId = modifier.Product.Id,
                    Amount = Convert.ToInt32(modifier.Amount / orderProduct.Amount),
                    ResultSum = modifier.ResultSum / orderProduct.Amount,
                    FiscalData = ExternalDataMarkingOperationsService.GetFiscalData(modifier.Product.Id, modifier.Amount / orderProduct.Amount)
                })
                .Select(r => new NewOrderRequestGroupModifier(r.ProductGroupId, r.IikoOrderItemId,
                    r.Amount, r.ResultSum, r.FiscalData)).ToList();


            // The combined list holds the group modifiers first, followed by the simple ones.
            tempModifiersList.AddRange(kioskModifiersList);

            // Unlike the two lists, this total is for the whole line and is not divided by the
            // amount. The Dish branch adds it as it is, and the Combo branch divides it by the
            // amount.
            decimal itemsSum = 0;
            // Like the two lists above, this sum skips deleted modifiers.
            foreach (var modifierSum in orderProduct.AssignedModifiers.Where(s => s.Deleted == false).Select(s => s.ResultSum))
            {
                itemsSum +=  modifierSum;
            }

            NewOrderRequestDish basketDish = null;

            switch (productsType)
            {
                case ProductsType.Dish:
                    {
                        // A sized product that the marking service lists with a draught-beer
                        // source of Iiko gets a fiscal amount of 1. Every other product keeps its
                        // line amount, so a line of 3 stays 3.
                        var draughtBeerAmount = TryGetDraughtBeerAmountFromIikoPlugin(orderProduct);
                        var fiscalAmount = draughtBeerAmount ?? orderProduct.Amount;
                        // The line sum plus all its modifier sums, for example 300 + 60 = 360.
                        var resultSum = orderProduct.ResultSum + itemsSum;

                        basketDish = new NewOrderRequestDish(
                            orderProduct.Product.Id,
                            null,
                            orderProduct.Id,
                            orderProduct.Size?.Id,
                            fiscalAmount,
                            resultSum,
                            dishBehaviorFlags,
                            tempModifiersList,
                            ExternalDataMarkingOperationsService.GetFiscalData(orderProduct.Product.Id, orderProduct.Amount, orderProduct.Size?.Id)
                            );

                        // Находим уже позиции в корзине если есть
                        var processedBasketContentDishes = new List<NewOrderRequestDish>(basketContent.Dishes);
                        // The first pass matches a basket entry with the same order item id and
                        // takes over its kiosk id. Searching a copy of the list leaves
                        // basketContent.Dishes untouched.
                        var existingBasketDish = processedBasketContentDishes.FirstOrDefault(d => d.IikoOrderItemId.HasValue && d.IikoOrderItemId.Value.Equals(basketDish.IikoOrderItemId.Value));
                        if (existingBasketDish != null)
                        {
                            basketDish.KioskItemId = existingBasketDish.KioskItemId;
                        }

                        // When no id match exists, the fallback takes the first entry equal to
                        // this dish whose kiosk id is not yet in usedId. It applies only while
                        // this order item has not been used yet.
                        if (!basketDish.KioskItemId.HasValue)
                        {
                            var processedBasketDish = processedBasketContentDishes?.FirstOrDefault(prod => prod.Equals(basketDish) && !usedId.Contains(orderRootItem.Id) && !usedId.Contains((Guid)prod.KioskItemId));
                            basketDish.KioskItemId = processedBasketDish?.KioskItemId;
                        }

                        // With onlyGenerate, the dish is returned with its matched kiosk id but
                        // nothing is recorded as used.
                        if (onlyGenerate)
                        {
                            break;
                        }

                        // Both the order item and the matched kiosk id are recorded, so a later
                        // call sharing usedId will not match them again.
                        usedId.Add(orderRootItem.Id);
                        if (basketDish.KioskItemId.HasValue)
                        {
                            usedId.Add((Guid)basketDish.KioskItemId);
                        }

                        break;
                    }
                case ProductsType.Combo:
                    {
                        // A combo component is sent as a single unit priced per dish. For example,
                        // ResultSum 300 plus modifiers 60 at an amount of 2 gives 180.
                        basketDish = new NewOrderRequestDish(
                            orderProduct.Product.Id,
                            null,
                            orderRootItem.Id,
                            orderProduct.Size?.Id,
                            decimal.One,
                            (orderProduct.ResultSum + itemsSum) / orderProduct.Amount,
                            dishBehaviorFlags,
                            tempModifiersList,
                            ExternalDataMarkingOperationsService.GetFiscalData(orderProduct.Product.Id, decimal.One)
                        );

                        // With a package but no kiosk combo, this takes the first unused package
                        // group that contains this product and marks it used without assigning a
                        // kiosk id. It also records the item even when onlyGenerate is set, and
                        // First throws if no group qualifies.
                        if (kioskCombo == null && dishPackage != null)
                        {
                            // Groups already recorded in usedGroupId are skipped, as in the
                            // other branches.
                            var packageGroups = dishPackage.Groups.Where(g => !usedGroupId.Contains(g.Id) && g.Dishes.Any(d => d.Id == basketDish.ProductId)).ToList();
                            usedId.Add(orderRootItem.Id);
                            usedGroupId.Add(packageGroups.First().Id);
                            break;
                        }

                        // Если комбо не null (значит блюдо принадлежит комбо)
                        if (kioskCombo != null)
                        {
                            // These are the combo groups whose dish equals this one and whose
                            // group id has not been recorded yet.
                            var packageGroups = kioskCombo.Groups.Where(g => g.Dish.Equals(basketDish) && !usedGroupId.Contains(g.Id)).ToList();

                            if (!onlyGenerate)
                            {
                                usedId.Add(orderRootItem.Id);
                            }

                            // The first group whose kiosk id is still unused gives its id, and the
                            // loop stops there whether or not onlyGenerate is set. Only the
                            // non-onlyGenerate path records the group and the kiosk id.
                            foreach (var packageGroup in packageGroups)
                            {
                                if (packageGroup.Dish.KioskItemId.HasValue &&
                                    !usedId.Contains((Guid)packageGroup.Dish.KioskItemId))
                                {
                                    basketDish.KioskItemId = packageGroup.Dish.KioskItemId.Value;

                                    if (!onlyGenerate)
                                    {
                                        usedGroupId.Add(packageGroup.Id);
                                        usedId.Add((Guid)basketDish.KioskItemId);
                                    }

                                    else
                                    {
                                        break;
                                    }

                                    break;
                                }
                            }

                            break;
                        }
                        // Reached only when both kioskCombo and dishPackage are null.
                        throw new Exception("kioskCombo is null and dishPackage is null!");
                    }
                default:
                    return null;
            }

            return basketDish;

        }

        /// <summary>
        /// Returns 1 only for a sized product that the marking service lists with a draught-beer
        /// source of Iiko. An unsized product, a missing MarkedProducts list, an unparsable or
        /// different ProductId, or any other source type gives null.
        /// </summary>
        private decimal? TryGetDraughtBeerAmountFromIikoPlugin(IOrderProductItem orderProduct)
        {
            if (orderProduct.Size != null)
            {

                var draughtBeerFromIiko = FenvoDexPlugin.ExternalDataMarkingOperationsService.MarkedProducts?.FirstOrDefault(p =>
                {
                    // Marked products hold their id as a string, so it is parsed before being
                    // compared with the Guid.
                    return Guid.TryParse(p.ProductId, out var id) && id.Equals(orderProduct.Product.Id);
                });
                    
                if (draughtBeerFromIiko is { DraftBeerSourceType: DraftBeerSourceType.Iiko })
                {
                    return decimal.One;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Checks run in a fixed order: session data, connection authorization, kiosk
        /// configuration, then the payment itself. Each failure raises a JsonRpcException with its
        /// own code, and those are rethrown unchanged at the end.
        /// </summary>
        [JsonRpcMethod("addPayment")]
        public string AddPayment(Payment payment, string userSession)
        {
            try
            {
                // The value of the current RPC context is cast to the connection's Guid, and that
                // Guid is used to look up the kiosk's authorization.
                var wsId = (Guid)JsonRpcContext.Current().Value;
                if (!UserSessionDictionary.TryGetValue(userSession, out Dictionary<string, object> userSessionData))
                {
                    throw new JsonRpcException(-27000, "Add Payment Exception.", "Failed to get order cache.");
                }
                if (!FenvoDexPlugin.WebSocketConnectionManager.TryGetAuthorizationById(wsId, out var kioskId))
                {
                    throw new JsonRpcException(-32604, "Unauthorized Exception.", "Authorize first!");
                }
                if (!ConfigStorage.TryGetConfigurationById(kioskId, out var conf))
                {
                    throw new JsonRpcException(-32602, "Configuration Exception.", "Not found Kiosk Configuration.");
                }
                if (payment == null)
                {
                    throw new JsonRpcException(-27000, "Add Payment Exception.", "Payment info in request is null.");
                }
                IOrder order = PluginContext.Operations.GetOrderById(Guid.Parse(userSessionData[OrderId].ToString()));
                // Adding the order id here keeps the retry loop below running until an attempt
                // removes it.
                _processingPaymentOrders.Add(order.Id);

                PluginContext.Log.Info($"UserSessionDictionary [AddPayment] = {JsonConvert.SerializeObject(userSessionData)}");
                // When the session needs the order recreated and Recreate is not yet set, the
                // payment and its transaction data are also appended to the session's PaymentsInfo
                // list. That list is created on first use.
                var isNeedRecreateOrder = userSessionData.ContainsKey(IsNeedRecreateOrder);
                if (!userSessionData.ContainsKey(Recreate) && isNeedRecreateOrder)
                {
                    if (FenvoDexPlugin.UserSessionsDataInfos.TryGetValue(userSession, out var userSessionDataInfo))
                    {
                        userSessionDataInfo.PaymentsInfo ??= [];
                        userSessionDataInfo.PaymentsInfo.Add((payment, payment.TransactionData));
                        PluginContext.Log.Info($"UserSessionsDataInfos [AddPayment] = {JsonConvert.SerializeObject(userSessionDataInfo)}");
                    }
                }

                // Each attempt ends in one of three ways. Success removes the order id and ends
                // the loop. EntityAlreadyInUseException leaves the id in place, shows a terminal
                // message, waits a second and tries again. Any other exception removes the id and
                // rethrows wrapped with code -27000.
                do
                {
                    try
                    {
                        // The order is re-read on each attempt so a retry works on its current
                        // state.
                        order = PluginContext.Operations.GetOrderById(Guid.Parse(userSessionData[OrderId].ToString()));

                        PluginContext.Log.Info(
                            $"Adding payments for order #{order.Number} with id '{order.Id}'");

                        // This info is serialized into the payment's CustomData. GuestId is empty
                        // when the session holds no CustomerId.
                        KioskPaymentInfo paymentInfo = new KioskPaymentInfo()
                        {
                            SSTCode = conf.Code,
                            ReceiptDeliveryMethod = string.Empty,
                            TransactionData = payment.TransactionData,
                            GuestId = userSessionData.TryGetValue(CustomerId, out var guestId)
                            ? guestId.ToString()
                            : string.Empty
                        };

                        ExternalPaymentItemAdditionalData paymentAdditionalData = new ExternalPaymentItemAdditionalData()
                        {
                            CustomData = JsonConvert.SerializeObject(paymentInfo),
                        };
                        // Maps the payment key to its amount in hundredths. It stays empty when
                        // the amount is not positive: then no payment is added, but the order
                        // cache is still refreshed.
                        var paymentPairsForCache = new Dictionary<string, int>();


                        if (payment != null && payment.Amount > 0)
                        {
                            paymentPairsForCache.Add(payment.Key, payment.Amount);

                            order = PluginContext.Operations.GetOrderById(order.Id);

                            // The incoming amount is in hundredths, so 12345 becomes 123.45.
                            var payAmount = Convert.ToDecimal(payment.Amount) / 100;
                            // The payment is added with the plugin's default payment type and the
                            // current credentials.
                            var paymentItem = PluginContext.Operations.AddExternalPaymentItem(
                                payAmount,
                                false,
                                paymentAdditionalData,
                                null,
                                FenvoDexPlugin.DefaultPayment,
                                order,
                                PluginContext.Operations.GetCredentials(),
                                null);

                            // The payments cache for this order is updated only when its data
                            // could be built.
                            if (TryGenerateOrderPaymentsData(order.Number, payAmount, paymentInfo, paymentItem.Id, out var paymentsData))
                            {
                                FenvoDexPlugin.KioskOrderPaymentsCache.AddOrUpdate(order.Id, paymentsData);
                            }
                        }

                        // The order is re-read so the cached data includes the payment just added.
                        order = PluginContext.Operations.GetOrderById(order.Id);

                        // Сохраняем кеш данных заказа для дальнейшего использования
                        if (TryGenerateOrderData(order, paymentPairsForCache, payment.TransactionData, userSession, isNeedRecreateOrder, conf.Id, out var kioskOrderCache))
                        {
                            FenvoDexPlugin.KioskOrderCache.AddOrUpdate(order.Id, kioskOrderCache);
                        }

                        // A paid order is taken out of the stuck-order auto-delete cache.
                        FenvoDexPlugin.AutoDeleteStuckOrdersCache.Delete(order.Id);
                        PluginContext.Log.Info($"Order #{order.Number}({order.Id}) result sum '{order.ResultSum}', added payments sum '{order.Payments.Sum(x => x.Sum)}'");

                        // Removing the id is what ends the do-while loop after a successful
                        // attempt.
                        _processingPaymentOrders.Remove(order.Id);
                    }
                    catch (EntityAlreadyInUseException)
                    {
                        PluginContext.Log.Warn($"Cannot add payments to order #{order.Number}: entity already in use");

                        PluginContext.Operations.AddErrorMessage(string.Format(Resources.CannotAddPayment, order.Number), "FenvoDex");
                        // The pause blocks the calling thread before the next attempt.
                        Thread.Sleep(1000);
                    }
                    catch (Exception e)
                    {
                        PluginContext.Log.Error($"Got {e.GetType()} in {nameof(AddPayment)}", e);
                        _processingPaymentOrders.Remove(order.Id);
                        throw new JsonRpcException(-27000, "Add Payment Exception.", e);
                    }

                } while (_processingPaymentOrders.Contains(order.Id));

                return "OK";
            }
            catch (JsonRpcException)
            {
                // Errors that already carry an RPC code pass through unchanged. Any other error is
                // logged and sent back as -32603 with its message.
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
                throw new JsonRpcException(-32603, e.Message, null);
            }
        }

        /// <summary>
        /// The order id comes from the session data. A missing session or key leaves Guid.Empty,
        /// and that raises an error. A false refundStatus shows the kiosk's message as a terminal
        /// error.
        /// </summary>
        [JsonRpcMethod("")]
        public void PaymentReturned(string userSession, string message, bool refundStatus = false)
        {
            try
            {
                Guid orderId = Guid.Empty;
                if (UserSessionDictionary.TryGetValue(userSession, out Dictionary<string, object> userSessionData))
                    if (userSessionData.TryGetValue(OrderId, out object orderIdObj))
                        orderId = Guid.Parse(orderIdObj.ToString());

                if (orderId.Equals(Guid.Empty))
                {
                    throw new JsonRpcException(-27000, "Filed Error.", "Field 'orderId' is null or empty.");
                }
                if (!FenvoDexPlugin.KioskOrderCache.TryGetById(orderId, out var kioskOrderCache))
                {
                    throw new JsonRpcException(-27000, "Failed get cache.", "Failed to get order cache for refund.");
                }
                if (refundStatus == false)
                {
                    PluginContext.Operations.AddErrorMessage(
                            $"{Resources.RefundErrorOnKiosk} {message}",
                            "FenvoDex");
                }
                // The refund outcome is written back into the cache before the attempt to remove
                // the kiosk payment from the order.
                kioskOrderCache.NotifyForRefund = refundStatus;
                FenvoDexPlugin.KioskOrderCache.AddOrUpdate(orderId, kioskOrderCache);

                TryRemoveKioskPaymentFromOrder(orderId);
            }
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
                throw new JsonRpcException(-32603, e.Message, null);
            }
        }
    }
}
