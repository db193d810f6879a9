/*
 * Backs the order and system handlers. Orders come from the kiosk order cache, are resolved on the
 * till and are mapped to the HTTP order shape. Re-adding a payment and refunds act on single
 * orders. The system side reports version, server address and kiosk names, and maps a posted
 * action name to one of the cashier menu's button actions.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using ObriRel.Front.Kiosk.Helpers;
using ObriRel.Front.Kiosk.Interfaces;
using ObriRel.Front.Kiosk.Services.Server.Dtos;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk.Services.Server.Rest
{
    /// <summary>Kiosk orders (those in the kiosk order cache) for the HTTP side.</summary>
    public class OrderService : Interfaces.IOrderService
    {
        /// <summary>
        /// Only cached kiosk orders the till still finds are listed; status compares
        /// case-insensitively with the status name, so "closed" matches Closed.
        /// </summary>
        public IEnumerable<Order> GetOrdersByStatusAsync(string status)
            => FenvoDexPlugin.KioskOrderCache.Keys
                .Select(id => PluginContext.Operations.TryGetOrderById(id))
                .Where(o => o != null && (string.IsNullOrEmpty(status) || string.Equals(o.Status.ToString(), status, StringComparison.OrdinalIgnoreCase)))
                .Select(o => new Order { Id = o.Id, Number = o.Number, Status = o.Status.ToString(), Sum = o.ResultSum })
                .ToList();

        /// <summary>
        /// False when the till has no such order or when the button helper reports failure.
        /// </summary>
        public bool ReAddPayment(Guid orderId)
        {
            var order = PluginContext.Operations.TryGetOrderById(orderId);
            return order != null && DependencyInjectionContainer.ResolveService<IPluginButtonsHelper>()
                .TryReAddPaymentButtonProcessing(PluginContext.Operations, order);
        }

        public string Refund(Guid orderId)
        {
            // Without a cached entry or refund data, only the message is returned and nothing is
            // processed.
            if (!FenvoDexPlugin.KioskOrderCache.TryGetById(orderId, out var cached) || cached.KioskRefundData == null)
                return Properties.Resources.RefundDataNull;

            var order = PluginContext.Operations.TryGetOrderById(orderId);
            iiko.OrdersObserver.ProcessDeletedOrder(order, true);
            // The answer is the sent message followed by the kiosk refund code.
            return Properties.Resources.RefundMessageSent + cached.KioskRefundData.Code;
        }
    }

    /// <summary>The plugin's state and the cashier menu's actions for the HTTP side.</summary>
    public class SystemService : ISystemService
    {
        private readonly IPluginButtonsHelper _buttonsHelper;
        private readonly IJsonSettingsService _settings;

        public SystemService(IPluginButtonsHelper buttonsHelper, IJsonSettingsService settings)
        {
            _buttonsHelper = buttonsHelper;
            _settings = settings;
        }

        /// <summary>
        /// A kiosk with no name is listed by its connection key.
        /// </summary>
        public SystemInfo GetSystemInfo() => new SystemInfo
        {
            Version = typeof(FenvoDexPlugin).Assembly.GetName().Version.ToString(),
            Host = _settings.Get<string>(s => s.WebSocketServerHost),
            Port = _settings.Get<int>(s => s.WebSocketServerPort),
            Kiosks = WsHandler.ConnectedClientsCache.GetAllItemsAsReadonly().Select(c => c.Value.KioskName ?? c.Key.ToString()).ToList()
        };

        public async Task ProcessOperationAction(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream))
                body = await reader.ReadToEndAsync();

            ActionTypes action;
            try
            {
                // The body is trimmed and stripped of quotes, then reserialized as a JSON string,
                // so both UpdateMenu and "UpdateMenu" parse to the enum. An unknown name raises a
                // JsonException.
                action = JsonConvert.DeserializeObject<ActionTypes>(JsonConvert.SerializeObject(body.Trim().Trim('"')));
            }
            catch (JsonException)
            {
                await context.SetErrorResponseBody("Unknown action", HttpStatusCode.BadRequest);
                return;
            }

            // Any other action value runs nothing but still answers 204.
            switch (action)
            {
                case ActionTypes.RebootPlugin: _buttonsHelper.RebootPluginButtonProcessing(); break;
                case ActionTypes.UpdateMenu: _buttonsHelper.ReloadMenuButtonProcessing(); break;
                case ActionTypes.UpdateSettings: _buttonsHelper.ReloadSettingsButtonProcessing(); break;
            }

            context.Response.StatusCode = 204;
            context.Response.Close();
        }
    }
}
