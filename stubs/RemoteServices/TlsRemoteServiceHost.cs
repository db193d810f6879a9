// Working replacements of the remote services (see README): serving one service over TLS on
// https://127.0.0.1:port/, for clients that accept only https with a certificate that validates.
// The server certificate (certs/tls-server.pfx, for 127.0.0.1 and localhost) is issued by the
// stand-in CA certs/sbp-ca.pem; starting a host places that CA in the current user's Mono trust
// store (~/.config/.mono/new-certs/Trust, as `cert-sync --user certs/sbp-ca.pem` does) so that
// Mono's clients accept it. A client certificate is asked for; when one comes it must be issued by
// the stand-in CA (Mono's HttpClient does not send one unless asked in its own way, so none is
// required). Requests are plain HTTP/1.1 with Content-Length bodies, one per connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace RemoteServices
{
    /// <summary>Marks a service whose clients demand https: `RemoteServices &lt;name&gt; &lt;port&gt;` serves it over TLS.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TlsAttribute : Attribute { }

    public sealed class TlsRemoteServiceHost : IDisposable
    {
        /// <summary>openssl subject hash of certs/sbp-ca.pem: the file name Mono's trust store looks it up by.</summary>
        private const string CaHash = "2dccf3f6";
        private readonly TcpListener _listener;
        private readonly X509Certificate2 _certificate;
        private readonly X509Certificate2 _ca;
        public RemoteService Service { get; }
        public int Port { get; }
        public string BaseUrl => $"https://127.0.0.1:{Port}/";

        /// <summary>certs/ beside this program (its CodeBase: a test runner may run a shadow copy).</summary>
        public static string CertificatesDirectory => Path.Combine(Path.GetDirectoryName(new Uri(typeof(TlsRemoteServiceHost).Assembly.CodeBase).LocalPath), "certs");

        private static readonly Lazy<X509Certificate2> SbpSigner = new Lazy<X509Certificate2>(() => new X509Certificate2(Path.Combine(CertificatesDirectory, "sbp-sign.cer")));

        /// <summary>Whether sign (base64) is an RSA/SHA-256 PKCS#1 signature of data by the key of certs/sbp-sign.cer.</summary>
        internal static bool SbpSignatureValid(byte[] data, string sign)
        {
            try { return SbpSigner.Value.GetRSAPublicKey().VerifyData(data, Convert.FromBase64String(sign), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1); }
            catch (FormatException) { return false; }
        }

        public TlsRemoteServiceHost(RemoteService service, int port = 0)
        {
            Service = service;
            _certificate = new X509Certificate2(Path.Combine(CertificatesDirectory, "tls-server.pfx"), "stand-in");
            _ca = new X509Certificate2(Path.Combine(CertificatesDirectory, "sbp-ca.pem"));
            TrustCa();
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Serve) { IsBackground = true, Name = service.GetType().Name + " tls" }.Start();
        }

        private static void TrustCa()
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix) return;
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", ".mono", "new-certs", "Trust");
            var file = Path.Combine(dir, CaHash + ".0");
            if (File.Exists(file)) return;
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(CertificatesDirectory, "sbp-ca.pem"), file);
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(client));
            }
        }

        private bool CheckClient(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return certificate == null || new X509Certificate2(certificate).Issuer == _ca.Subject;
        }

        private void Answer(TcpClient client)
        {
            try
            {
                using (client)
                using (var ssl = new SslStream(client.GetStream(), false, CheckClient))
                {
                    ssl.AuthenticateAsServer(_certificate, true, SslProtocols.Tls12, false);
                    var request = Read(ssl);
                    if (ssl.RemoteCertificate != null) request.Headers["X-Client-Certificate"] = ssl.RemoteCertificate.Subject;
                    var response = Service.Serve(request);
                    var body = Encoding.UTF8.GetBytes(response.Body ?? "");
                    var head = Encoding.ASCII.GetBytes($"HTTP/1.1 {response.Status} {(HttpStatusCode)response.Status}\r\nContent-Type: {response.ContentType}; charset=utf-8\r\n" +
                                                       string.Concat(response.Headers.Select(h => $"{h.Key}: {h.Value}\r\n")) +
                                                       $"Content-Length: {body.Length}\r\nConnection: close\r\n\r\n");
                    ssl.Write(head, 0, head.Length);
                    ssl.Write(body, 0, body.Length);
                    ssl.Flush();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"{Service.GetType().Name}: connection failed: {e.GetBaseException().Message}");
            }
        }

        private static Request Read(Stream stream)
        {
            var line = ReadLine(stream).Split(' ');
            var target = line[1];
            var request = new Request { Method = line[0], Path = Uri.UnescapeDataString(target.Split('?')[0]) };
            if (target.Contains('?'))
                foreach (var pair in target.Substring(target.IndexOf('?') + 1).Split('&').Where(p => p.Length > 0))
                {
                    var kv = pair.Split(new[] { '=' }, 2);
                    request.Query[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
                }
            string header;
            while ((header = ReadLine(stream)).Length > 0)
            {
                var i = header.IndexOf(':');
                if (i > 0) request.Headers[header.Substring(0, i).Trim()] = header.Substring(i + 1).Trim();
            }
            var length = request.Headers.TryGetValue("Content-Length", out var l) ? int.Parse(l) : 0;
            var body = new byte[length];
            for (var read = 0; read < length;)
            {
                var n = stream.Read(body, read, length - read);
                if (n <= 0) break;
                read += n;
            }
            request.Body = Encoding.UTF8.GetString(body);
            return request;
        }

        private static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n') bytes.Add((byte)b);
            return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
        }

        public void Dispose() => _listener.Stop();
    }
}
