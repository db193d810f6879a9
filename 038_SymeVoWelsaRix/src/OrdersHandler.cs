/*
 * Sets prices on open-price products in front orders and reports closed orders to the API.
 * Per-order price lists from the API are kept in a LiteDB file in the plugin's data folder,
 * together with processed item ids and closed-order payloads whose send failed. Deleted and closed
 * order ids are kept only in memory. OrderCreated fills the price cache, and OrderChanged reads
 * it, fetching a list when none is stored, then writes prices into items inside an edit of the
 * current order. OrderClosed sends an order's lines once and drops its cache entry, and
 * ResentEvent retries queued payloads through the same SendOrder path.
 */
using Get.Common.Cache;
using SymeVo.WelsaRix.DTOs;
using SymeVo.WelsaRix.Dtos;
using LiteDB;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using SymeVo.WelsaRix.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SymeVo.WelsaRix
{
    internal static partial class OrdersHandler
    {
        /// <summary>
        /// Created when the class is first initialized; the three collections below are all made
        /// from this one database.
        /// </summary>
        private static readonly DataBase _database = new DataBase(System.IO.Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "WelsaRix.db"));
        /// <summary>
        /// Price list per order id, written at creation or first change and removed when the order
        /// closes or is deleted.
        /// </summary>
        private static readonly LiteDatabaseCollection<Guid, List<ProductInfoResponse>> _ordersProductsInfo = _database.CreateNewCollection<Guid, List<ProductInfoResponse>>("OrdersProductsInfo");
        /// <summary>
        /// Item ids per order whose open price the plugin has set.
        /// </summary>
        private static readonly LiteDatabaseCollection<Guid, List<Guid>> _processedOrdersItems = _database.CreateNewCollection<Guid, List<Guid>>("ProcessedOrdersItems");
        /// <summary>
        /// Closed-order payloads whose send failed, keyed by order id; an entry stays until a later
        /// send succeeds or the order is created or deleted again.
        /// </summary>
        private static readonly LiteDatabaseCollection<Guid, OrderInfoRequest> _notSentOrders = _database.CreateNewCollection<Guid, OrderInfoRequest>("NotSendedOrders");
        /// <summary>
        /// Ids passed to AddToDeletedOrdersList; held in memory only, so the list is empty after a
        /// restart.
        /// </summary>
        private static readonly List<Guid?> _deletedOrders = new List<Guid?>();
        /// <summary>
        /// Orders already handled by OrderClosed in this session, so repeated close events for them
        /// send nothing.
        /// </summary>
        private static readonly List<Guid> _closedOrders = new List<Guid>();
        private static bool _isChangedByPlugin;

        internal static async Task OrderCreated(IOrder order)
        {
            try
            {
                // Clears any price list and queued payload left under this id before a fresh list
                // is stored.
                RemoveOldCacheInfo(order);

                var productsInfo = await WelsaRixPlugin.ApiClient.GetProducts();

                // A failure here is only logged; OrderChanged then fetches the list itself on the
                // order's first change.
                _ordersProductsInfo.AddOrUpdate(order.Id, productsInfo);

                PluginContext.Log.Info($"Getted products[{productsInfo.Count}] for new order #{order.Number}[{order.Id}]");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Gor error in OrderCreated. Exception: " + ex.Message);
            }
        }

        internal static async Task OrderChanged(IOrder order)
        {
            if (order is null) return;

            // Orders at bill, closed or deleted are no longer edited for prices.
            if (order.Status == OrderStatus.Bill || order.Status == OrderStatus.Closed || order.Status == OrderStatus.Deleted) return;

            // Edits made inside TryEditCurrentOrder raise OrderChanged again; as events are handled
            // one at a time, that one comes after this flag is reset and finds the prices set.
            if (_isChangedByPlugin) return;

            if (_deletedOrders.Contains(order.Id)) return;

            // A change on an order whose StornedOrderId is listed consumes that one entry and is
            // skipped, so later changes of the same order are handled normally.
            if (_deletedOrders.Contains(order.StornedOrderId))
            {
                _deletedOrders.Remove(order.StornedOrderId);
                return;
            }

            try
            {
                // Prices are fetched once per order and reused by every later change, so API price
                // updates made after that don't reach this order.
                if (!_ordersProductsInfo.TryGetById(order.Id, out var productsInfoForOrder))
                {
                    productsInfoForOrder = await WelsaRixPlugin.ApiClient.GetProducts();
                    _ordersProductsInfo.AddOrUpdate(order.Id, productsInfoForOrder);
                }

                // The empty list is stored at once, so the entry exists even when no item gets
                // changed.
                if (!_processedOrdersItems.TryGetById(order.Id, out var processedOrderItems))
                {
                    processedOrderItems = new List<Guid>();
                    _processedOrdersItems.AddOrUpdate(order.Id, processedOrderItems);
                }

                // Check if order has products with open prices
                var orderItemsToChange = order.Items?.Where(x => x is IOrderProductItem).Select(x => x as IOrderProductItem)
                    .Where(x => x.Product.CanSetOpenPrice && x.Deleted == false).ToList();

                // Items come from the event's order snapshot; each one is looked up again inside
                // the edit below.
                if (orderItemsToChange?.Count > 0)
                { 
                    PluginContext.Log.Info($"Try change order #{order.Number}[{order.Id}] products with open price [{orderItemsToChange.Count}]");

                    // An exception for one item is caught and logged inside the loop, so the
                    // remaining items are still processed.
                    PluginContext.Operations.TryEditCurrentOrder((tuple) =>
                    {
                        _isChangedByPlugin = true;

                        foreach (var orderItemToChange in orderItemsToChange)
                        {
                            try
                            {
                                // Refresh order
                                order = tuple.Item2.GetOrderById(order.Id);

                                // With a size, the entry must match both product and size, and
                                // each SizeId is parsed as a Guid; an unparsable id throws into
                                // the per-item catch. Without a size, the first entry for the
                                // product is taken, whatever its size.
                                var productInfo = orderItemToChange.Size != null 
                                    ? productsInfoForOrder.FirstOrDefault(x => x.ProductId == orderItemToChange.Product.Id && Guid.Parse(x.SizeId) == orderItemToChange.Size.Id)
                                    : productsInfoForOrder.FirstOrDefault(x => x.ProductId== orderItemToChange.Product.Id);

                                // A product missing from the price list is shown to the cashier as
                                // a warning and left unchanged.
                                if (productInfo is null) 
                                {
                                    PluginContext.Operations.AddWarningMessage($"Can't find price for product '{orderItemToChange.Product.Name}'", WelsaRixPlugin.Sender, WelsaRixPlugin.TimeForWarnMessage);
                                    PluginContext.Log.Warn($"Can't find price for product '{orderItemToChange.Product.Name}'[{orderItemToChange.Product.Id}]");
                                    continue;
                                } 
                                else if (productInfo.Price * orderItemToChange.Amount == orderItemToChange.Price * orderItemToChange.Amount)
                                {
                                    PluginContext.Log.Warn($"The price of the product '{orderItemToChange.Product.Name}'[{orderItemToChange.Product.Id}] is already correct.");
                                    continue;
                                }

                                // Refresh order
                                order = tuple.Item2.GetOrderById(order.Id);
                                // The item is taken from the freshly read order rather than the
                                // event snapshot; First throws if the item is gone, and the
                                // per-item catch logs that.
                                var orderItem = order.Items.OfType<IOrderProductItem>().First(i => i.Id == orderItemToChange.Id);
                                // Sets the cached price on the item using the plugin's
                                // credentials.
                                tuple.Item2.SetOpenPrice(productInfo.Price.Value, orderItem, order, WelsaRixPlugin.Credentials);

                                PluginContext.Log.Info($"Changed product '{orderItemToChange.Product.Name}' sum from {orderItemToChange.ResultSum} to {productInfo.Price}");

                                // Mark product item as processed
                                if (processedOrderItems.Contains(orderItemToChange.Id))
                                    processedOrderItems.Remove(orderItemToChange.Id);
                                // Removing before adding keeps each id in the list once and moves
                                // it to the end.
                                processedOrderItems.Add(orderItemToChange.Id);
                            } catch (ConstraintViolationException ex) {
                                PluginContext.Log.Error("Error in OrderChanged. Product '" + orderItemToChange.Product.Name + "'. ConstraintViolationException: " + ex.Message);
                            } catch (Exception ex) {
                                PluginContext.Log.Error($"Unknow error in OrderChanged. Product '{orderItemToChange.Product.Name}'. Exception:\n{ex}");
                            }
                        }

                        // Saved once after all items, so the ids added in this pass are persisted
                        // together.
                        _processedOrdersItems.AddOrUpdate(order.Id, processedOrderItems);
                        // The pause keeps the plugin flag set a second after the edit; the edit's
                        // change events are handled after it.
                        Thread.Sleep(1000);
                    });
                }
            }
            catch (EntityModifiedException ex)
            {
                PluginContext.Log.Error("Error in OrderChanged. EntityModifiedException: " + ex.Message + "\nTrying again...");
            }
            catch (ConstraintViolationException ex)
            {
                PluginContext.Log.Error("Error in OrderChanged. ConstraintViolationException: " + ex.Message);
            }
            catch (NotSupportedException) {}
            catch (LiteException ex)
            {
                PluginContext.Log.Error("Error in OrderChanged. LiteException: " + ex.Message);
            }
            catch (NullReferenceException ex)
            {
                PluginContext.Log.Error("Error in OrderChanged. NullReferenceException: " + ex.Message);
            }
            catch (ArgumentException ex)
            {
                PluginContext.Log.Error("Error in OrderChanged. ArgumentException: " + ex.Message);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Unknow error in OrderChanged. Exception:\n{ex}");
            }
            finally
            {
                // Reset on every path, including when no item needed changing or the lookup
                // failed.
                _isChangedByPlugin = false;
            }
        }

        internal static async Task OrderClosed(IOrder order)
        {
            try
            {
                // Order is not processed by plugin
                if (!_ordersProductsInfo.Contains(order.Id) || _closedOrders.Contains(order.Id))
                    return;

                PluginContext.Log.Info($"Send closed order #{order.Number}[{order.Id}] info.");
                // The payload comes from OrderExtensions.GetOrderInfo, not from the GetOrderInfo
                // extension in this class.
                var orderInfo = OrderExtensions.GetOrderInfo(order);

                // Only the terminal that last changed the order sends it, and only when the order
                // has lines.
                if (order.LastChangedTerminalId == WelsaRixPlugin.TerminalId && orderInfo.Items.Count > 0)
                {
                    await SendOrder(order.Id, orderInfo);
                }

                // The cache entry is dropped even when nothing was sent, so a later close event
                // for this order returns at the check above.
                _ordersProductsInfo.Remove(order.Id);

                _closedOrders.Add(order.Id);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Unknow error in OrderClosed: {ex}");
            }
        }

        internal static void OrderDeleted(IOrder order)
        {
            try
            {
                // Orders on the deleted list keep their cached entries here; any other order loses
                // its price list and queued payload.
                if (_deletedOrders.Contains(order.Id))
                    return;

                RemoveOldCacheInfo(order);

                PluginContext.Log.Info($"Order #{order.Number}[{order.Id}] was deleted.");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Unknow error in OrderDeleted:\n{ex}");
            }
        }

        /// <summary>
        /// Declared async void, so callers can't await it or see its errors; each send failure is
        /// caught and logged, so the loop reaches every queued order.
        /// </summary>
        internal static async void ResentEvent(object state)
        {
            if (_notSentOrders?.Count < 1) return;

            foreach (var item in _notSentOrders.GetAll())
            {
                try
                {
                    await SendOrder(item.Key, item.Value);
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"Unknow error in ResentEvent. Exception:\n{ex}");
                }
            }
        }

        /// <summary>
        /// Removes both entries tied to an order id, checking first so that ids not present are
        /// never passed to Remove.
        /// </summary>
        private static void RemoveOldCacheInfo(IOrder order)
        {
            if (_ordersProductsInfo.Contains(order.Id))
                _ordersProductsInfo.Remove(order.Id);

            if (_notSentOrders.Contains(order.Id))
                _notSentOrders.Remove(order.Id);
        }

        private static async Task SendOrder(Guid id, OrderInfoRequest orderInfo)
        {
            var sendStatus = await WelsaRixPlugin.ApiClient.SendOrderStatus(orderInfo);

            // A failed send stores or replaces the payload for a retry by ResentEvent; a
            // successful send clears any queued copy.
            if (!sendStatus) _notSentOrders.AddOrUpdate(id, orderInfo);
            else
            {
                if (_notSentOrders.Contains(id))
                    _notSentOrders.Remove(id);
            }
        }

        /// <summary>
        /// Empties the price cache entry by entry, logging a failed removal and moving on to the
        /// next.
        /// </summary>
        internal static void RemoveAllOrdersProducts()
        {
            if (_ordersProductsInfo?.Count < 1) return;

            foreach (var item in _ordersProductsInfo.GetAll())
            {
                try
                {
                    _ordersProductsInfo.Remove(item.Key);
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"Unknow error in RemoveAllOrdersProducts:\n{ex}");
                }
            }
        }

        /// <summary>
        /// Keeps only undeleted open-price product lines, the same filter OrderChanged uses, and
        /// copies them into an OrderInfoDto.
        /// </summary>
        internal static OrderInfoDto GetOrderInfo(this IOrder order)
        {
            var items = order.Items?.OfType<IOrderProductItem>().Where(item => item.Deleted == false && item.Product.CanSetOpenPrice).ToList();
            var orderProductItems = new List<IOrderProductItem>(items);
            return new OrderInfoDto(order.Id, orderProductItems);
        }

        /// <summary>
        /// Duplicates are allowed, and OrderChanged removes only one entry for each matching
        /// change.
        /// </summary>
        internal static void AddToDeletedOrdersList(Guid orderId)
        {
            _deletedOrders.Add(orderId);

            if (Properties.Settings.Default.IsFullLogging)
                PluginContext.Log.Info($"Deleted order with id '{orderId}' write to list.");
        }

        /// <summary>
        /// Logs the open-price lines, deleted ones included, with their sums, and changes nothing.
        /// </summary>
        internal static void OrderChangedTest(IOrder order)
        {
            var changedItems = order.Items?.Where(x => x is IOrderProductItem).Select(x => x as IOrderProductItem).Where(x => x.Product.CanSetOpenPrice).ToList();
            if (changedItems?.Count() > 0)
                PluginContext.Log.Info($"Changed order {order.Number} [{order.Id}]:\n{string.Join("\n", changedItems.Select(x => $"{x.Product.Name}[{x.Product.Id}] - {x.ResultSum}"))}");
        }
    }
}
