/*
 * Watches kitchen order changes and prompts for marking codes on items whose kitchen processing
 * status reaches the configured threshold. While the cafe session is open, each non-deleted change
 * passes group, base-order, status and origin filters. The payment handler then gets a chance to
 * settle the order. If it does not, each cooking item's marked modifiers and then the item itself
 * are synced with the shared item cache and handed to the marking helper. Services come from the
 * static container, so it must be initialized before an instance is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ObriRel.SouschefMarking.SdkAdapters;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;

namespace ObriRel.SouschefMarking
{
    public class KitchenOrdersTracker : IDisposable
    {
        private readonly CompositeDisposable _subscriptions;
        private readonly ILogSousChefMarkingPlugin _logger = DependencyInjectionContainer.GetService<ILogSousChefMarkingPlugin>();
        private readonly IMarkedKitchenOrdersItemCache _markedKitchenOrdersItemCache = DependencyInjectionContainer.GetService<IMarkedKitchenOrdersItemCache>();
        private readonly IMarkingProductHelper _markingProductHelper = DependencyInjectionContainer.GetService<IMarkingProductHelper>();
        private readonly IOrderPaymentHandler _orderPaymentHandler = DependencyInjectionContainer.GetService<IOrderPaymentHandler>();
        private readonly ISettingsProvider _settingsProvider = DependencyInjectionContainer.GetService<ISettingsProvider>();
        /// <summary>
        /// Threshold status from settings; items below it are only tracked in the cache, and items
        /// at or above it may be scanned.
        /// </summary>
        private readonly KitchenOrderItemProcessingStatus _kitchenOrderItemProcessingStatus;
        /// <summary>
        /// Order origin names to handle; an empty list means every origin is handled.
        /// </summary>
        private readonly List<string> _processedOrderOriginNames;
        /// <summary>
        /// Starts false, so events are processed until the first CafeSessionClosing notification.
        /// </summary>
        private bool _isCafeSessionClosed;

        public KitchenOrdersTracker()
        {
            // All three subscriptions live in one CompositeDisposable, so Dispose ends them
            // together.
            _subscriptions = new CompositeDisposable
            {
                PluginContext.Notifications.KitchenOrderChanged
                    .Where(_ => _isCafeSessionClosed == false)
                    .Where(e => e.EventType != EntityEventType.Deleted)
                    .Select(e => e.Entity)
                    .Subscribe(OnKitchenOrderChanged),

                PluginContext.Notifications.CafeSessionClosing.Subscribe(_ => _isCafeSessionClosed = true),
                PluginContext.Notifications.CafeSessionOpening.Subscribe(_ => _isCafeSessionClosed = false)
            };

            _kitchenOrderItemProcessingStatus = _settingsProvider.KitchenOrderItemProcessingStatus;
            _processedOrderOriginNames = _settingsProvider.ProcessedOrderOriginNames;
        }

        private bool IsOrderFromCurrentGroup(IKitchenOrder kitchenOrder)
        {
            ITerminalsGroup hostGroup = PluginContext.Operations.GetHostTerminalsGroup();
            // Resolves the kitchen order's group through its table's restaurant section; orders
            // from other terminal groups are logged and ignored.
            ITerminalsGroup kitchenOrderGroup = kitchenOrder.Table.RestaurantSection.TerminalsGroup;

            if (hostGroup.Id == kitchenOrderGroup.Id)
            {
                return true;
            }

            _logger.Info($"Kitchen order {kitchenOrder.Id} {kitchenOrder.Number} terminal group id: {kitchenOrderGroup.Id} is not equal to current terminal group id: {hostGroup.Id}");

            return false;
        }

        private bool IsOrderHasValidStatusForHandling(IOrder order)
        {
            // Relies on enum ordering: only statuses declared before Closed count as open orders.
            return order.Status < OrderStatus.Closed;
        }

        /// <summary>
        /// Returns false when the item has not yet reached the threshold, or when the cache already
        /// holds it at this same status. This way repeated events for an unchanged item do not
        /// reopen the scan.
        /// </summary>
        private bool IsKitchenItemHasValidProcessingStatus(IKitchenOrder kitchenOrder, KitchenOrderItemProcessingStatus processingStatus, Guid orderItemId)
        {
            if (processingStatus < _kitchenOrderItemProcessingStatus)
            {
                return false;
            }

            if (_markedKitchenOrdersItemCache.TryGetValue(kitchenOrder, orderItemId, out MarkedKitchenOrderItem markedKitchenOrderItem) && markedKitchenOrderItem.KitchenOrderItemProcessingStatus == processingStatus)
            {
                return false;
            }

            return true;
        }

        private void OnKitchenOrderChanged(IKitchenOrder kitchenOrder)
        {
            try
            {
                _logger.Info($"In OnKitchenOrderChanged kitchen order id: {kitchenOrder.Id} number: {kitchenOrder.Number}");

                if (IsOrderFromCurrentGroup(kitchenOrder) == false)
                {
                    return;
                }

                IOrder order = PluginContext.Operations.TryGetOrderById(kitchenOrder.BaseOrderId);

                if (order == null)
                {
                    _logger.Warn($"For kitchen order {kitchenOrder.Id} {kitchenOrder.Number} base order not found, subscription will be cancelled.");
                    return;
                }

                if (IsOrderHasValidStatusForHandling(order) == false)
                {
                    _logger.Warn($"For kitchen order id: {kitchenOrder.Id} number: {kitchenOrder.Number}, order id: {order.Id} order status is not valid {Enum.GetName(typeof(OrderStatus), order.Status)}, subscription will be cancelled.");
                    return;
                }

                // Example: with a single origin name configured, an order from any other origin
                // returns here; with none configured this check is skipped.
                if (_processedOrderOriginNames.Any() && !_processedOrderOriginNames.Contains(order.OriginName))
                {
                    _logger.Info($"Kitchen order {kitchenOrder.Id} {kitchenOrder.Number} will be skipped, because order origin {order.OriginName} was present in config file.");
                    return;
                }

                // The payment task is waited on synchronously, and a true result ends processing
                // for this change.
                if (_orderPaymentHandler.PayKitchenOrderWithoutMarkedItems(kitchenOrder, order).Result)
                {
                    return;
                }

                if (_orderPaymentHandler.TryPayOrRemarkKitchenOrder(kitchenOrder))
                {
                    return;
                }

                foreach (IKitchenOrderCookingItem kitchenOrderItem in kitchenOrder.Items.Where(i => i.Deleted == false))
                {
                    // First throws if the kitchen item has no matching base order item; the
                    // exception is caught and logged below, which abandons the remaining items.
                    IOrderRootItem orderItem = order.Items.First(i => i.Id == kitchenOrderItem.BaseOrderItemId);

                    if (orderItem is IOrderProductItem orderProductItem)
                    {
                        // Modifiers are handled before their parent product, each keyed in the
                        // cache by the modifier's own id.
                        foreach (IOrderModifierItem markedModifier in orderProductItem.AssignedModifiers.Where(m => m.Deleted == false))
                        {
                            // The cache is refreshed before the status check, so an item that fell
                            // below the threshold is first recorded at its new status.
                            UpdateMarkedKitchenOrderItemStatusInCache(ref kitchenOrder, kitchenOrderItem, markedModifier.Id);

                            if (_markingProductHelper.CheckIfProductIsMarked(markedModifier.Product, markedModifier.Id, kitchenOrder))
                            {
                                // The cast and First assume the kitchen item is a product item
                                // with a modifier for this base modifier; otherwise the exception
                                // goes to the catch below.
                                IKitchenOrderModifierItem kitchenOrderModifierItem =
                                    (kitchenOrderItem as IKitchenOrderProductItem).Modifiers.First(m => m.BaseOrderModifierId == markedModifier.Id);

                                if (IsKitchenItemHasValidProcessingStatus(kitchenOrder, kitchenOrderModifierItem.ProcessingStatus, markedModifier.Id))
                                {
                                    var modifierOrderItemAdapter = new ModifierOrderItemAdapter(markedModifier);
                                    _markingProductHelper.ProcessMarkingOrderItem(kitchenOrder, order, kitchenOrderItem, modifierOrderItemAdapter);
                                }
                            }
                        }
                    }

                    // The product itself is keyed by the base order item id.
                    UpdateMarkedKitchenOrderItemStatusInCache(ref kitchenOrder, kitchenOrderItem, orderItem.Id);

                    if (IsKitchenItemHasValidProcessingStatus(kitchenOrder, kitchenOrderItem.ProcessingStatus, orderItem.Id))
                    {
                        if ((orderItem is IOrderProductItem productItem) && _markingProductHelper.CheckIfProductIsMarked(productItem.Product, orderItem.Id, kitchenOrder))
                        {
                            var productOrderItemAdapter = new ProductOrderItemAdapter(productItem);
                            _markingProductHelper.ProcessMarkingOrderItem(kitchenOrder, order, kitchenOrderItem, productOrderItemAdapter);
                        }
                        else
                        {
                            // Reached both for non-product items and for product items that
                            // CheckIfProductIsMarked rejects.
                            _logger.Warn($"Kitchen order item {kitchenOrderItem.Id} has unsupported type for changing marking code or CheckIfProductIsMarked false, only {nameof(IOrderProductItem)} is supported.");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error("Got exception in OnKitchenOrderChanged", exception);
            }
            finally
            {
                // Logged whether the handler returned early, finished or failed.
                _logger.Info($"Releasing subscription for kitchen order id: {kitchenOrder.Id} number: {kitchenOrder.Number}");
            }
        }

        /// <summary>
        /// Acts only while the item is below the threshold and already cached. It stores the lower
        /// status, so reaching the threshold again counts as a change, and it turns
        /// MarkedSkippedRescan back into Marked so the rescan prompt can appear again. Example: an
        /// entry cached as Marked at the threshold status is saved with the lower status when the
        /// item drops below it. When the item returns to the threshold,
        /// IsKitchenItemHasValidProcessingStatus passes and the helper asks about rescanning.
        /// </summary>
        private void UpdateMarkedKitchenOrderItemStatusInCache(ref IKitchenOrder kitchenOrder, IKitchenOrderCookingItem kitchenOrderItem, Guid orderItemId)
        {
            if (kitchenOrderItem.ProcessingStatus < _kitchenOrderItemProcessingStatus)
            {
                if (_markedKitchenOrdersItemCache.TryGetValue(kitchenOrder, orderItemId, out MarkedKitchenOrderItem cachedOrderItem))
                {
                    cachedOrderItem.KitchenOrderItemProcessingStatus = kitchenOrderItem.ProcessingStatus;

                    switch (cachedOrderItem.MarkedOrderItemState)
                    {
                        case MarkedOrderItemState.NotMarked:
                        case MarkedOrderItemState.Marked:
                            // kitchenOrder is passed by ref, so the caller's variable holds
                            // whatever reference AddOrUpdate leaves in it.
                            _markedKitchenOrdersItemCache.AddOrUpdate(ref kitchenOrder, orderItemId, cachedOrderItem);
                            break;

                        case MarkedOrderItemState.MarkedSkippedRescan:
                            cachedOrderItem.MarkedOrderItemState = MarkedOrderItemState.Marked;
                            _markedKitchenOrdersItemCache.AddOrUpdate(ref kitchenOrder, orderItemId, cachedOrderItem);
                            break;
                    }
                }
            }
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
        }
    }
}
