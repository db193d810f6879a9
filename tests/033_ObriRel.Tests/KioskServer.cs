/*
 * Serves JSON-RPC over WebSocket on a loopback port the system picks. Accept does the HTTP upgrade
 * by hand for each TCP client, wraps the stream in a server-side WebSocket and starts Serve on it.
 * Serve answers one request per message through Answer until the socket closes. Calls and _sockets
 * are shared between these loops and the test, each under its own lock; Dispose stops the listener
 * before aborting the open sockets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Host;

namespace SouschefMarkingTests
{
    /// <summary>
    /// Plays the kiosk plugin 002's websocket server for the test, answering as 002's handlers do:
    /// AuthorizeExternalClient (only SouchefMarkingPlugin), CheckMark (OK for a mark the online check
    /// accepts, here the set ValidMarks), PayOrder (pays the order in the host; ERROR for an unknown
    /// order, a JSON-RPC error when paying throws).
    /// </summary>
    public sealed class KioskServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port; Port reads it back once the listener has
        /// started.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly HostState _state;
        private readonly List<WebSocket> _sockets = new List<WebSocket>();
        public readonly HashSet<string> ValidMarks = new HashSet<string>();
        public readonly List<string> Calls = new List<string>();
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public KioskServer(HostState state)
        {
            _state = state;
            _listener.Start();
            Task.Run(Accept);
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                // AcceptTcpClientAsync throws once Dispose stops the listener, and that ends the
                // loop.
                try { client = await _listener.AcceptTcpClientAsync(); } catch { return; }
                var stream = client.GetStream();
                var head = "";
                var one = new byte[1];
                while (!head.EndsWith("\r\n\r\n") && await stream.ReadAsync(one, 0, 1) == 1) head += (char)one[0];
                var key = Regex.Match(head, @"Sec-WebSocket-Key: *(\S+)", RegexOptions.IgnoreCase).Groups[1].Value;
                // The handshake answer is Base64 of SHA-1 over the client key joined to the fixed
                // GUID that the WebSocket standard defines.
                var accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                var reply = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                await stream.WriteAsync(reply, 0, reply.Length);
                // CreateFromStream is found by its signature and invoked with isServer true, no
                // subprotocol and a 30 s keep-alive.
                var socket = (WebSocket)typeof(WebSocket).GetMethod("CreateFromStream", new[] { typeof(Stream), typeof(bool), typeof(string), typeof(TimeSpan) })
                    .Invoke(null, new object[] { stream, true, null, TimeSpan.FromSeconds(30) });
                lock (_sockets) _sockets.Add(socket);
                _ = Task.Run(() => Serve(socket));
            }
        }

        private async Task Serve(WebSocket socket)
        {
            var buffer = new byte[8192];
            while (socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result;
                try { result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None); } catch { return; }
                if (result.MessageType == WebSocketMessageType.Close) return;
                var request = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count));
                var method = (string)request["method"];
                var p = (JObject)request["params"];
                // Each call is logged as the method name, a space and the params as compact JSON,
                // the form the tests match with StartsWith and Contains.
                lock (Calls) Calls.Add(method + " " + p.ToString(Formatting.None));
                var answer = new JObject { ["jsonrpc"] = "2.0", ["id"] = request["id"] };
                try { answer["result"] = new JObject { ["status"] = Answer(method, p) }; }
                catch (Exception e) { answer["error"] = new JObject { ["code"] = -32603, ["message"] = e.GetBaseException().Message }; }
                var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
            }
        }

        private string Answer(string method, JObject p)
        {
            switch (method)
            {
                case "AuthorizeExternalClient":
                    if ((string)p["pluginName"] != "SouchefMarkingPlugin") throw new ArgumentOutOfRangeException("pluginName");
                    return "OK";
                case "CheckMark":
                    return ValidMarks.Contains((string)p["commodityMark"]) ? "OK" : "ERROR";
                case "PayOrder":
                    // An orderId the host does not know gives "ERROR". A known order is paid as
                    // the host's first user, and a throw there turns into an error reply.
                    var order = _state.TryGetOrder((Guid)p["orderId"]);
                    if (order == null) return "ERROR";
                    _state.PayOrder(_state.Data.Users[0].Id, order.Id, true);
                    return "OK";
                default:
                    throw new InvalidOperationException("Unknown call");
            }
        }

        /// <summary>Drops every connection (the server goes away for a moment).</summary>
        public void DropConnections()
        {
            lock (_sockets)
            {
                // Abort makes the pending receive in Serve throw, so each Serve loop returns.
                foreach (var socket in _sockets) socket.Abort();
                _sockets.Clear();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            DropConnections();
        }
    }
}
