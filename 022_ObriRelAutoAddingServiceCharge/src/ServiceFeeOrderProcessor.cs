/*
 * Keeps a service-charge line in POS orders in step with the other items whenever an order
 * changes. OnOrderUpdated is the entry point: it skips delivery orders, checks for the configured
 * trigger dish and then runs one of two modes. Per-order mode keeps a single fee line priced at a
 * percentage of all chargeable items. Per-item mode keeps one fee line per chargeable item and
 * guest, and records which fee line belongs to which item in a SQLite-backed cache so later
 * updates can reuse, reprice or remove the right lines. Every change to an order goes through
 * ApplyServiceFee, AddItemToOrder or DeleteServiceFee, which retry when the order is reported as
 * in use.
 */
using Get.Common.SqlLiteCache;
using ObriRel.AutoAddingServiceCharge.Enums;
using ObriRel.AutoAddingServiceCharge.Models;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ObriRel.AutoAddingServiceCharge
{
    public class ServiceFeeOrderProcessor
    {
        /// <summary>
        /// Cache keyed by order id. Each entry holds the last seen ResultSum and item count, plus a
        /// map from chargeable item id to the fee line linked to it. Only per-item mode reads or
        /// writes it.
        /// </summary>
        private OrderCache _orderCache;
        /// <summary>
        /// Obtained once in the constructor from the configured PIN and passed to every add, price
        /// and delete call, so all edits run under that one user.
        /// </summary>
        private readonly Resto.Front.Api.Data.Security.ICredentials _credentials;
        /// <summary>
        /// Set from outside this class. When it holds an IOrderEditScreen, edits to the order open
        /// on screen go through that editing session instead of the plugin's own operation service.
        /// </summary>
        public IScreen Screen;
        private readonly Guid _serviceFeeProductId;
        private readonly Guid _triggerDishId;
        /// <summary>
        /// Whole-number percentage. Fees are computed as cost * percent / 100 and rounded to two
        /// decimals.
        /// </summary>
        private readonly int _feePercent ;
        private ServiceChargeMode serviceChargeMode;

        public ServiceFeeOrderProcessor()
        {
            // The cache database is a file in the plugin's data storage directory, so cached links
            // survive restarts.
            string databasePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "AutoAddingServiceChargePlugin.db");
            _orderCache = new OrderCache(new SqliteDatabase(databasePath, null));
            _credentials = PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.IikoUserPin);
            // Purges cache entries older than 30 days on every start, so orders untouched for that
            // long lose their item-to-fee links.
            _orderCache.RemoveOlderThan(TimeSpan.FromDays(30));
            _serviceFeeProductId = Properties.Settings.Default.ServiceFeeProductId;
            _triggerDishId = Properties.Settings.Default.TriggerProductId;
            _feePercent = Properties.Settings.Default.ServiceChargePercent;
            string serviceChargeModeStr = Properties.Settings.Default.ServiceChargeMode;
            // Enum.TryParse also accepts numeric strings such as "7", so IsDefined is needed to
            // reject numbers that match no mode. An empty or misspelled value fails the first
            // test.
            if (!Enum.TryParse(serviceChargeModeStr, ignoreCase: true, out serviceChargeMode) || !Enum.IsDefined(typeof(ServiceChargeMode), serviceChargeMode))
            {
                // On an invalid value the mode falls back to PerOrder, and the operator also sees
                // an on-screen error. The early return skips the info log below.
                serviceChargeMode = ServiceChargeMode.PerOrder;
                PluginContext.Log.Warn("Invalid service charge mode value " + serviceChargeModeStr + " in configuration. Defaulting to PerOrder.");
                PluginContext.Operations.AddErrorMessage("Неверное значение режима сервисного сбора в конфигурации: " + serviceChargeModeStr + ". Режим по умолчанию: PerOrder.", "AutoAddingServiceChargePlugin");
                return;
            }
            PluginContext.Log.Info($"Service charge mode set to {serviceChargeMode}");
        }

        /// <summary>
        /// Handler for order change notifications. Any exception is logged and swallowed here, so
        /// one failing order does not stop processing of later updates.
        /// </summary>
        public void OnOrderUpdated(IOrder order)
        {
            try
            {
                if (order is IDeliveryOrder)
                {
                    PluginContext.Log.Info("Delivery order detected, skipping service fee processing");
                    return;
                }
                // Only non-deleted plain product lines count as the trigger. A compound item whose
                // primary component is the trigger dish does not enable the fee here.
                var includeServiceCharge = HasTriggerDish(order);

                if (serviceChargeMode == ServiceChargeMode.PerOrder)
                {
                    ProcessPerOrderMode(order, includeServiceCharge);
                }
                else
                {
                    ProcessPerItemMode(order, includeServiceCharge);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Error processing service fee for order {order.Number}[{order.Id}]", ex);
            }
        }

        /// <summary>
        /// Brings the fee lines of one order in line with its chargeable items, one fee line per
        /// item and guest. It first resolves the cached OrderData: if the order has no entry but
        /// its StornedOrderId does, that entry is inherited when the trigger dish is still present.
        /// With no entry anywhere, a new empty one is made, but only when the trigger is present.
        /// </summary>
        private void ProcessPerItemMode(IOrder order, bool hasTriggerDish)
        {
            if (!_orderCache.TryGetValue(order.Id, out var orderData))
            {
                if (order.StornedOrderId != null && _orderCache.TryGetValue(order.StornedOrderId ?? Guid.Empty, out orderData))
                {
                    if (hasTriggerDish)
                    {
                        _orderCache.AddOrUpdate(order.Id, orderData);
                    }
                    else
                    {
                        PluginContext.Log.Info("Cleaning up existing service fees because trigger dish disappeared");
                        DeleteExistingServiceFees(order);
                        // Caching null for the order marks that its fees were cleared, and the
                        // return skips all recalculation.
                        _orderCache.AddOrUpdate(order.Id, null);
                        return;
                    }
                }
                else
                {
                    if (!hasTriggerDish)
                    {
                        PluginContext.Log.Info($"Trigger dish not found in order {order.Number}[{order.Id}]");
                        return;
                    }

                    orderData = new OrderData();
                }
            }

            // Re-reads the order by id so the totals below come from its current state rather than
            // from the object passed to the event.
            order = PluginContext.Operations.GetOrderById(order.Id);
            // Sums Amount over every product and compound line, including deleted, trigger and fee
            // lines. It works only as a change detector and is compared with the cached
            // ItemsCount.
            decimal totalItems = order.Items.OfType<IOrderProductItem>().Sum(i => i.Amount) + order.Items.OfType<IOrderCompoundItem>().Sum(i => i.Amount);
            // Reached for cached orders whose trigger dish was removed: all fee lines are deleted
            // and the cache entry is set to null.
            if (!hasTriggerDish)
            {
                PluginContext.Log.Info("Cleaning up existing service fees because trigger dish disappeared");
                DeleteExistingServiceFees(order);
                _orderCache.AddOrUpdate(order.Id, null);
                return;
            }

            // Fast exit when neither the order total nor the line count changed since the last
            // run. Both values are stored after fees are applied, so a run that only added fees
            // does not trigger another pass.
            if (order.ResultSum == orderData.ResultSum && totalItems == orderData.ItemsCount)
            {
                return;
            }

            var orderItems = order.Items.OfType<IOrderProductItem>()
                                  .Where(i => i.Product.Id != _triggerDishId &&
                                              i.Product.Id != _serviceFeeProductId &&
                                              !i.Deleted)
                                  .ToList();

            var compoundItems = order.Items.OfType<IOrderCompoundItem>()
                                     .Where(i => i.PrimaryComponent.Product.Id != _triggerDishId &&
                                                 i.PrimaryComponent.Product.Id != _serviceFeeProductId &&
                                                 !i.Deleted)
                                     .ToList();

            var serviceFeeProductItems = order.Items.OfType<IOrderProductItem>()
                                    .Where(i => i.Product.Id == _serviceFeeProductId &&
                                                !i.Deleted)
                                    .ToList();

            // Fee for the whole chargeable base, rounded once. For example, items of 1000 and
            // 234.56 at 10 percent give 123.456, stored as 123.46. Fee lines are rounded per item,
            // so their sum can differ by cents from this single rounding, and then the update
            // branch runs.
            decimal expectedSum = Math.Round((orderItems.Sum(i => i.Cost) + orderItems.Sum(i => i.AssignedModifiers.Sum(m => m.Cost)) +
                                              compoundItems.Sum(i => i.PrimaryComponent.Cost) + compoundItems.Sum(i => i.CommonModifiers.Sum(m => m.Cost)))
                                             * _feePercent / 100, 2);

            decimal orderFee = serviceFeeProductItems.Sum(i => i.Cost);

            // A differing total means fees are missing, stale or extra, so the per-guest rebuild
            // runs. An equal total only relinks cache entries to fee lines already in the order.
            if (orderFee != expectedSum)
            {
                PluginContext.Log.Info($"Fee sum mismatch, calling AddOrUpdateServiceFees. Order service fee amount {orderFee}. Required service fee amount {expectedSum}");
                AddOrUpdateServiceFees(order, orderData);
            }
            else
            {
                foreach (var item in orderItems)
                {
                    // Items already in the cache are left alone. Only uncached items look for an
                    // unlinked fee line of the same guest whose cost equals the item's rounded
                    // fee.
                    if (!orderData.Items.TryGetValue(item.Id, out var existingItemData))
                    {
                        decimal amountTotal = item.Cost + item.AssignedModifiers.Sum(i => i.Cost);
                        decimal serviceFeeAmount = Math.Round(amountTotal * _feePercent / 100, 2);

                        var serviceFees = serviceFeeProductItems.FirstOrDefault(i => !i.Deleted &&
                                                    item.Guest.Id == i.Guest.Id &&
                                                    !orderData.Items.Values.Any(v => v.ServiceFeeId == i.Id) &&
                                                    serviceFeeAmount == i.Cost);

                        PluginContext.Log.Info($"There are no new items in the cache. Refreshing the cache. Total order items {amountTotal}. Service fee {serviceFeeAmount}.");

                        if (serviceFees != null)
                        {
                            PluginContext.Log.Info($"Add service fee {serviceFees.Id} to the cache.");
                            // Linking the found fee line here stops it from matching a later item,
                            // because the lookup skips fee ids already present in the cache
                            // values.
                            orderData.Items[item.Id] = new OrderItemData
                            {
                                GuestId = item.Guest.Id,
                                ServiceFeeId = serviceFees.Id,
                                ServiceFeeAmount = serviceFeeAmount,
                                ItemPriceTotal = amountTotal
                            };
                        }
                        else
                        {
                            PluginContext.Log.Info($"Could not find service charge in order for item {item.Id}");
                        }
                    }
                }

                // Compound items handling similar to order items
                foreach (var item in compoundItems)
                {
                    // Same relinking as for product items. The base is the primary component cost
                    // plus the common modifiers.
                    if (!orderData.Items.TryGetValue(item.Id, out var existingItemData))
                    {
                        decimal totalItemCost = item.PrimaryComponent.Cost + item.CommonModifiers.Sum(i => i.Cost);
                        decimal serviceFeeAmount = Math.Round(totalItemCost * _feePercent / 100, 2);

                        var serviceFee = serviceFeeProductItems.FirstOrDefault(i => !i.Deleted &&
                                                    item.Guest.Id == i.Guest.Id &&
                                                    !orderData.Items.Values.Any(v => v.ServiceFeeId == i.Id) &&
                                                    serviceFeeAmount == i.Cost);

                        PluginContext.Log.Info($"There are no new items in the cache. Refreshing the cache. Order {order.Number}[{order.Id}]. Total order items {totalItemCost}. Service fee {serviceFeeAmount}.");

                        if (serviceFee != null)
                        {
                            PluginContext.Log.Info($"Add service fee {serviceFee.Id} to the cache.");
                            orderData.Items[item.Id] = new OrderItemData
                            {
                                GuestId = item.Guest.Id,
                                ServiceFeeId = serviceFee.Id,
                                ServiceFeeAmount = serviceFeeAmount,
                                ItemPriceTotal = totalItemCost
                            };
                        }
                        else
                        {
                            PluginContext.Log.Info($"Could not find service charge in order {order.Number}[{order.Id}] for item {item.Id}");
                        }
                    }
                }
            }

            // Re-reads the order after any edits, so the cached ResultSum includes the fees just
            // added or removed. This keeps the fast exit at the top from firing on the next,
            // unchanged update.
            order = PluginContext.Operations.GetOrderById(order.Id);
            orderData.ResultSum = order.ResultSum;
            orderData.ItemsCount = totalItems;
            orderData.LastUpdated = DateTime.Now;
            _orderCache.AddOrUpdate(order.Id, orderData);
        }

        /// <summary>
        /// Keeps exactly one fee line, priced on the whole chargeable base. Without the trigger
        /// dish, every fee line is deleted and nothing is cached.
        /// </summary>
        private void ProcessPerOrderMode(IOrder order, bool hasTrigger)
        {
            if (!hasTrigger)
            {
                PluginContext.Log.Info($"Trigger dish not found in order {order.Number}[{order.Id}]");
                DeleteExistingServiceFees(order);
                return;
            }

            order = PluginContext.Operations.GetOrderById(order.Id);
            var chargeableItems = GetChargeableItems(order);
            var existingFees = GetExistingServiceFee(order);

            // The first fee line found is kept and repriced. Any further lines are deleted, but
            // existingFees is not refreshed after those deletions.
            var existingFee = existingFees.FirstOrDefault();
            if (existingFees.Count > 1)
            {
                PluginContext.Log.Info("More than one service charge was detected. Removing the extra items.");
                foreach (var fee in existingFees.Skip(1))
                {
                    DeleteServiceFee(order, fee);
                }
            }

            decimal baseSum = CalculateBaseSum(chargeableItems);
            decimal expectedFee = CalculateFee(baseSum);
            // With no fee line the current fee counts as 0, so an expected fee of 0 also ends here
            // without adding a line.
            decimal currentFee = existingFee?.Cost ?? 0;

            if (currentFee == expectedFee)
                return;

            PluginContext.Log.Info($"Service fee mismatch. Actual: {currentFee}. Expected: {expectedFee}");
            UpdateOrAddServiceFee(order, existingFee, expectedFee);
        }

        /// <summary>
        /// Every non-deleted root item except trigger lines and fee lines. Trigger lines count
        /// whether they are plain products or compound items.
        /// </summary>
        List<IOrderRootItem> GetChargeableItems(IOrder order)
        {
            return order.Items
                .Where(i => !i.Deleted && !IsTriggerDish(i) && !IsServiceFee(i))
                .ToList();
        }
        bool IsTriggerDish(IOrderRootItem item)
        {
            if (item is IOrderProductItem p && p.Product.Id == _triggerDishId) return true;
            if (item is IOrderCompoundItem c && c.PrimaryComponent.Product.Id == _triggerDishId) return true;
            return false;
        }
        bool IsServiceFee(IOrderRootItem item)
        {
            return item is IOrderProductItem p && p.Product.Id == _serviceFeeProductId;
        }

        /// <summary>
        /// Adds each product's cost and its assigned modifiers, and each compound's primary
        /// component cost and its common modifiers. Any other item kind adds nothing.
        /// </summary>
        decimal CalculateBaseSum(IEnumerable<IOrderRootItem> items)
        {
            decimal sum = 0;
            foreach (var item in items)
            {
                if (item is IOrderProductItem p)
                {
                    sum += p.Cost;
                    sum += p.AssignedModifiers.Sum(m => m.Cost);
                }
                else if (item is IOrderCompoundItem c)
                {
                    sum += c.PrimaryComponent.Cost;
                    sum += c.CommonModifiers.Sum(m => m.Cost);
                }
            }
            return sum;
        }

        decimal CalculateFee(decimal baseSum)
        {
            return Math.Round(baseSum * _feePercent / 100, 2);
        }

        /// <summary>
        /// All non-deleted fee lines in the order's current item order. ProcessPerOrderMode keeps
        /// the first one.
        /// </summary>
        List<IOrderProductItem> GetExistingServiceFee(IOrder order)
        {
            return order.Items.OfType<IOrderProductItem>()
                .Where(i => !i.Deleted && i.Product.Id == _serviceFeeProductId)
                .ToList();
        }

        /// <summary>
        /// If the fee product cannot be found, nothing is changed and only a warning is logged.
        /// </summary>
        private void UpdateOrAddServiceFee(IOrder order, IOrderProductItem existingFee, decimal expectedFee)
        {
            var serviceProduct = PluginContext.Operations.TryGetProductById(_serviceFeeProductId);
            if (serviceProduct == null)
            {
                PluginContext.Log.Warn("Service fee product not found.");
                return;
            }

            // if we're editing the order, use standard operations
            if (Screen is IOrderEditScreen)
            {
                // Inside the edit screen, TryEditCurrentOrder supplies the order being edited and
                // its operation service. If that is a different order, the plugin's own service is
                // used instead of the session.
                PluginContext.Operations.TryEditCurrentOrder(tuple =>
                {
                    if (tuple.Item1.Id != order.Id)
                    {
                        PluginContext.Log.Info($"Current order {tuple.Item1.Id}. Editable order {order.Id}.");
                        ApplyServiceFee(order, PluginContext.Operations, existingFee, expectedFee, serviceProduct);
                    }
                    else
                    {
                        ApplyServiceFee(order, tuple.Item2, existingFee, expectedFee, serviceProduct);
                    }
                });
            }
            else
            {
                // if we're outside edit mode, use the plugin's operation service
                PluginContext.Log.Info($"Processing order outside edit screen {order.Id}");
                ApplyServiceFee(order, PluginContext.Operations, existingFee, expectedFee, serviceProduct);
            }
        }

        /// <summary>
        /// Sets the open price on an existing fee line, or adds one fee line of quantity 1 for the
        /// first guest at the expected price. A ConstraintViolationException or any other error is
        /// shown once to the operator. An in-use error is retried.
        /// </summary>
        private void ApplyServiceFee(IOrder order, IOperationService operations, IOrderProductItem existingFee, decimal expectedFee, IProduct serviceProduct, int attempt = 1)
        {
            try
            {
                if (existingFee != null)
                {
                    // Each attempt re-reads the order before editing it, so a retry works on the
                    // latest revision rather than the one that failed.
                    order = PluginContext.Operations.GetOrderById(order.Id);
                    operations.SetOpenPrice(expectedFee, existingFee, order, _credentials);
                    PluginContext.Log.Info($"Service fee updated. Order {order.Number}[{order.Id}] Amount: {expectedFee}");
                }
                else
                {
                    order = PluginContext.Operations.GetOrderById(order.Id);
                    var newItem = operations.AddOrderProductItem(1, serviceProduct, order, order.Guests.FirstOrDefault(),
                        serviceProduct.Scale?.DefaultSize, _credentials, OrderItemCourse.Unspecified, expectedFee);
                    PluginContext.Log.Info($"Service fee added. Item {newItem.Id} Order {order.Number}[{order.Id}] Amount: {expectedFee}");
                }
            }
            catch (ConstraintViolationException ex)
            {
                PluginContext.Log.Error($"{ex.Message}");
                PluginContext.Operations.AddErrorMessage("Ошибка при добавлении сервисного сбора: " + ex.Message, "AutoAddingServiceChargePlugin");
            }
            catch (EntityAlreadyInUseException ex)
            {
                PluginContext.Log.Error($"{ex.Message} Attempt to add item to order {attempt}");
                // Attempts run from 1 to 5, with 4 seconds of sleep between them, blocking the
                // calling thread for up to 16 seconds. After the fifth failure only an on-screen
                // message is shown.
                if (attempt < 5)
                {
                    Thread.Sleep(4000);
                    ApplyServiceFee(order, operations, existingFee, expectedFee, serviceProduct, attempt + 1);
                    return;
                }
                else
                {
                    PluginContext.Operations.AddErrorMessage("Ошибка при добавлении сервисного сбора. Добавьте новые позиции в заказ еще раз и закройте заказ,если он открыт на ведомой кассе", "AutoAddingServiceChargePlugin");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                PluginContext.Operations.AddErrorMessage("Ошибка при добавлении сервисного сбора: " + ex.Message, "AutoAddingServiceChargePlugin");
            }
        }

        /// <summary>
        /// Adds or updates a service fee item for every chargeable item of the order, per guest,
        /// and removes service fees that no longer belong to an item.
        /// </summary>
        /// <param name="order">IOrder</param>
        /// <param name="orderData">OrderData</param>
        private void AddOrUpdateServiceFees(IOrder order, OrderData orderData)
        {
            var serviceFeeProduct = PluginContext.Operations.TryGetProductById(_serviceFeeProductId);
            if (serviceFeeProduct == null)
            {
                PluginContext.Log.Warn("Service fee product not found. Aborting processing");
                return;
            }

            var guestGroups = order.Items.GroupBy(i => i.Guest);

            foreach (var guestItemGroup in guestGroups)
            {
                // Deleted items, fee lines and trigger lines are left out, so only real dishes get
                // a fee. The compound list below applies the same filter to the primary component.
                var orderItems = guestItemGroup.OfType<IOrderProductItem>().Where(i => !i.Deleted && i.Product.Id != _serviceFeeProductId && i.Product.Id != _triggerDishId).ToList();

                var compoundItems = guestItemGroup.OfType<IOrderCompoundItem>().Where(i => !i.Deleted && i.PrimaryComponent.Product.Id != _serviceFeeProductId && i.PrimaryComponent.Product.Id != _triggerDishId).ToList();



                // обработка обычных товаров
                foreach (var item in orderItems)
                {
                    // The fee base is the line cost plus the cost of its assigned modifiers.
                    decimal totalItemCost = item.Cost + item.AssignedModifiers.Sum(i => i.Cost);
                    HandleServiceFeeForItem(order, orderData, item.Id, totalItemCost, serviceFeeProduct, guestItemGroup.Key);
                }

                // обработка комбо
                foreach (var item in compoundItems)
                {
                    decimal totalItemCost = item.PrimaryComponent.Cost + item.CommonModifiers.Sum(i => i.Cost);
                    HandleServiceFeeForItem(order, orderData, item.Id, totalItemCost, serviceFeeProduct, guestItemGroup.Key);
                }
            }

            // удаляем сервисные сборы и записи кэша для позиций, которых больше нет в заказе
            foreach (var kv in orderData.Items.ToList())
            {
                // For each cached link, the item and its fee line are looked up among both product
                // and compound lines. A link counts as orphaned only when the item is gone but its
                // fee line is still present.
                var itemInOrder = order.Items.OfType<IOrderProductItem>().FirstOrDefault(i => i.Id == kv.Key && !i.Deleted);
                var serviceFeeInOrder = order.Items.OfType<IOrderProductItem>().FirstOrDefault(i => i.Id == kv.Value.ServiceFeeId && !i.Deleted);

                // комбо
                var itemInOrderCompound = order.Items.OfType<IOrderCompoundItem>().FirstOrDefault(i => i.Id == kv.Key && !i.Deleted);
                var serviceFeeInOrderCompound = order.Items.OfType<IOrderCompoundItem>().FirstOrDefault(i => i.Id == kv.Value.ServiceFeeId && !i.Deleted);

                // Считаем, что позиция есть, если найден обычный товар или комбо
                bool itemStillExists = itemInOrder != null || itemInOrderCompound != null;
                bool serviceFeeStillExists = serviceFeeInOrder != null || serviceFeeInOrderCompound != null;


                if (!itemStillExists && serviceFeeStillExists)
                {
                    var serviceFeeId = serviceFeeInOrder != null ? serviceFeeInOrder.Id : serviceFeeInOrderCompound.Id;
                    PluginContext.Log.Info($"Removing orphan service fee {serviceFeeId}");
                    if (serviceFeeInOrder != null)
                        DeleteServiceFee(order, serviceFeeInOrder);
                    else
                        DeleteServiceFee(order, serviceFeeInOrderCompound);
                    // Only links whose fee line was deleted are dropped. Links whose item and fee
                    // line are both gone stay in the cache.
                    orderData.Items.Remove(kv.Key);
                }
            }

            // check for services charge, if we don't proccess any positions we should remove service charge
            order = PluginContext.Operations.GetOrderById(order.Id);
            var serviceFees = order.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted && i.Product.Id == _serviceFeeProductId).ToList();
            if (orderData.Items.Count == 0 && serviceFees.Any())
            {
                foreach(var fee in serviceFees)
                {
                    DeleteServiceFee(order, fee);
                }
            }
        }

        /// <summary>
        /// Makes sure one chargeable item has a fee line of the right amount for its guest. It
        /// keeps the linked line when both amount and base are unchanged, otherwise reuses an
        /// unlinked line of the same guest and exact cost. Failing that, it deletes the stale
        /// linked line and adds a new one.
        /// </summary>
        private void HandleServiceFeeForItem(IOrder order, OrderData orderData, Guid itemId, decimal totalItemCost,
                                     IProduct serviceFeeProduct, IOrderGuestItem guestItem)
        {
            // Reads the percentage from settings on each call rather than from the value stored in
            // the constructor.
            int feePercent = Properties.Settings.Default.ServiceChargePercent;
            decimal serviceFeeAmount = Math.Round(totalItemCost * feePercent / 100, 2);

            // get or create OrderItemData for this item
            if (!orderData.Items.TryGetValue(itemId, out var itemData))
            {
                // The empty entry is stored before the searches, so it already counts as a cached
                // item. Its ServiceFeeId stays at the default until a fee line is linked or added.
                itemData = new OrderItemData();
                orderData.Items[itemId] = itemData;
            }

            // get all existing service fee items in the order
            var existingFees = order.Items.OfType<IOrderProductItem>()
                .Where(i => i.Product.Id == _serviceFeeProductId && !i.Deleted)
                .ToList();

            // check if we already have a valid service fee item for this product
            IOrderProductItem currentFeeItem = existingFees.FirstOrDefault(i => i.Id == itemData.ServiceFeeId);
            // All three must hold: the linked line exists, its cost equals the new fee, and the
            // item's base is unchanged. For example, a base moving from 200 to 250 at 10 percent
            // makes the fee 25 instead of 20 and goes on below.
            if (currentFeeItem != null && currentFeeItem.Cost == serviceFeeAmount && totalItemCost == itemData.ItemPriceTotal)
            {
                // everything is in place; no changes needed
                return;
            }

            // try to find an orphan service fee item that is still in the order (i.e. its ID isn't linked in orderData),
            // belongs to the same guest, and whose cost is exactly the required amount.
            IOrderProductItem orphanToReuse = existingFees.FirstOrDefault(i =>
                !orderData.Items.Values.Any(v => v.ServiceFeeId == i.Id)
                && i.Guest.Id == guestItem.Id
                && serviceFeeAmount == i.Cost
            );

            // Reusing an unlinked line replaces the placeholder entry and leaves the old linked
            // line, if any, in the order. The line is not deleted here.
            if (orphanToReuse != null)
            {
                // reuse the orphaned fee item by updating orderData
                orderData.Items[itemId] = new OrderItemData
                {
                    GuestId = orphanToReuse.Guest.Id,
                    ServiceFeeId = orphanToReuse.Id,
                    ServiceFeeAmount = serviceFeeAmount,
                    ItemPriceTotal = totalItemCost
                };
                return;
            }

            // if we have an existing service fee item that now is incorrect, delete it
            if (currentFeeItem != null)
            {
                DeleteServiceFee(order, currentFeeItem);
            }

            // if there is no valid (or reusable) fee item, add a new one
            if (Screen is IOrderEditScreen)
            {
                PluginContext.Operations.TryEditCurrentOrder(tuple =>
                {
                    if (tuple.Item1.Id != order.Id)
                    {
                        PluginContext.Log.Info($"Current order {tuple.Item1.Id}. Editable order {order.Id}.");
                        AddItemToOrder(order, totalItemCost, serviceFeeProduct, guestItem, PluginContext.Operations, serviceFeeAmount, itemData);
                    }
                    else
                    {
                        AddItemToOrder(order, totalItemCost, serviceFeeProduct, guestItem, tuple.Item2, serviceFeeAmount, itemData);
                    }
                });
            }
            else
            {
                PluginContext.Log.Info($"Editable order {order.Id}.");
                AddItemToOrder(order, totalItemCost, serviceFeeProduct, guestItem, PluginContext.Operations, serviceFeeAmount, itemData);
            }
        }

        /// <summary>
        /// Adds one fee line for the given guest at the fee amount as an open price. On success it
        /// writes the new line's id and amounts into the same OrderItemData object held in the
        /// cache. On failure that entry keeps its earlier values, so the next update tries again.
        /// </summary>
        private void AddItemToOrder(IOrder order, decimal totalItemCost, IProduct serviceFeeProduct, IOrderGuestItem guestItem, IOperationService os, decimal serviceFeeAmount, OrderItemData itemData, int attempt = 1)
        {
            try
            {
                order = PluginContext.Operations.GetOrderById(order.Id);
                var newItem = os.AddOrderProductItem(1, serviceFeeProduct, order, guestItem, serviceFeeProduct.Scale?.DefaultSize, _credentials, OrderItemCourse.Unspecified, serviceFeeAmount);
                itemData.ServiceFeeId = newItem.Id;
                itemData.ServiceFeeAmount = serviceFeeAmount;
                itemData.ItemPriceTotal = totalItemCost;
                itemData.GuestId = guestItem.Id;
                PluginContext.Log.Info($"Added item {newItem.Id} to order for order {order.Number} [{order.Id}]. Сustom data {JsonConvert.SerializeObject(itemData)}");
            }
            catch (ConstraintViolationException ex)
            {
                PluginContext.Log.Error($"{ex.Message}");
                PluginContext.Operations.AddErrorMessage("Ошибка при добавлении сервисного сбора: " + ex.Message, "AutoAddingServiceChargePlugin");
            }
            catch (EntityAlreadyInUseException ex)
            {
                PluginContext.Log.Error($"{ex.Message} Attempt to add item to order {attempt}");
                // Same retry scheme as ApplyServiceFee: up to five attempts with 4-second blocking
                // sleeps, then an on-screen message.
                if (attempt < 5)
                {
                    Thread.Sleep(4000);
                    AddItemToOrder(order, totalItemCost, serviceFeeProduct, guestItem, os, serviceFeeAmount, itemData, attempt + 1);
                    return;
                }
                else
                {
                    PluginContext.Operations.AddErrorMessage("Ошибка при добавлении сервисного сбора. Добавьте новые позиции в заказ еще раз и закройте заказ,если он открыт на ведомой кассе", "AutoAddingServiceChargePlugin");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                PluginContext.Operations.AddErrorMessage("Ошибка при добавлении сервисного сбора: " + ex.Message, "AutoAddingServiceChargePlugin");
            }
        }

        /// <summary>
        /// Removes all service fee items from the order.
        /// </summary>
        /// <param name="order">IOrder</param>
        private void DeleteExistingServiceFees(IOrder order)
        {
            foreach (var item in order.Items.OfType<IOrderProductItem>().Where(i => i.Product.Id == _serviceFeeProductId && !i.Deleted).ToList())
            {
                PluginContext.Log.Info($"Deleting service fee product item {item.Id}");
                DeleteServiceFee(order, item);
            }
        }

        /// <summary>
        /// Looks only at plain product lines. Compound items with the trigger dish as primary
        /// component are not detected here.
        /// </summary>
        private bool HasTriggerDish(IOrder order)
        {
            return order.Items.OfType<IOrderProductItem>().Any(i => i.Product.Id == _triggerDishId && !i.Deleted);
        }

        /// <summary>
        /// A null item is a no-op. An in-use error is retried up to five times with 4-second
        /// sleeps. Any other error, or a fifth failed attempt, asks the operator to remove the
        /// lines by hand.
        /// </summary>
        private void DeleteServiceFee(IOrder order, IOrderRootItem serviceFeeItem, int attempt = 1)
        {
            if (serviceFeeItem == null) return;

            PluginContext.Log.Info($"Deleting service fee item {serviceFeeItem.Id}");

            try
            {
                if (Screen is IOrderEditScreen)
                {
                    // Inside the edit screen only the order that is open for editing goes through
                    // the editing session; other orders use the plugin's operation service.
                    PluginContext.Operations.TryEditCurrentOrder(tuple =>
                    {
                        if (tuple.Item1.Id != order.Id)
                        {
                            DeleteItem(order, serviceFeeItem, PluginContext.Operations);
                        }
                        else
                        {
                            DeleteItem(order, serviceFeeItem, tuple.Item2);
                        }
                    });
                }
                else
                {
                    DeleteItem(order, serviceFeeItem, PluginContext.Operations);
                }
            }
            catch (EntityAlreadyInUseException ex)
            {
                PluginContext.Log.Error($"{ex.Message} Attempt to add item to order {attempt}");
                if (attempt < 5)
                {
                    Thread.Sleep(4000);
                    DeleteServiceFee(order, serviceFeeItem, attempt + 1);
                    return;
                }
                else
                {
                    PluginContext.Operations.AddErrorMessage("Ошибка при удалении сервисного сбора. Удалите позиции вручную", "AutoAddingServiceChargePlugin");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                PluginContext.Operations.AddErrorMessage("Ошибка при удалении сервисного сбора: " + ex.Message + ". Удалите позиции вручную", "AutoAddingServiceChargePlugin");
            }
        }

        /// <summary>
        /// Printed lines cannot be deleted like unsent ones, so they are removed through
        /// DeletePrintedOrderItems with a removal type that writes nothing off. Unprinted lines are
        /// deleted directly. Both paths re-read the order first.
        /// </summary>
        private void DeleteItem(IOrder order, IOrderRootItem serviceFeeItem, IOperationService os, int attempt = 0)
        {
            // if the item has already been printed, delete it as a printed item without writeoff
            if (serviceFeeItem.PrintTime.HasValue)
            {
                // First throws when no active removal type has WriteoffType.None. That exception
                // reaches the general handler in DeleteServiceFee.
                var results = os.GetActiveRemovalTypes().First(x => x.WriteoffType == WriteoffType.None);
                order = PluginContext.Operations.GetOrderById(order.Id);
                os.DeletePrintedOrderItems("Удаление сервисного сбора", WriteoffOptions.WithoutWriteoff(results), order, new List<IOrderRootItem> { serviceFeeItem }, _credentials);
            }
            else
            {
                order = PluginContext.Operations.GetOrderById(order.Id);
                os.DeleteOrderItem(order, serviceFeeItem, _credentials);
            }
        }
    }
}
