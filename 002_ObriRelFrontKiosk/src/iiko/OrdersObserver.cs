/*
 * Watches order change notifications from the front API and reacts when an order is closed or
 * deleted. The constructor makes two subscriptions. One drops the order's entry from the kiosk
 * payments cache on close or delete. The other sends a refund code to the kiosk terminal that
 * placed a deleted order: it reads the kiosk order cache, checks a plugin setting and cache flags,
 * finds the connected websocket client by terminal id and notifies it. The subscriptions stay on a
 * stack until Dispose releases them.
 */
namespace ObriRel.Front.Kiosk.iiko;

using System.Collections.Generic;
using System.Linq;
using System;
using System.Reactive.Linq;

using ObriRel.Front.Kiosk.WPF;

using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

using ObriRel.Front.Kiosk.Properties;
using ObriRel.Front.Kiosk.Transport.Models;
using ObriRel.Front.Kiosk.Services.Server;

/// <summary>
/// Owns the subscription handles; order changes are handled from construction until Dispose is
/// called.
/// </summary>
internal sealed class OrdersObserver : IDisposable
{
    /// <summary>
    ///  Список зарегистрированных подписок, которые при итерации или остановке работы плагина будут отписаны
    /// </summary>
    private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();

    /// <summary>
    /// A deleted order matches both filters, so both handlers run for it; a closed order only
    /// reaches the payments cleanup.
    /// </summary>
    public OrdersObserver()
    {
        // Проверяет изменение статуса заказа на OrderStatus.Deleted (заказ удалён)
        this._subscriptions.Push(PluginContext.Notifications.OrderChanged
            .Where(x => x.Entity.Status == OrderStatus.Deleted)
            .Select(x => x.Entity)
            .Subscribe(OnOrderDeleted));

        _subscriptions.Push(
            PluginContext.Notifications.OrderChanged
                .Where(x => x.Entity.Status == OrderStatus.Closed || x.Entity.Status == OrderStatus.Deleted)
                .Select(x => x.Entity.Id)
                .Subscribe(TryDeleteOrderPaymentsData));
    }

    /// <summary>
    /// Removes the entry only when it is present, so later close or delete events for the same id
    /// do nothing.
    /// </summary>
    private void TryDeleteOrderPaymentsData(Guid orderId)
    {
        if (FenvoDexPlugin.KioskOrderPaymentsCache.Contains(orderId))
        {
            FenvoDexPlugin.KioskOrderPaymentsCache.Delete(orderId);
        }
    }

    /// <summary>
    /// Handler for the deleted-order stream; it passes true so the refund code is also shown in a
    /// window on the front.
    /// </summary>
    private static void OnOrderDeleted(IOrder order)
    {
        try
        {
            ProcessDeletedOrder(order, true);
        }
        catch (Exception ex)
        {
            PluginContext.Log.Error("Got exception in OnOrderDeleted", ex);
        }
    }

    /// <summary>
    /// Each early return leaves without sending. The setting-off and no-client cases keep the cache
    /// entry, while the recreate, refund-flag and zero-payment cases remove it. Any exception is
    /// caught and logged rather than rethrown.
    /// </summary>
    public static void ProcessDeletedOrder(IOrder order, bool isFromFront)
    {
        try
        {
            // Blocks the calling thread for two seconds before the cache is read.
            System.Threading.Thread.Sleep(2000);

            // Orders without a kiosk cache entry are ignored entirely.
            if (FenvoDexPlugin.KioskOrderCache.TryGetById(order.Id, out var order_cache))
            {
                if (!FenvoDexPlugin.GlobalSettings.Get(s => s.SendReturnPaymentNotification))
                {
                    PluginContext.Log.Info(
                        "Notification will not be sent - \"SendReturnPaymentNotification\" from plugin config is false");
                    return;
                }

                if (order_cache.IsNeedRecreateOrder)
                {
                    PluginContext.Log.Info(
                        "Notification will not be sent - \"IsNeedRecreateOrder\" from order cache is true");
                    // если это переоткрытый заказ - нужно очистить кэш и выйти
                    FenvoDexPlugin.KioskOrderCache.Delete(order.Id);
                    return;
                }

                if (order_cache.NotifyForRefund)
                {
                    PluginContext.Log.Info(
                        "Notification will not be sent - \"NotifyForRefund\" from order cache is true");
                    // в кассе удалили заказ, который не был удален или отменен на стороне конфигуратора
                    FenvoDexPlugin.KioskOrderCache.Delete(order.Id);
                    return;
                }

                // The payment sum is checked only for orders paid at the kiosk; for example,
                // payments of 150 and -150 sum to 0, so no notification is sent.
                if (!order_cache.IsWithoutKioskPayment)
                {
                    if (order_cache.KioskRefundData.Payments == null ||
                        order_cache.KioskRefundData.Payments.Sum(x => x.Value) == 0)
                    {
                        PluginContext.Log.Info("Notification will not be sent - payments sum is 0");
                        // если не было внеш.оплат - нет смысла отправлять код возврата
                        FenvoDexPlugin.KioskOrderCache.Delete(order.Id);
                        return;
                    }
                }

                var clientId = Guid.Empty;
                // Takes the first connected client whose terminal id equals the cached Tid.
                // Clients without a terminal id are skipped, and with no match clientId stays
                // Guid.Empty.
                foreach (var client in WsHandler.ConnectedClientsCache.GetAllItemsAsReadonly())
                {
                    if (client.Value.TerminalId != null)
                    {
                        if (client.Value.TerminalId.Value.Equals(order_cache.Tid))
                        {
                            clientId = client.Key;
                            break;
                        }
                    }
                }

                if (clientId.Equals(Guid.Empty))
                {
                    PluginContext.Log.Info(
                        "Notification will not be sent - \"clientId\" equals \"Guid.Empty\"");
                    // если не нашли подключенного клиента - отправлять уже некуда
                    return;
                }

                // Sends a ReturnPayment message carrying the refund code and user session to the
                // matched client.
                FenvoDexPlugin.WebSocketConnectionManager.NotifyClient(clientId, "ReturnPayment",
                    new KioskRefundNotificationData(order_cache.KioskRefundData.Code,
                        order_cache.KioskRefundData.UserSession));
                PluginContext.Log.Info(Resources.RefundCode + " " + order_cache.KioskRefundData.Code);
                if (isFromFront)
                {
                    // The window is created and shown through the UI dispatcher; ShowDialog keeps
                    // it modal until it is closed.
                    WPF.UiDispatcher.DispatcherCallback(() =>
                    {
                        var window = new WPF.ReturnCodeWPF(order_cache.KioskRefundData.Code);
                        window.ShowDialog();
                    });
                }

                PluginContext.Log.Info("Refund code(" + order_cache.KioskRefundData.Code +
                                       ") sended by the notify message");
            }
        }
        catch (Exception ex)
        {
            PluginContext.Log.Error($"{ex}");
        }
    }

    public void Dispose()
    {
        // Popping disposes subscriptions in reverse order of registration. A RemotingException is
        // ignored and the loop continues; any other exception leaves the loop with the remaining
        // subscriptions still on the stack.
        while (this._subscriptions.Any())
        {
            var subscription = this._subscriptions.Pop();
            try
            {
                subscription.Dispose();
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                // Ошибку удалённого вызова при отписке игнорируем
            }
        }

        PluginContext.Log.Info("Observer stopped");
    }
}
