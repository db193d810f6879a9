/*
 * Answers the HTTP resources for orders, configurations, kiosks, data files and plugin state.
 * Success goes through JsonAnswer, with status 200, JSON body and the response closed. Failures go
 * through SetErrorResponseBody. Each path that returns normally closes the response itself, so
 * callers need not close it. Order and system work is delegated to the services passed in;
 * configurations, connected kiosks and files are read from shared static stores.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ObriRel.Front.Kiosk.Interfaces;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk.Services.Server.Rest
{
    /// <summary>Writes a JSON answer.</summary>
    internal static class JsonAnswer
    {
        public static async Task WriteAsync(HttpListenerContext context, object value)
        {
            // A null value serializes as the JSON text null.
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
            context.Response.StatusCode = 200;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    /// <summary>GET ?status= lists kiosk orders; POST ?id=&amp;action=reAddPayment|refund acts on one.</summary>
    public class OrderHandler : IOrderHandler
    {
        private readonly Interfaces.IOrderService _orderService;

        public OrderHandler(Interfaces.IOrderService orderService) { _orderService = orderService; }

        public async Task HandleAsync(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            if (context.Request.HttpMethod == "GET")
            {
                // A missing or empty status lists orders of every status.
                await JsonAnswer.WriteAsync(context, _orderService.GetOrdersByStatusAsync(query["status"]));
                return;
            }

            // Any method other than GET reaches the action path, and the id is checked before the
            // action.
            if (!Guid.TryParse(query["id"], out var orderId))
            {
                await context.SetErrorResponseBody("Invalid order id", HttpStatusCode.BadRequest);
                return;
            }

            // Action names match case-sensitively, so "Refund" is answered as unknown.
            switch (query["action"])
            {
                case "reAddPayment":
                    // The answer is a JSON true or false.
                    await JsonAnswer.WriteAsync(context, _orderService.ReAddPayment(orderId));
                    break;
                case "refund":
                    await JsonAnswer.WriteAsync(context, _orderService.Refund(orderId));
                    // The answer is a JSON string: either the refund-sent message with its code or
                    // the no-refund-data message.
                    break;
                default:
                    await context.SetErrorResponseBody("Unknown action", HttpStatusCode.BadRequest);
                    break;
            }
        }
    }

    /// <summary>GET ?id= answers a kiosk configuration.</summary>
    public class ConfigHandler : IConfigHandler
    {
        public async Task HandleAsync(HttpListenerContext context)
        {
            // A malformed id and an unknown id both answer 404.
            if (!Guid.TryParse(context.Request.QueryString["id"], out var id) || !ConfigStorage.TryGetConfigurationById(id, out var config))
            {
                await context.SetErrorResponseBody("Configuration not found", HttpStatusCode.NotFound);
                return;
            }

            await JsonAnswer.WriteAsync(context, config);
        }
    }

    /// <summary>GET lists the connected kiosks.</summary>
    public class KiosksHandler : IKiosksHandler
    {
        /// <summary>
        /// One entry per connection; the client type is sent as its enum name.
        /// </summary>
        public Task HandleAsync(HttpListenerContext context)
            => JsonAnswer.WriteAsync(context, WsHandler.ConnectedClientsCache.GetAllItemsAsReadonly()
                .Select(c => new { connectionId = c.Key, c.Value.KioskId, c.Value.KioskName, c.Value.IP, type = c.Value.ClientType.ToString(), c.Value.IsDisabled }));
    }

    /// <summary>GET /name answers a file of the plugin's data directory.</summary>
    public class StaticFileHandler : IStaticFileHandler
    {
        public async Task HandleAsync(HttpListenerContext context)
        {
            // Only the last path segment is used, so "/files/menuSchema.json" reads
            // "menuSchema.json"; a trailing slash gives an empty name and a 404.
            var name = Path.GetFileName(context.Request.Url.AbsolutePath);
            var path = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), name ?? string.Empty);
            if (string.IsNullOrEmpty(name) || !File.Exists(path))
            {
                await context.SetErrorResponseBody("File not found", HttpStatusCode.NotFound);
                return;
            }

            // The whole file is read into memory; no content type is set and the status stays at
            // its default.
            var bytes = File.ReadAllBytes(path);
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    /// <summary>GET answers the plugin's state; POST runs an action.</summary>
    public class SystemHandler : ISystemHandler
    {
        private readonly ISystemService _systemService;

        public SystemHandler(ISystemService systemService) { _systemService = systemService; }

        /// <summary>
        /// Any method other than GET is treated as an action request.
        /// </summary>
        public Task HandleAsync(HttpListenerContext context)
            => context.Request.HttpMethod == "GET"
                ? JsonAnswer.WriteAsync(context, _systemService.GetSystemInfo())
                : _systemService.ProcessOperationAction(context);
    }
}
