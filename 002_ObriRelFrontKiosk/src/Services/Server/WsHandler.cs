/*
 * Runs one kiosk websocket connection from the handshake to the close. HandleAsync accepts the
 * upgrade through AcceptAsync, which builds the handshake itself when the listener's own accept
 * throws NotImplementedException. It then registers the client in a static cache under a fresh
 * connection id and loops, reading whole messages. Each text message is answered on a separate
 * task by AnswerAsync, which runs the JSON-RPC processor with the connection id as context and
 * writes the reply under the client's semaphore. However the loop ends, the finally block removes
 * the client from the cache and disposes the socket.
 */
using System;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AustinHarris.JsonRpc;
using ObriRel.Front.Kiosk.Interfaces;
using ObriRel.Front.Kiosk.Transport.Models;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk.Services.Server
{
    /// <summary>
    /// Accepts a kiosk's websocket, keeps it in the connected clients under a new connection id, answers
    /// each text message with the JSON-RPC processor (the services read the connection id from the
    /// context) and removes the client when the socket closes.
    /// </summary>
    public class WsHandler : IWsHandler
    {
        /// <summary>
        /// The fixed GUID that the websocket handshake standard appends to the client's
        /// Sec-WebSocket-Key before SHA-1 hashing. Only the fallback handshake in AcceptAsync uses
        /// it.
        /// </summary>
        private const string WebSocketGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        /// <summary>
        /// Static so that RPC services with no reference to this handler can find a connected
        /// client by its connection id; Finalize reads it this way. Each constructed handler
        /// replaces the value.
        /// </summary>
        public static IWebSocketConnectedClientsCache ConnectedClientsCache { get; private set; }

        private readonly ILog _log;

        public WsHandler(IWebSocketConnectedClientsCache connectedClientsCache, ILog log)
        {
            ConnectedClientsCache = connectedClientsCache;
            _log = log;
        }

        public async Task HandleAsync(HttpListenerContext context, CancellationToken token)
        {
            HttpListenerWebSocketContext wsContext;
            try
            {
                wsContext = await AcceptAsync(context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _log.Error("Websocket handshake failed", e);
                context.Response.StatusCode = 500;
                context.Response.Close();
                return;
            }

            // A new id for every connection. It is handed to the JSON-RPC processor as context, so
            // a service method can look this client up in ConnectedClientsCache.
            var connectionId = Guid.NewGuid();
            var clientIp = context.Request.RemoteEndPoint?.Address.ToString();
            // The semaphore has one slot, so only one send runs on this socket at a time. The
            // client starts with type Unknown and no user session; clientIp is null when the
            // request has no remote endpoint.
            var client = new ConnectedWsClientModel(wsContext, clientIp, WebSocketClientType.Unknown, new SemaphoreSlim(1, 1), null);
            ConnectedClientsCache.Add(connectionId, client);
            _log.Info($"Websocket client {clientIp} connected as {connectionId}");

            var socket = wsContext.WebSocket;
            // A 64 KiB receive buffer. A longer message arrives in several reads and is joined in
            // the MemoryStream below.
            var buffer = new byte[64 * 1024];
            try
            {
                // The loop ends when the socket leaves Open, the token is cancelled, a close frame
                // arrives, or one of the exception types caught below is thrown.
                while (socket.State == WebSocketState.Open && !token.IsCancellationRequested)
                {
                    var message = new MemoryStream();
                    WebSocketReceiveResult received;
                    // Reads until EndOfMessage, so a message split over several frames is decoded
                    // as one. For example, a 100 KiB message comes in as a 64 KiB read followed by
                    // a 36 KiB read.
                    do
                    {
                        received = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), token).ConfigureAwait(false);
                        message.Write(buffer, 0, received.Count);
                    } while (!received.EndOfMessage);

                    // A close frame is answered with a normal closure and ends the loop; its bytes
                    // are never decoded as a request.
                    if (received.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).ConfigureAwait(false);
                        break;
                    }

                    var request = Encoding.UTF8.GetString(message.ToArray());
                    // Not awaited, so a slow RPC call does not hold up reading the next message.
                    // As a result, replies can go out in a different order than the requests came
                    // in.
                    _ = Task.Run(() => AnswerAsync(client, connectionId, request));
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is IOException || e is ObjectDisposedException)
            {
                // These exception types count as an ordinary drop and are logged as info. Any
                // other exception leaves the method only after the finally block has run.
                _log.Info($"Websocket client {connectionId} dropped: {e.Message}");
            }
            finally
            {
                // Runs on every way out of the loop, so a dropped or closed client is always taken
                // out of the cache.
                ConnectedClientsCache.TryRemove(connectionId);
                _log.Info($"Websocket client {connectionId} disconnected");
                socket.Dispose();
            }
        }

        private async Task AnswerAsync(ConnectedWsClientModel client, Guid connectionId, string request)
        {
            try
            {
                _log.Info($"REQUEST {connectionId}: {request}");
                // The connection id is the context value that Finalize reads back through
                // JsonRpcContext.Current(). A null or empty result is not sent.
                var response = await JsonRpcProcessor.Process(request, connectionId).ConfigureAwait(false);
                if (string.IsNullOrEmpty(response))
                    return;

                _log.Info($"RESPONSE {connectionId}: {response}");
                var bytes = Encoding.UTF8.GetBytes(response);
                // Waits for the client's single-slot semaphore, so two concurrent replies never
                // write their frames into each other on the same socket.
                await client.ClientSemaphoreSlim.WaitAsync().ConfigureAwait(false);
                try
                {
                    // The socket may have closed while the call was running; in that case the
                    // reply is dropped.
                    if (client.WebSocketContext.WebSocket.State == WebSocketState.Open)
                        await client.WebSocketContext.WebSocket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
                }
                finally
                {
                    client.ClientSemaphoreSlim.Release();
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed here because this method runs on a detached task
                // whose exception nobody observes.
                _log.Error($"Answering websocket client {connectionId} failed", e);
            }
        }

        /// <summary>
        /// The listener's own accept where the runtime has it; Mono's listener lacks it, so there the
        /// handshake is answered on the connection's stream and the runtime's websocket is built on it.
        /// </summary>
        private static async Task<HttpListenerWebSocketContext> AcceptAsync(HttpListenerContext context)
        {
            try
            {
                // Passing null asks for no subprotocol.
                return await context.AcceptWebSocketAsync(null).ConfigureAwait(false);
            }
            catch (NotImplementedException)
            {
            }

            // The fallback reaches private members by reflection: the context's Connection
            // property, then that connection's stream field. If the property is missing,
            // NotSupportedException is thrown, and HandleAsync reports it as a failed handshake
            // with status 500.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            var connection = typeof(HttpListenerContext).GetProperty("Connection", flags)?.GetValue(context)
                             ?? throw new NotSupportedException("websocket accept is not available");
            var stream = (Stream)connection.GetType().GetField("stream", flags).GetValue(connection);

            var key = context.Request.Headers["Sec-WebSocket-Key"];
            // Sec-WebSocket-Accept is the base64 of the SHA-1 hash of the client's key followed by
            // the fixed GUID.
            var accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + WebSocketGuid)));
            var reply = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            // Once this 101 reply is written, the stream carries websocket frames instead of HTTP.
            await stream.WriteAsync(reply, 0, reply.Length).ConfigureAwait(false);

            // WebSocket.CreateFromStream is found by its parameter types (stream, isServer,
            // subProtocol, keepAliveInterval). Passing true makes this socket the server side,
            // with a 30-second keep-alive.
            var webSocket = (WebSocket)typeof(WebSocket).GetMethod("CreateFromStream", new[] { typeof(Stream), typeof(bool), typeof(string), typeof(TimeSpan) })
                .Invoke(null, new object[] { stream, true, null, TimeSpan.FromSeconds(30) });

            var request = context.Request;
            // Calls the non-public constructor of HttpListenerWebSocketContext with the request
            // data, an empty subprotocol list, the client's version and key, and the new socket.
            // Callers then get the same type as from the listener's own accept.
            return (HttpListenerWebSocketContext)Activator.CreateInstance(typeof(HttpListenerWebSocketContext), flags, null,
                new object[]
                {
                    request.Url, request.Headers, request.Cookies, context.User, context.User?.Identity?.IsAuthenticated ?? false,
                    request.IsLocal, request.IsSecureConnection, request.Headers["Origin"],
                    new string[0], request.Headers["Sec-WebSocket-Version"], key, webSocket
                }, null);
        }
    }
}
