/*
 * Checks that ApiClientWithQueue queues failed POSTs while offline and replays them in order once
 * the server answers. The first send goes to a port that never replies and times out, which puts
 * the client offline. Three more sends fail while nothing listens. Then an HttpListener on the
 * same port records the POSTs, and OnQueueSent marks the replay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Get.Component.ApiClientWithQueueComponent;
using Get.Component.ApiClientWithQueueComponent.DTOs;
using Get.Component.ApiClientWithQueueComponent.Enums;
using Xunit;

public class ApiClientWithQueueTests
{
    public class Order { public int No { get; set; } }

    [Fact]
    public async Task QueuesWhileServerIsDownAndReplaysInOrderOnceBack()
    {
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // Port 0 lets the OS choose a free port, and the probe holds it so the HttpListener can
        // later reuse the address the client was built with.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;

        var posted = new List<string>();
        var queueSent = new TaskCompletionSource<bool>();
        // The first request times out: the port takes the connection and never answers.
        // The timers run no faster than every 10 s: the probe is due at 10 s, the replay at 11 s.
        using (var client = new ApiClientWithQueue(Path.Combine(dir, "queue.db"), "queue", $"http://127.0.0.1:{port}/",
                   new QueueRequestDto("ping", MethodTypes.GET), new HttpClientHandler(), requestTimeout: 5,
                   checkIntervalDueTime: 10, checkIntervalPeriod: 10, queueIntervalDueTime: 11, queueIntervalPeriod: 10))
        {
            client.OnQueueSent += () => queueSent.TrySetResult(true);

            var first = await client.Send<Order, string>("orders", MethodTypes.POST, new Order { No = 1 });
            Assert.False(first.Success);
            Assert.True(client.IsOfflineMode);
            // With the probe stopped nothing listens, so sends 2 to 4 fail as well and join order
            // 1 in the queue.
            probe.Stop();
            for (var no = 2; no <= 4; no++)
                Assert.False((await client.Send<Order, string>("orders", MethodTypes.POST, new Order { No = no })).Success);

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Every request gets "ok", but only POSTs are recorded, so the GET ping probe never
            // shows up in posted.
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var ctx = await listener.GetContextAsync();
                    if (ctx.Request.HttpMethod == "POST")
                        using (var reader = new StreamReader(ctx.Request.InputStream))
                            lock (posted) posted.Add(ctx.Request.Url.AbsolutePath + " " + reader.ReadToEnd());
                    var reply = System.Text.Encoding.UTF8.GetBytes("ok");
                    ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                    ctx.Response.Close();
                }
            });
            try
            {
                // WhenAny returns queueSent.Task only if the replay signalled within 30 s, which
                // leaves room over the timers.
                Assert.Same(queueSent.Task, await Task.WhenAny(queueSent.Task, Task.Delay(30000)));
                Assert.False(client.IsOfflineMode);
                // Orders 1 to 4 in sending order show that the replay keeps the queue's order and
                // sends each entry once.
                Assert.Equal(new[] { "/orders {\"No\":1}", "/orders {\"No\":2}", "/orders {\"No\":3}", "/orders {\"No\":4}" }, posted);
                Assert.True((await client.Send<Order, string>("orders", MethodTypes.POST, new Order { No = 5 })).Success);
            }
            finally
            {
                listener.Close();
            }
        }
        // Runs after the using block has disposed the client that was given queue.db in this
        // directory.
        Directory.Delete(dir, true);
    }
}
