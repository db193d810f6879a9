/*
 * Serves HTTP and websocket clients and announces its address on the local network. Init picks an
 * IPv4 address, makes sure the needed URL reservations exist on Windows by running netsh, and
 * starts an HttpListener on the loopback port and, when there is an address, on the configured
 * port. It then starts two background loops: one accepts requests and sends each to the websocket
 * or REST handler, with a semaphore capping how many run at once; the other broadcasts the
 * websocket address over UDP every ten seconds. Dispose cancels the shared token and then closes
 * the listener, the UDP client and the semaphore.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObriRel.Front.Kiosk.Interfaces;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk.Services.Server
{
    public class HttpServer : IHttpServer
    {
        private HttpListener _listener;
        private UdpClient _udpClient;
        private IPAddress _ipAddress;

        /// <summary>
        /// One token is shared by the accept loop and every request it starts; Dispose cancels it.
        /// </summary>
        private CancellationTokenSource _cts;
        private readonly int _serverPort;
        private readonly string _serverHost;

        private readonly IWsHandler _wsHandler;
        private readonly IRestHandler _restHandler;
        private readonly ILog _log;
        private readonly IJsonSettingsService _jsonSettingsService;
        private readonly SemaphoreSlim _semaphore;

        public HttpServer(IWsHandler wsHandler, 
            IRestHandler restHandler,
            ILog log,
            IJsonSettingsService jsonSettingsService)
        {
            _log = log;
            _jsonSettingsService = jsonSettingsService;
            _serverHost = _jsonSettingsService.Get<string>(settings => settings.WebSocketServerHost);
            _serverPort = _jsonSettingsService.Get<int>(settings => settings.WebSocketServerPort);
            _wsHandler = wsHandler;
            _restHandler = restHandler;
            // Releases follow only successful waits, so at most ProcessorCount requests run at
            // once; on four cores the fifth waits until one finishes.
            _semaphore = new SemaphoreSlim(Environment.ProcessorCount, Environment.ProcessorCount * 6);
        }

        public void Init()
        {
            try
            {
                _ipAddress = GetNetworkInterface();
                var host = $"http://{_ipAddress}:{_serverPort}/";

                _log.Info($"Trying initialize http server at {host}");

                if (_ipAddress != null)
                {
                    CheckAndReservePort($"http://{_ipAddress}:{_serverPort}/");
                }

                if (_serverHost?.Contains("127.0.0.1") != true)
                {
                    CheckAndReservePort($"http://127.0.0.1:{_serverPort}/");
                }

                // The loopback port (LoopbackServerPort, 8001 by default) is always reserved and
                // listened on, in addition to the configured host's URL when there is an address.
                var loopback = $"http://127.0.0.1:{_jsonSettingsService.Get<int>(settings => settings.LoopbackServerPort)}/";
                CheckAndReservePort(loopback);

                _listener = new HttpListener();
                _udpClient = new UdpClient();

                _listener.Prefixes.Add(loopback);
                if (_ipAddress != null)
                    _listener.Prefixes.Add(host);
                // Start fails when a prefix is already taken or, on Windows, has no reservation;
                // the catch below then logs the error and neither loop is started.
                _listener.Start();

                _cts = new CancellationTokenSource();

                // Both loops run in the background: Init does not wait for them, and an exception
                // inside them is not caught here.
                Task.Run(() => ProcessHttpRequestsAsync(_cts.Token));
                Task.Run(ActivateUdpHostBroadcastAsync);

                _log.Info("HttpServer successfully started");
            }
            catch (Exception ex)
            {
                // Any failure above leaves the server stopped and is only logged; callers are not
                // told.
                _log.Error($"{ex}");
            }
        }

        private async Task ProcessHttpRequestsAsync(CancellationToken token)
        {
            _log.Info("Waiting for connection...");
            while (!token.IsCancellationRequested)
            {
                HttpListenerContext context;

                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (HttpListenerException) when (token.IsCancellationRequested)
                {
                    break;
                }
                catch (HttpListenerException ex)
                {
                    _log.Error($"HttpListener exception: {ex.Message}");
                    // A listener failure without cancellation also ends the loop, so no further
                    // requests are accepted until Init runs again.
                    break;
                }
                catch (Exception e)
                {
                    _log.Error("Got error while trying to handle http request", e);
                    // Other errors skip this request and the loop keeps accepting.
                    continue;
                }

                // Not awaited, so the loop goes straight back to accepting while this request is
                // handled; the semaphore sets how many run in parallel.
                ProcessRequestAsync(context, token);
            }

            _log.Info("HTTP request processing stopped");
        }

        private async Task ProcessRequestAsync(HttpListenerContext context, CancellationToken token)
        {
            // If the token is cancelled during this wait, WaitAsync throws before the try block,
            // so no Release is owed for that request.
            await _semaphore.WaitAsync(token);

            try
            {
                // Mono's listener reports no request as a websocket one: the Upgrade header tells it there.
                if (context.Request.IsWebSocketRequest || string.Equals(context.Request.Headers["Upgrade"], "websocket", StringComparison.OrdinalIgnoreCase))
                {
                    await _wsHandler.HandleAsync(context, token);
                    return;
                }

                await _restHandler.HandleAsync(context);
            }
            finally
            {
                // Released even when a handler throws, so a failing request does not use up a
                // slot.
                _semaphore.Release();
            }
        }

        /// <summary>
        /// An IPv4 address is taken from interfaces only when the machine reports exactly one
        /// interface besides loopback and no host is configured. Otherwise interfaces are just
        /// logged, and the configured host, parsed as an IP, is returned.
        /// </summary>
        private IPAddress GetNetworkInterface()
        {
            var nets = NetworkInterface.GetAllNetworkInterfaces();
            IPAddress ipAddress = null;
            foreach (NetworkInterface netV in nets)
            {
                NetworkInterfaceType interfaceType = netV.NetworkInterfaceType;
                if (interfaceType == NetworkInterfaceType.Ethernet ||
                    interfaceType == NetworkInterfaceType.Ethernet3Megabit ||
                    interfaceType == NetworkInterfaceType.FastEthernetFx ||
                    interfaceType == NetworkInterfaceType.FastEthernetT ||
                    interfaceType == NetworkInterfaceType.Fddi ||
                    interfaceType == NetworkInterfaceType.GigabitEthernet ||
                    interfaceType == NetworkInterfaceType.Wireless80211)
                {
                    foreach (UnicastIPAddressInformation ipInfo in netV.GetIPProperties().UnicastAddresses)
                    {
                        if (nets.Count(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback) == 1 && string.IsNullOrWhiteSpace(_serverHost) && ipInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ipAddress = ipInfo.Address;
                            _log.Info($"For host chosen next IP address: {ipInfo.Address} - interface name: {netV.Name} - of type: {netV.NetworkInterfaceType}");
                        }
                        else if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            _log.Info($"Discovered {ipInfo.Address} for interface {netV.Name} of type {netV.NetworkInterfaceType}");
                        }
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(_serverHost))
            {
                // A configured host always overrides the discovered address; a host name rather
                // than an IP makes Parse throw, which Init catches and logs.
                ipAddress = IPAddress.Parse(_serverHost);
            }

            return ipAddress;
        }

        private void CheckAndReservePort(string host)
        {
            // URL reservations (netsh) exist on Windows only; elsewhere the listener needs none.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;

            // Lists the existing URL reservations; the check below is a plain substring match on
            // the full URL.
            var option = "http show urlacl";
            var result = SendCommand(option);

            if (!result.Contains(host))
            {
                _log.Warn("Port not reserved. Start reserving " + host + "...");

                var group = _jsonSettingsService.Get<string>(settings => settings.RegisterPortUsersGroupName);
                // The group name is passed to netsh as one quoted argument, so only letters, digits,
                // space, backslash, hyphen, underscore and dot are accepted; anything else falls back
                // to the Everyone resource.
                if (!string.IsNullOrWhiteSpace(group) && !group.All(ch => char.IsLetterOrDigit(ch) || ch == ' ' || ch == '\\' || ch == '-' || ch == '_' || ch == '.'))
                {
                    _log.Warn("Configured users group name contains unsupported characters and is ignored");
                    group = null;
                }

                option = "http add urlacl url=" + host + " user=\"" + (string.IsNullOrWhiteSpace(group) ? Properties.Resources.Everyone : group) + "\"";
                result = SendCommand(option);
                PluginContext.Log.Info(result);
                var message = _jsonSettingsService.Get<string>(settings => settings.PortReservedMessage);
                // Success is recognised only by finding the configured message, or the resource
                // text when none is set, in netsh's output; anything else throws, and Init logs it
                // and stops.
                if (!result.Contains(string.IsNullOrWhiteSpace(message) ? Properties.Resources.PortReserved : message))
                {
                    PluginContext.Log.Info("Sent command: netsh " + option);
                    throw new Exception(result);
                }
            }
        }

        /// <summary>
        /// Runs netsh itself (no shell) with the arguments given. Verb is ignored when
        /// UseShellExecute is false, so netsh runs with the plugin's own rights.
        /// Output is read fully before WaitForExit to avoid blocking on a full pipe.
        /// </summary>
        private string SendCommand(string command)
        {
            var process = new Process()
            {
                StartInfo =
                {
                    FileName = Environment.ExpandEnvironmentVariables("%SystemRoot%\\System32\\netsh.exe"),
                    Arguments = command,
                    Verb = "runas",
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                }
            };

            process.Start();
            var result = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Trimmed so the substring checks above see the output without surrounding whitespace.
            return result.Trim();
        }

        private async Task ActivateUdpHostBroadcastAsync()
        {
            var endIpv4 = BitConverter.ToInt32(_ipAddress.GetAddressBytes(), 0) |
                          ~BitConverter.ToInt32(IPAddress.Parse("255.255.255.0").GetAddressBytes(), 0);

            var endIpBroadcastV4 = new IPAddress(BitConverter.GetBytes(endIpv4));
            var udpAddressV4 = new IPEndPoint(endIpBroadcastV4, 10001);

            string jsonString = JsonConvert.SerializeObject(new
            {
                Host = $"ws://{_ipAddress}",
                Port = _serverPort
            });

            byte[] bytes = Encoding.ASCII.GetBytes(jsonString);

            while (true)
            {
                // Broadcast must be enabled on the socket before sending to a broadcast address.
                _udpClient.EnableBroadcast = true;
                await _udpClient.SendAsync(bytes, bytes.Length, udpAddressV4);
                // The loop has no exit condition; it ends only when a send throws, for example
                // after Dispose closes the client.
                await Task.Delay(TimeSpan.FromSeconds(10));
            }
        }

        public void Dispose()
        {
            // Cancelling first lets the accept loop treat the exception from the stopped listener
            // as shutdown instead of an error.
            _cts?.Cancel();
            _cts?.Dispose();

            _listener.Stop();
            _listener.Close();

            _udpClient.Close();
            _udpClient.Dispose();

            _semaphore?.Dispose();

            _log.Info("HttpServer stopped");
        }
    }
}
