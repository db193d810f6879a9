/*
 * Starts the plugin. It records the host terminal group, terminal and credentials in static
 * properties, makes the API client and checks its data, then loads the product list into
 * MenuServices. It blocks on each of these calls, so a failure there ends the constructor. It then
 * opens the websocket component, sends each order change to one OrdersHandler method by event type
 * and status, forwards kitchen order changes to the service and starts a resend timer. Dispose
 * stops the timer, ends the subscriptions and disposes the client.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using SymeVo.WelsaRix.ApiClient;
using SymeVo.WelsaRix.Extensions;
using SymeVo.WelsaRix.Handlers;
using SymeVo.WelsaRix.WebSocket;

namespace SymeVo.WelsaRix
{
    /// <summary>
    /// Open prices from the WelsaRix service, closed orders and kitchen statuses reported to it, its
    /// commands taken over the websocket: the start that makes the handlers, the API client and the
    /// connection.
    /// </summary>
    [PluginLicenseModuleId(21016318)]
    public class WelsaRixPlugin : IFrontPlugin
    {
        internal static Guid TerminalGroupId { get; private set; }
        internal static Guid TerminalId { get; private set; }
        internal static WelsaRixApiClient ApiClient { get; private set; }
        internal static MenuServices MenuServices { get; private set; }
        internal static ICredentials Credentials { get; private set; }
        internal const string Sender = "WelsaRix";
        internal static TimeSpan? TimeForWarnMessage { get; } = null;

        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        private readonly Timer _resendTimer;

        public WelsaRixPlugin()
        {
            TerminalGroupId = PluginContext.Operations.GetHostTerminalsGroup().Id;
            TerminalId = PluginContext.Operations.GetHostTerminal().Id;
            Credentials = PluginContext.Operations.GetCredentials();

            ApiClient = new WelsaRixApiClient();
            // Must finish before GetProducts, because both calls block the constructor in order.
            ApiClient.CheckValidApiClientData().GetAwaiter().GetResult();
            MenuServices = new MenuServices(ApiClient.GetProducts().GetAwaiter().GetResult());

            _subscriptions.Add(new WebSocketComp());
            _subscriptions.Add(PluginContext.Notifications.OrderChanged.Subscribe(e =>
            {
                var order = e.Entity;
                // The order of the checks decides the route. A created order goes to OrderCreated
                // whatever its status, and a closed order goes to OrderClosed even on a removal
                // event. A deleted status or a removal goes to OrderDeleted and records the id,
                // and anything else counts as a change.
                if (e.EventType == EntityEventType.Created)
                    OrdersHandler.OrderCreated(order).GetAwaiter().GetResult();
                else if (order.Status == OrderStatus.Closed)
                    OrdersHandler.OrderClosed(order).GetAwaiter().GetResult();
                else if (order.Status == OrderStatus.Deleted || e.EventType == EntityEventType.Removed)
                {
                    OrdersHandler.OrderDeleted(order);
                    OrdersHandler.AddToDeletedOrdersList(order.Id);
                }
                else
                    OrdersHandler.OrderChanged(order).GetAwaiter().GetResult();
            }));
            _subscriptions.Add(PluginContext.Notifications.KitchenOrderChanged.Subscribe(e =>
                _ = ApiClient.SendOrderStatus(e.Entity.GetOrderInfo())));
            // ResentEvent first fires one minute after start and then every minute.
            _resendTimer = new Timer(OrdersHandler.ResentEvent, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));

            PluginContext.Log.Info("WelsaRix plugin started.");
        }

        public void Dispose()
        {
            // The timer is disposed first, before the subscriptions and the client it uses.
            _resendTimer.Dispose();
            _subscriptions.ForEach(s => s.Dispose());
            ApiClient?.Dispose();
        }
    }
}
