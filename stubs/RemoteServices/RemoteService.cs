// Working replacements of the remote services the plugins call (see README): the common part.
// Each service is one class with in-memory state, serving HTTP on a loopback port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    /// <summary>Names the service for `RemoteServices &lt;name&gt; &lt;port&gt;`.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public ServiceAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>One request, read whole, and its answer.</summary>
    public class Request
    {
        public string Method;
        public string Path;
        public Dictionary<string, string> Query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body;

        public JObject Json => string.IsNullOrWhiteSpace(Body) ? new JObject() : JObject.Parse(Body);
        public T As<T>() => JsonConvert.DeserializeObject<T>(Body);
    }

    public class Response
    {
        public int Status = 200;
        public string ContentType = "application/json";
        public string Body = "";
        /// <summary>Headers of the answer (e.g. a token handed back in a header).</summary>
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public static Response Json(object value, int status = 200)
            => new Response { Status = status, Body = value is string s ? s : JsonConvert.SerializeObject(value) };
        public static Response Text(string text, int status = 200) => new Response { Status = status, ContentType = "text/plain", Body = text };
        public static Response NotFound(Request r) => Json(new { error = "not found", path = r.Path }, 404);
    }

    public abstract class RemoteService
    {
        /// <summary>Every request, in order (tests and runs read what the plugin sent).</summary>
        public List<Request> Received { get; } = new List<Request>();

        public abstract Response Handle(Request request);

        /// <summary>Answers a request that waits on others outside the service's lock (null: Handle answers it).</summary>
        protected virtual Response HandleOutsideLock(Request request) => null;

        /// <summary>Records and answers one request for either host: no answer is 404, an exception 500.</summary>
        internal Response Serve(Request request)
        {
            Response response;
            try
            {
                lock (this) Received.Add(request);
                response = HandleOutsideLock(request);
                if (response == null)
                    lock (this) response = Handle(request) ?? Response.NotFound(request);
            }
            catch (Exception e)
            {
                response = Response.Json(new { error = e.GetBaseException().Message }, 500);
            }
            Console.WriteLine($"{GetType().Name}: {request.Method} {request.Path} -> {response.Status}");
            return response;
        }

        /// <summary>Lower-case hex SHA-256 of the UTF-8 bytes.</summary>
        internal static string Sha256Hex(string text)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        internal static string Digits(string value) => new string((value ?? "").Where(char.IsDigit).ToArray());

        /// <summary>Digits only, an 11-digit 8... turned into 7...</summary>
        internal static string Phone(string value)
        {
            var digits = Digits(value);
            return digits.Length == 11 && digits[0] == '8' ? "7" + digits.Substring(1) : digits;
        }

        /// <summary>A new token, remembered in tokens.</summary>
        protected static string Issue(HashSet<string> tokens)
        {
            var token = Guid.NewGuid().ToString("N");
            tokens.Add(token);
            return token;
        }
    }

    /// <summary>Serves one service on http://127.0.0.1:port/.</summary>
    public sealed class RemoteServiceHost : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public RemoteService Service { get; }
        public int Port { get; }
        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        public RemoteServiceHost(RemoteService service, int port = 0)
        {
            Service = service;
            Port = port == 0 ? FreePort() : port;
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = service.GetType().Name }.Start();
        }

        public static RemoteServiceHost Start(string name, int port = 0) => new RemoteServiceHost(Create(name), port);

        public static RemoteService Create(string name)
        {
            var type = Types().FirstOrDefault(t => t.GetCustomAttribute<ServiceAttribute>().Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                       ?? throw new ArgumentException($"no service {name}; services: {string.Join(", ", Names())}");
            return (RemoteService)Activator.CreateInstance(type);
        }

        public static IEnumerable<string> Names() => Types().Select(t => t.GetCustomAttribute<ServiceAttribute>().Name).OrderBy(n => n);

        private static IEnumerable<Type> Types() => typeof(RemoteService).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(RemoteService)) && !t.IsAbstract && t.GetCustomAttribute<ServiceAttribute>() != null);

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = new Request { Method = context.Request.HttpMethod, Path = context.Request.Url.AbsolutePath };
            foreach (string key in context.Request.QueryString.Keys)
                if (key != null) request.Query[key] = context.Request.QueryString[key];
            foreach (string key in context.Request.Headers.Keys)
                request.Headers[key] = context.Request.Headers[key];
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                request.Body = reader.ReadToEnd();
            var response = Service.Serve(request);
            var bytes = Encoding.UTF8.GetBytes(response.Body ?? "");
            context.Response.StatusCode = response.Status;
            foreach (var header in response.Headers) context.Response.Headers[header.Key] = header.Value;
            context.Response.ContentType = response.ContentType + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose() => _listener.Close();
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[1], out var port))
            {
                Console.WriteLine("usage: RemoteServices <service> <port>   services: " + string.Join(", ", RemoteServiceHost.Names()));
                return 2;
            }
            var service = RemoteServiceHost.Create(args[0]);
            var tls = service.GetType().GetCustomAttribute<TlsAttribute>() != null;
            using (IDisposable host = tls ? (IDisposable)new TlsRemoteServiceHost(service, port) : new RemoteServiceHost(service, port))
            {
                Console.WriteLine($"{args[0]} listening on {(tls ? ((TlsRemoteServiceHost)host).BaseUrl : ((RemoteServiceHost)host).BaseUrl)}; Enter stops it");
                if (Console.IsInputRedirected) Thread.Sleep(Timeout.Infinite);
                Console.ReadLine();
            }
            return 0;
        }
    }
}
