// Working replacement of the WelsaRix service that the WelsaRix plugin (038) calls. HTTP, every call with
// ?terminal_group_id=&terminal_id= (a terminal group it does not know answers 401 "Invalid token"):
// GET api/v1/menu/current_prices/ gives the prices of the products it sells at an open price (Prices:
// product, size, price, name); POST api/v1/order/postback/ takes a list of orders with their status
// (0 unconfirmed .. 4 submitted, 5 deleted; kept in Postbacks, refused with 400 when an order has no id,
// an unknown status or no items but is not deleted; with Refuse set every postback answers 503).
// Websocket (the plugin connects to ws://127.0.0.1:<WsPort>/ws/plugin/?terminal_group_id=..): the service
// sends its JSON-RPC commands UpdateStocks {updatePricesRequest}, DeleteOrder {orderId, reason,
// paygineOrderId} and CloseOrder {orderId, paymentTypeId, sum} when asked: POST /commands/<method> with
// the params as the body answers the plugin's reply (tests call Command). UpdateStocks also changes the
// prices it serves. The websocket port is WELSARIX_WS_PORT (or a free one), printed at start.
// GET /state shows prices, postbacks and connections.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    [Service("welsarix")]
    public class WelsaRixService : RemoteService, IDisposable
    {
        /// <summary>The terminal group of stubs/FrontHost/HostData.json.</summary>
        public HashSet<string> TerminalGroups { get; } = new HashSet<string> { "5e2d0000-0000-4000-8000-000000000510" };

        /// <summary>Burger (Regular 390, Large 450) and Cola (130) of the host data.</summary>
        public List<JObject> Prices { get; } = new List<JObject>
        {
            Price("5e2d0000-0000-4000-8000-000000000201", "5e2d0000-0000-4000-8000-000000000311", 390, "Burger"),
            Price("5e2d0000-0000-4000-8000-000000000201", "5e2d0000-0000-4000-8000-000000000312", 450, "Burger"),
            Price("5e2d0000-0000-4000-8000-000000000203", null, 130, "Cola 0.5"),
        };
        public List<JObject> Postbacks { get; } = new List<JObject>();
        public bool Refuse { get; set; }

        private readonly TcpListener _listener;
        private readonly ConcurrentDictionary<string, TaskCompletionSource<JObject>> _pending = new ConcurrentDictionary<string, TaskCompletionSource<JObject>>();
        private readonly List<(string query, WebSocket socket)> _sockets = new List<(string, WebSocket)>();
        public int WsPort { get; }
        public string WsUrl => $"ws://127.0.0.1:{WsPort}";

        private static JObject Price(string product, string size, decimal price, string name)
            => new JObject { ["product_id"] = product, ["size_id"] = size, ["price"] = price, ["name"] = name };

        public WelsaRixService()
        {
            _listener = new TcpListener(IPAddress.Loopback, int.TryParse(Environment.GetEnvironmentVariable("WELSARIX_WS_PORT"), out var port) ? port : 0);
            _listener.Start();
            WsPort = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Console.WriteLine($"WelsaRix websocket on {WsUrl}/ws/plugin/");
            Task.Run(Accept);
        }

        /// <summary>A command waits for the plugin's answer, and the plugin may call the service before it answers.</summary>
        protected override Response HandleOutsideLock(Request r)
        {
            var path = r.Path.Trim('/');
            if (r.Method != "POST" || !path.StartsWith("commands/")) return null;
            var answer = Command(path.Substring("commands/".Length), r.Json, TimeSpan.FromSeconds(30));
            return answer == null ? Response.Json(new { error = "no plugin answered" }, 504) : Response.Json(answer);
        }

        public override Response Handle(Request r)
        {
            var path = r.Path.Trim('/');
            if (r.Method == "GET" && path == "state")
                lock (_sockets) return Response.Json(new { Prices, Postbacks, Connections = _sockets.Select(s => s.query) });
            if (!r.Query.TryGetValue("terminal_group_id", out var group) || !TerminalGroups.Contains(group))
                return Response.Json(new { detail = "Invalid token" }, 401);
            if (r.Method == "GET" && path == "api/v1/menu/current_prices") return Response.Json(Prices);
            if (r.Method == "POST" && path == "api/v1/order/postback")
            {
                if (Refuse) return Response.Json(new { detail = "Service unavailable" }, 503);
                var orders = JArray.Parse(r.Body).Cast<JObject>().ToList();
                foreach (var order in orders)
                {
                    var status = (int?)order["Status"] ?? -1;
                    if ((Guid?)order["OrderId"] is null || status < 0 || status > 5 || (status != 5 && !(order["Items"] is JArray items && items.Count > 0)))
                        return Response.Json(new { detail = "Invalid order" }, 400);
                }
                Postbacks.AddRange(orders);
                return Response.Json(new { ok = true });
            }
            return Response.NotFound(r);
        }

        /// <summary>Sends a command to the plugin connected last and returns its answer (null: none in time).</summary>
        public JObject Command(string method, JObject parameters, TimeSpan timeout)
        {
            WebSocket socket;
            lock (_sockets) socket = _sockets.LastOrDefault(s => s.socket.State == WebSocketState.Open).socket;
            if (socket == null) return null;
            if (method == "UpdateStocks")
                lock (this)
                    foreach (JObject price in parameters["updatePricesRequest"] as JArray ?? new JArray(parameters["updatePricesRequest"]))
                    {
                        Prices.RemoveAll(p => (string)p["product_id"] == (string)price["product_id"] && (string)p["size_id"] == (string)price["size_id"]);
                        Prices.Add(price);
                    }
            var id = Guid.NewGuid().ToString();
            var reply = new TaskCompletionSource<JObject>();
            _pending[id] = reply;
            var text = new JObject { ["jsonrpc"] = "2.0", ["method"] = method, ["params"] = parameters, ["id"] = id }.ToString(Newtonsoft.Json.Formatting.None);
            lock (socket) socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            var answered = reply.Task.Wait(timeout);
            _pending.TryRemove(id, out _);
            return answered ? reply.Task.Result : null;
        }

        /// <summary>Waits until a plugin is connected.</summary>
        public bool WaitConnected(TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < until)
            {
                lock (_sockets) if (_sockets.Any(s => s.socket.State == WebSocketState.Open)) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        // Mono's HttpListener cannot accept websockets: the handshake (RFC 6455) is done on a TcpListener and
        // the stream handed to the runtime's WebSocket.CreateFromStream (public in Mono, not in the net48
        // reference assemblies, hence reflection).
        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch { return; }
                _ = Task.Run(async () =>
                {
                    var stream = client.GetStream();
                    var head = "";
                    var one = new byte[1];
                    while (!head.EndsWith("\r\n\r\n") && await stream.ReadAsync(one, 0, 1) == 1) head += (char)one[0];
                    var key = Regex.Match(head, @"Sec-WebSocket-Key: *(\S+)", RegexOptions.IgnoreCase).Groups[1].Value;
                    var query = Regex.Match(head, @"^GET (\S+)").Groups[1].Value;
                    var accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                    var reply = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                    await stream.WriteAsync(reply, 0, reply.Length);
                    var socket = (WebSocket)typeof(WebSocket).GetMethod("CreateFromStream", new[] { typeof(Stream), typeof(bool), typeof(string), typeof(TimeSpan) })
                        .Invoke(null, new object[] { stream, true, null, TimeSpan.FromSeconds(30) });
                    lock (_sockets) _sockets.Add((query, socket));
                    Console.WriteLine($"WelsaRix: plugin connected {query}");
                    await Receive(socket);
                });
            }
        }

        private async Task Receive(WebSocket socket)
        {
            var buffer = new byte[65536];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var message = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        message.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    var json = JObject.Parse(Encoding.UTF8.GetString(message.ToArray()));
                    if (json["method"] != null)
                    {
                        // A call of the plugin: answered with an empty result.
                        var answer = new JObject { ["jsonrpc"] = "2.0", ["result"] = new JObject(), ["id"] = json["id"] }.ToString(Newtonsoft.Json.Formatting.None);
                        lock (socket) socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(answer)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                    }
                    else if (_pending.TryGetValue((string)json["id"] ?? "", out var pending))
                        pending.TrySetResult(json);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"WelsaRix: websocket closed: {e.GetBaseException().Message}");
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_sockets) foreach (var s in _sockets) s.socket.Dispose();
        }
    }
}
