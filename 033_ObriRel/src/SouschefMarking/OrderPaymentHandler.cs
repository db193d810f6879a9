/*
 * Decides when a kitchen order can be sent for payment through the web socket client and, after a
 * successful payment, moves its kitchen items back to the configured processing status.
 * PayKitchenOrderWithoutMarkedItems handles orders whose ready items carry no marked products and
 * pays without asking. TryPayOrRemarkKitchenOrder handles orders with items found in the
 * marked-items cache: it shows a confirmation dialog and either pays or records a remark choice.
 * Both public methods first consult the confirmed-processed cache, where they also store the
 * outcome, so an order recorded as paid is not paid again. The current screen is tracked through a
 * ScreenChanged subscription, and the status threshold is read once at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using ObriRel.SouschefMarking.WPF.Factory;
using ObriRel.SouschefMarking.WPF.Factory.Notification;
using ObriRel.SouchiefMarking.WPF.View;
using ObriRel.SouchiefMarking.WPF.ViewModel;
using ObriRel.SouschefMarking.WebSocket;
using ObriRel.SouschefMarking.WebSocket.Dtos;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;

namespace ObriRel.SouschefMarking;

internal sealed class OrderPaymentHandler : IOrderPaymentHandler, IDisposable
{
    private readonly CompositeDisposable _subscriptions;
    private readonly ILogSousChefMarkingPlugin _logger;
    private readonly IWebSocketClient _webSocketClient;
    private readonly IWindowsShower _windowsShower;
    private readonly ISettingsProvider _settingsProvider;
    private readonly IMarkingProductHelper _markingProductHelper;
    /// <summary>
    /// Looked up by kitchen order plus item or modifier id; a hit counts as marked and carries a
    /// stored processing status, which IsMarkedItemsProcessingStatusValid checks instead of the
    /// live item status.
    /// </summary>
    private readonly IMarkedKitchenOrdersItemCache _markedKitchenOrdersItemCache;

    /// <summary>
    /// Per kitchen order, holds the last dialog outcome (Pay or Remarked) and, for Remarked, the
    /// time it was chosen.
    /// </summary>
    private readonly IConfirmedProcessedKitchenOrdersCache _confirmedProcessedKitchenOrdersCache;

    /// <summary>
    /// Threshold: items at or above it count as ready, and after payment items above it are moved
    /// back down to it.
    /// </summary>
    private readonly KitchenOrderItemProcessingStatus _processingStatusFromConfig;
    /// <summary>
    /// Stays null until the first ScreenChanged notification arrives.
    /// </summary>
    private IScreen _screen;

    public OrderPaymentHandler(
        ILogSousChefMarkingPlugin logger,
        IWebSocketClient webSocketClient,
        IWindowsShower windowsShower,
        ISettingsProvider settingsProvider,
        IMarkingProductHelper markingProductHelper,
        IMarkedKitchenOrdersItemCache markedKitchenOrdersItemCache,
        IConfirmedProcessedKitchenOrdersCache confirmedProcessedKitchenOrdersCache
    )
    {
        _logger = logger;
        _webSocketClient = webSocketClient;
        _windowsShower = windowsShower;
        _settingsProvider = settingsProvider;
        _markingProductHelper = markingProductHelper;
        _markedKitchenOrdersItemCache = markedKitchenOrdersItemCache;
        _confirmedProcessedKitchenOrdersCache = confirmedProcessedKitchenOrdersCache;
        // The composite owns both the screen subscription and the web socket client, so disposing
        // it ends the subscription and closes the client.
        _subscriptions = new CompositeDisposable(
            PluginContext.Notifications.ScreenChanged.Subscribe(screen => _screen = screen),
            _webSocketClient
        );
        _processingStatusFromConfig = _settingsProvider.KitchenOrderItemProcessingStatus;
    }

    /// <summary>
    /// Returns true when it has dealt with the order (already paid, paid now, or payment failed and
    /// an error was shown), and false when any ready item is marked or below the threshold, leaving
    /// the order to other handling.
    /// </summary>
    public async Task<bool> PayKitchenOrderWithoutMarkedItems(IKitchenOrder kitchenOrder, IOrder order)
    {
        // Deleted items are ignored, and the Any guard makes an order with no live items give
        // false, since All over an empty sequence would be true.
        var isKitchenOrderItemsWithoutMarkedProductsWihCorrectProcessingStatus = kitchenOrder.Items.Any(i => !i.Deleted) &&
                                                                                 kitchenOrder.Items.Where(i => !i.Deleted).All(x => IsKitchenOrderItemsWithoutMarkedProductsWithCorrectProcessingStatus(x));
        _logger.Info($"Kitchen order {kitchenOrder.Id} - isKitchenOrderItemsWithoutMarkedProductsWihCorrectProcessingStatus: {isKitchenOrderItemsWithoutMarkedProductsWihCorrectProcessingStatus}");
        if (isKitchenOrderItemsWithoutMarkedProductsWihCorrectProcessingStatus)
        {
            // A stored Pay outcome means a request was already sent successfully, so no second
            // request is made.
            if (_confirmedProcessedKitchenOrdersCache.TryGetValue(kitchenOrder, out var confirmValue) &&
                confirmValue.ConfirmPaidKitchenOrderWindowButton == ConfirmPaidKitchenOrderWindowButton.Pay)
            {
                _logger.Info($"Kitchen order {kitchenOrder.Id} {kitchenOrder.Number} was paying early..");
                return true;
            }
            
            _logger.Info($"Kitchen order id: {kitchenOrder.Id} number: {kitchenOrder.Number}, order id: {order.Id} contains all not marking order items, trying to pay..");
            var result = await _webSocketClient.PayOrderAsync(kitchenOrder.BaseOrderId);
            var errorMessage = String.Empty;
            // When result is null, errorMessage stays empty and the error text shows only the
            // order number.
            if (result is not null && result.IsSuccess(out errorMessage))
            {
                // Items are moved back before the Pay outcome is cached, so later calls see the
                // order as paid only after the status change was attempted.
                MoveKitchenOrderItemsToPreviousStatus(kitchenOrder);
                _confirmedProcessedKitchenOrdersCache.AddOrUpdate(ref kitchenOrder,
                    (ConfirmPaidKitchenOrderWindowButton.Pay, null)
                );
                _logger.Info($"Order id: {order.Id} number: {order.Number} pay completed successfully");
                PluginContext.Operations.AddNotificationMessage(
                    $"Заказ успешно оплачен №{kitchenOrder.Number}",
                    "SouchefMarkingPlugin",
                    TimeSpan.FromSeconds(20)
                );
                return true;
            }

            PluginContext.Operations.AddErrorMessage(
                $"Ошибка при отправке запроса на оплату заказа №{kitchenOrder.Number}\n{errorMessage}", "SouchefMarkingPlugin", TimeSpan.FromSeconds(20)
            );

            // Also true on failure, so the caller treats the order as handled once the error
            // message is shown.
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true when the order is off the watched screen or already paid, or after a pay
    /// attempt from the dialog; returns false when conditions are unmet, a remark was chosen, or a
    /// remark is under two seconds old.
    /// </summary>
    public bool TryPayOrRemarkKitchenOrder(IKitchenOrder kitchenOrder)
    {
        // With _screen still null, the pattern test is also not matched, so the method returns
        // true before any screen event arrives.
        if (_screen is not IUnknownScreen)
        {
            return true;
        }

        if (_confirmedProcessedKitchenOrdersCache.TryGetValue(kitchenOrder, out var confirmValue))
        {
            switch (confirmValue.ConfirmPaidKitchenOrderWindowButton)
            {
                case ConfirmPaidKitchenOrderWindowButton.Pay:
                    return true;
                case ConfirmPaidKitchenOrderWindowButton.Remarked:
                    // Suppresses re-prompting briefly: remark chosen at 12:00:00, check at
                    // 12:00:01 gives 12:00:02 > now, so false; at 12:00:03 it breaks out and
                    // everything is evaluated again.
                    if (confirmValue.ConfirmPaidKitchenOrderWindowButtonDateTime!.Value.AddSeconds(2) > DateTime.Now)
                    {
                        return false;
                    }

                    break;
                default:
                    // Any enum value other than the two handled ones throws.
                    throw new ArgumentOutOfRangeException(nameof(ConfirmPaidKitchenOrderWindowButton), confirmValue.ConfirmPaidKitchenOrderWindowButton, "Unknown ConfirmPaidKitchenOrderWindowButton");
            }
        }

        var kitchenOrderItems = kitchenOrder.Items.Where(i => !i.Deleted).ToList();
        // Only product items contribute modifiers here; modifiers of compound items are not
        // collected.
        var kitchenOrderModifierItems = kitchenOrderItems.OfType<IKitchenOrderProductItem>().SelectMany(i => i.Modifiers).Where(m => !m.Deleted).ToList();
        var markedItemsFromCache = kitchenOrderItems.Where(i => IsMarkedInCache(i.BaseOrderItemId)).ToList();
        var markedModifierItemsFromCache = kitchenOrderModifierItems.Where(i => IsMarkedInCache(i.BaseOrderModifierId)).ToList();
        // Non-marking products are filtered out first, so an order without marking products yields
        // true here because All over an empty set is true.
        var allMarkedProductsHandledEarly = kitchenOrderItems
                                            .OfType<IKitchenOrderProductItem>()
                                            .Where(kitchenOrderProductItem => _markingProductHelper.IsProductMarking(kitchenOrderProductItem.Product))
                                            .All(kitchenOrderProductItem => _markingProductHelper.IsProductMarkingAndHandledEarly(kitchenOrderProductItem.Product, kitchenOrderProductItem.BaseOrderItemId, kitchenOrder)) &&
                                            kitchenOrderModifierItems
                                            .Where(kitchenOrderModifierItem => _markingProductHelper.IsProductMarking(kitchenOrderModifierItem.Product))
                                            .All(kitchenOrderModifierItem => _markingProductHelper.IsProductMarkingAndHandledEarly(kitchenOrderModifierItem.Product, kitchenOrderModifierItem.BaseOrderModifierId, kitchenOrder));
        // Since && binds tighter than ||, this is true when some product item is marked and every
        // item is at or above the threshold, or when some modifier is marked and every modifier
        // is.
        var anyMarkedItemsWithValidProcessingStatus = kitchenOrderItems.Any(i => IsMarkedInCache(i.BaseOrderItemId)) && kitchenOrderItems.All(i => IsProcessingStatusValid(i.ProcessingStatus)) ||
                                                      kitchenOrderModifierItems.Any(i => IsMarkedInCache(i.BaseOrderModifierId)) && kitchenOrderModifierItems.All(i => IsProcessingStatusValid(i.ProcessingStatus));
        // Checks the status stored in the marked cache for each cached item, and requires at least
        // one cached item.
        var isMarkedItemsProcessingStatusValid = IsMarkedItemsProcessingStatusValid(kitchenOrder,
            processingStatus => IsProcessingStatusValid(processingStatus),
            markedItemsFromCache,
            markedModifierItemsFromCache
        );

        // The dialog is shown only when all three checks hold; otherwise nothing is recorded and
        // false is returned.
        if (anyMarkedItemsWithValidProcessingStatus &&
            allMarkedProductsHandledEarly &&
            isMarkedItemsProcessingStatusValid
           )
        {
            var dialogResultViewModel = DependencyInjectionContainer
                                        .GetService<IDialogResultViewModelFactory>()
                                        .Create(
                                            "Заказ содержащий маркированные позиции готов, отправить заказ на оплату?",
                                            "ПЕРЕМАРКИРОВАТЬ",
                                            "ОПЛАТИТЬ"
                                        );
            _windowsShower.Show(dialogResultViewModel);
            // True means the paying choice; any other close falls through to the remark notice
            // below.
            if (dialogResultViewModel.DialogResult)
            {
                // Blocks the calling thread until the payment response arrives, since this method
                // is synchronous.
                var result = _webSocketClient.PayOrderAsync(kitchenOrder.BaseOrderId).Result;
                var errorMessage = string.Empty;
                if (result is not null && result.IsSuccess(out errorMessage))
                {
                    MoveKitchenOrderItemsToPreviousStatus(kitchenOrder);
                    _confirmedProcessedKitchenOrdersCache.AddOrUpdate(ref kitchenOrder,
                        (ConfirmPaidKitchenOrderWindowButton.Pay, null)
                    );
                    // Reloads the order by its base id only to log its id and number.
                    var historyOrder = PluginContext.Operations.GetOrderById(kitchenOrder.BaseOrderId);
                    _logger.Info($"Order id: {historyOrder.Id} number: {historyOrder.Number} pay completed successfully");
                    return true;
                }

                var notificationErrorViewModel = DependencyInjectionContainer
                                                 .GetService<INotificationViewModelFactory>()
                                                 .Create($"Ошибка при отправке запроса на оплату заказа №{kitchenOrder.Number}\n{errorMessage}", "Ошибка");
                _windowsShower.Show(notificationErrorViewModel);
                // True after a failed request as well, matching the unmarked-order path.
                return true;
            }
            
            var notificationViewModel = DependencyInjectionContainer
                                        .GetService<INotificationViewModelFactory>()
                                        .Create("Для перемаркировки позиций заказа переведите их в предыдущий статус, а затем в последний доступный!", "Внимание");
            _windowsShower.Show(notificationViewModel);
            // Recording Remarked with the current time makes the next call within two seconds
            // return false without re-prompting.
            _confirmedProcessedKitchenOrdersCache.AddOrUpdate(ref kitchenOrder,
                (ConfirmPaidKitchenOrderWindowButton.Remarked, DateTime.Now)
            );
        }

        return false;

        // Relies on the enum's numeric order: a status counts as valid when it is at or beyond the
        // configured one.
        bool IsProcessingStatusValid(KitchenOrderItemProcessingStatus processingStatus) => processingStatus >= _processingStatusFromConfig;

        // Captures kitchenOrder, so lookups are scoped to the order being checked.
        bool IsMarkedInCache(Guid id) => _markedKitchenOrdersItemCache.TryGetValue(kitchenOrder, id, out _);
    }

    /// <summary>
    /// True only for an item at or above the threshold whose product is not flagged as marked and
    /// whose modifiers have no nomenclature code at all; item types other than product and compound
    /// give false.
    /// </summary>
    private bool IsKitchenOrderItemsWithoutMarkedProductsWithCorrectProcessingStatus(IKitchenOrderCookingItem i)
    {
        if (i.ProcessingStatus >= _processingStatusFromConfig)
        {
            // Modifiers are held to a stricter rule than the product: any nomenclature code, even
            // one with IsMarked false, disqualifies the item.
            if (i is IKitchenOrderProductItem productItem && productItem.Product.OuterEconomicActivityNomenclatureCode is not { IsMarked: true } &&
                productItem.Modifiers.All(m => m.Product.OuterEconomicActivityNomenclatureCode is null))
            {
                return true;
            }

            if (i is IKitchenOrderCompoundItem compoundItem)
            {
                // Only the primary component is examined; if it is marked, the check falls through
                // to false.
                if (compoundItem.PrimaryComponent.Product.OuterEconomicActivityNomenclatureCode is not { IsMarked: true })
                {
                    return compoundItem.PrimaryComponent.Modifiers.All(m => m.Product.OuterEconomicActivityNomenclatureCode is null);
                }
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// True when at least one cached item exists and every cached product item and modifier has a
    /// stored status that passes the predicate; an item missing from the marked cache fails.
    /// </summary>
    private bool IsMarkedItemsProcessingStatusValid(
        IKitchenOrder kitchenOrder,
        Func<KitchenOrderItemProcessingStatus, bool> processingStatusPredicate,
        List<IKitchenOrderCookingItem> confirmedProcessedProductItemsFromCache,
        List<IKitchenOrderModifierItem> confirmedProcessedModifierItemsFromCache
    )
    {
        var anyMarkedItems = confirmedProcessedProductItemsFromCache.Any() || confirmedProcessedModifierItemsFromCache.Any();
        var markedProductItemsAreValid = !confirmedProcessedProductItemsFromCache.Any() || confirmedProcessedProductItemsFromCache
            .All(i => _markedKitchenOrdersItemCache.TryGetValue(kitchenOrder, i.BaseOrderItemId, out var markedItem) && processingStatusPredicate.Invoke(markedItem.KitchenOrderItemProcessingStatus));
        var markedModifierItemsAreValid = !confirmedProcessedModifierItemsFromCache.Any() || confirmedProcessedModifierItemsFromCache
            .All(i => _markedKitchenOrdersItemCache.TryGetValue(kitchenOrder, i.BaseOrderModifierId, out var markedItem) && processingStatusPredicate.Invoke(markedItem.KitchenOrderItemProcessingStatus));
        return anyMarkedItems && markedProductItemsAreValid && markedModifierItemsAreValid;
    }
    
    /// <summary>
    /// Retries a failed status change, re-reading the order before each retry; with maxRetries 3
    /// the change is attempted up to four times.
    /// </summary>
    private void MoveKitchenOrderItemsToPreviousStatus(IKitchenOrder kitchenOrder, int maxRetries = 3)
    {
        var attempts = 0;
        
        // Re-reads the order so the loop works with current item statuses rather than the caller's
        // copy.
        kitchenOrder = PluginContext.Operations.GetKitchenOrderById(kitchenOrder.Id);
        while (attempts <= maxRetries)
        {
            var kitchenOrderItemsToMove = new List<IKitchenOrderCookingItem>();
            var separateModifiersToMove = new List<IKitchenOrderModifierItem>();
            foreach (var kitchenOrderItem in kitchenOrder.Items)
            {
                // Compound items are not moved; they are only logged.
                if (kitchenOrderItem is not IKitchenOrderProductItem kitchenOrderProductItem)
                {
                    _logger.Warn($"Kitchen order item {kitchenOrderItem.Id} has unsupported type for moving to previous status, only {nameof(IKitchenOrderProductItem)} is supported.");
                    continue;
                }

                // Items already at or below the threshold are left as they are; only those above
                // it move back down to it.
                if (kitchenOrderProductItem.ProcessingStatus <= _processingStatusFromConfig)
                {
                    _logger.Warn($"Kitchen order item {kitchenOrderItem.Id}, product id: {kitchenOrderProductItem.Product.Id} name: {kitchenOrderProductItem.Product.Name} has processing status {Enum.GetName(typeof(KitchenOrderItemProcessingStatus), kitchenOrderProductItem.ProcessingStatus)}, skipping moving to previous status.");
                    continue;
                }

                kitchenOrderItemsToMove.Add(kitchenOrderProductItem);
                
                // Modifiers are considered only under a product item being moved, and only
                // separate ones above the threshold are passed on.
                foreach (var modifier in kitchenOrderProductItem.Modifiers)
                {
                    if (modifier.ProcessingStatus <= _processingStatusFromConfig)
                    {
                        _logger.Warn($"Kitchen order modifier item {modifier.Id}, product id: {modifier.Product.Id} name: {modifier.Product.Name} has processing status {Enum.GetName(typeof(KitchenOrderItemProcessingStatus), modifier.ProcessingStatus)}, skipping moving to previous status.");
                        continue;
                    }

                    if (!modifier.IsSeparate)
                    {
                        _logger.Warn($"Kitchen order modifier item {modifier.Id}, product id: {modifier.Product.Id} name: {modifier.Product.Name} is not separate, it will not be added to {nameof(separateModifiersToMove)}");
                        continue;
                    }
                    
                    separateModifiersToMove.Add(modifier);
                }
            }
            
            var retVal = PluginContext.Operations.ChangeKitchenOrderItemsProcessingStatus(kitchenOrder, kitchenOrderItemsToMove, separateModifiersToMove, _processingStatusFromConfig);
            if (retVal)
            {
                _logger.Info($"Kitchen order {kitchenOrder.Id} {kitchenOrder.Number} items moved to previous status successfully.");
                return;
            }
            
            attempts++;
            // Trace with maxRetries 3: failures raise attempts to 1, 2 and 3 with a re-read each
            // time; the fourth failure makes attempts 4, the loop ends and the warning is logged.
            if(attempts <= maxRetries)
            {
                _logger.Info($"Failed to change kitchen order items processing status, retrying... Attempt {attempts}/{maxRetries}");
                kitchenOrder = PluginContext.Operations.GetKitchenOrderById(kitchenOrder.Id);
            }
        }
        
        _logger.Warn($"Failed to change kitchen order items processing status after {maxRetries} attempts");
    }
    
    /// <summary>
    /// The client is disposed here directly and also through the composite, which already contains
    /// it.
    /// </summary>
    public void Dispose()
    {
        _subscriptions?.Dispose();
        _webSocketClient?.Dispose();
    }
}
