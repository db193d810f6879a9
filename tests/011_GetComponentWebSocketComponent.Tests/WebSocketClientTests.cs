/*
 * Checks WebSocketClient in both directions against a hand-made server. The server calls the
 * client's greet method, found through JsonRpcMethod in this assembly, and the client calls sum
 * and awaits the server's reply. The server accepts one TCP connection and completes the websocket
 * handshake itself. After that, both sides exchange JSON-RPC 2.0 text frames through Send and
 * Receive.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Get.Component.JsonRpc.Attributes;
using Get.Component.WebSocketComponent;
using Xunit;

public class ClientMethods
{
    [JsonRpcMethod("greet")]
    public string Greet(string name) => "hello " + name;
}

/// <summary>
/// The lowercase property name matches the "total" key in the result of the server's reply.
/// </summary>
public class Total { public int total { get; set; } }

public class WebSocketClientTests
{
    private static async Task<string> Receive(WebSocket socket)
    {
        // One ReceiveAsync reads at most 8192 bytes of a single frame. The short messages here
        // fit, and a longer one would come back only in part.
        var buffer = new byte[8192];
        var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
        return Encoding.UTF8.GetString(buffer, 0, result.Count);
    }

    private static Task Send(WebSocket socket, string text) =>
        socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);

    // Mono's HttpListener lacks AcceptWebSocketAsync, so the server does the RFC 6455 handshake on a
    // TcpListener and hands the stream to the runtime's WebSocket.CreateFromStream (public in Mono,
    // absent from the net48 reference assemblies, hence the reflection).
    private static async Task<WebSocket> AcceptWebSocket(TcpListener listener)
    {
        var stream = (await listener.AcceptTcpClientAsync()).GetStream();
        var head = "";
        var buffer = new byte[1];
        // Reading one byte at a time stops exactly at the blank line that ends the request
        // headers, leaving the websocket frames unread in the stream.
        while (!head.EndsWith("\r\n\r\n") && await stream.ReadAsync(buffer, 0, 1) == 1)
            head += (char)buffer[0];
        var key = Regex.Match(head, @"Sec-WebSocket-Key: *(\S+)", RegexOptions.IgnoreCase).Groups[1].Value;
        // Sec-WebSocket-Accept is the base64 SHA-1 of the client's key joined with the fixed GUID
        // from RFC 6455.
        var accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
        var reply = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
        await stream.WriteAsync(reply, 0, reply.Length);
        // The arguments are isServer true, no subprotocol, and a 30 second keep-alive interval.
        return (WebSocket)typeof(WebSocket).GetMethod("CreateFromStream", new[] { typeof(Stream), typeof(bool), typeof(string), typeof(TimeSpan) })
            .Invoke(null, new object[] { stream, true, null, TimeSpan.FromSeconds(30) });
    }

    [Fact]
    public async Task AnswersServerCallsAndGetsServerReplies()
    {
        // Port 0 lets the operating system pick a free port, which is read back from
        // LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // AcceptWebSocket below waits for the connection this client opens after GetInstance.
            var client = WebSocketClient.GetInstance(new WebSocketClientOptions(Assembly.GetExecutingAssembly(),
                $"ws://127.0.0.1:{port}/", "TestServer", TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5)));
            var socket = await AcceptWebSocket(listener);

            var callId = Guid.NewGuid();
            // In this server-to-client call, the named param reaches Greet's name parameter, and
            // the answer must carry the same id.
            await Send(socket, $"{{\"jsonrpc\":\"2.0\",\"method\":\"greet\",\"params\":{{\"name\":\"kiosk\"}},\"id\":\"{callId}\"}}");
            var answer = JsonDocument.Parse(await Receive(socket)).RootElement;
            Assert.Equal(callId, answer.GetProperty("id").GetGuid());
            Assert.Equal("hello kiosk", answer.GetProperty("result").GetString());

            // The call stays pending until the server replies with the request's id. For a = 2 and
            // b = 3, the reply carries a total of 5.
            var call = client.SendAndGetCallbackDataAsync<object, Total>("sum", new { a = 2, b = 3 });
            var request = JsonDocument.Parse(await Receive(socket)).RootElement;
            Assert.Equal("sum", request.GetProperty("method").GetString());
            var sum = request.GetProperty("params").GetProperty("a").GetInt32() + request.GetProperty("params").GetProperty("b").GetInt32();
            await Send(socket, $"{{\"jsonrpc\":\"2.0\",\"result\":{{\"total\":{sum}}},\"id\":\"{request.GetProperty("id").GetString()}\"}}");
            Assert.Equal(5, (await call).total);

            // A reply is told from a call by its top-level "method", not by the word anywhere in it.
            call = client.SendAndGetCallbackDataAsync<object, Total>("sum", new { a = 1, b = 1 });
            request = JsonDocument.Parse(await Receive(socket)).RootElement;
            await Send(socket, $"{{\"jsonrpc\":\"2.0\",\"result\":{{\"total\":2,\"method\":\"cash\"}},\"id\":\"{request.GetProperty("id").GetString()}\"}}");
            Assert.Equal(2, (await call)?.total);
            client.Dispose();
        }
        finally
        {
            // Stopping the listener in finally frees the port even when an assertion fails.
            listener.Stop();
        }
    }
}
