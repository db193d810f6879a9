// Stand-in for the OWIN self-host packages (Owin, Microsoft.Owin, Microsoft.Owin.Hosting,
// Microsoft.AspNet.WebApi.Owin), which no registry here serves. Only what the plugins' Startup
// classes call: WebApp.Start<TStartup>(url), IAppBuilder.Use((context, next) => ...),
// context.Response.Headers[...], UseWebApi(config). Requests come in on System.Net.HttpListener,
// run through the middleware in order, and end in System.Web.Http.HttpServer (served
// Microsoft.AspNet.WebApi.Core).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>Adds a middleware: a Func&lt;IOwinContext, Func&lt;Task&gt;, Task&gt; or an HttpMessageHandler that ends the pipeline.</summary>
        IAppBuilder Use(object middleware, params object[] args);
    }

    public static class AppBuilderUseExtensions
    {
        public static IAppBuilder Use(this IAppBuilder app, Func<IOwinContext, Func<Task>, Task> handler) => app.Use((object)handler);
    }

    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration) => app.Use(new HttpServer(configuration));
    }
}

namespace Microsoft.Owin
{
    public interface IHeaderDictionary : IDictionary<string, string[]>
    {
        new string this[string key] { get; set; }
    }

    public interface IOwinRequest
    {
        string Method { get; }
        Uri Uri { get; }
        IHeaderDictionary Headers { get; }
        Stream Body { get; }
    }

    public interface IOwinResponse
    {
        int StatusCode { get; set; }
        IHeaderDictionary Headers { get; }
        Stream Body { get; }
    }

    public interface IOwinContext
    {
        IOwinRequest Request { get; }
        IOwinResponse Response { get; }
    }

    internal sealed class HeaderDictionary : Dictionary<string, string[]>, IHeaderDictionary
    {
        public HeaderDictionary() : base(StringComparer.OrdinalIgnoreCase) { }

        public new string this[string key]
        {
            get => TryGetValue(key, out var v) ? string.Join(",", v) : null;
            // Setting null or a blank string here stores it as a one-element array, whereas
            // Microsoft.Owin's HeaderDictionary removes the header in that case.
            set => base[key] = new[] { value };
        }
    }

    internal sealed class OwinRequest : IOwinRequest
    {
        public string Method { get; set; }
        public Uri Uri { get; set; }
        public IHeaderDictionary Headers { get; } = new HeaderDictionary();
        public Stream Body { get; set; }
    }

    internal sealed class OwinResponse : IOwinResponse
    {
        public int StatusCode { get; set; } = 200;
        public IHeaderDictionary Headers { get; } = new HeaderDictionary();
        public Stream Body { get; set; }
    }

    internal sealed class OwinContext : IOwinContext
    {
        public IOwinRequest Request { get; set; }
        public IOwinResponse Response { get; set; }
    }
}

namespace Microsoft.Owin.Hosting
{
    using global::Owin;

    public static class WebApp
    {
        /// <summary>Builds the pipeline with TStartup.Configuration(IAppBuilder) and serves it at url (for example http://*:9000/) until disposed.</summary>
        public static IDisposable Start<TStartup>(string url)
        {
            var builder = new AppBuilder();
            var startup = Activator.CreateInstance(typeof(TStartup));
            typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(startup, new object[] { builder });
            return new Server(url, builder.Middleware);
        }

        private sealed class AppBuilder : IAppBuilder
        {
            public readonly List<object> Middleware = new List<object>();

            /// <summary>
            /// This stub ignores args and keeps only the object, so Run rejects anything but a
            /// handler delegate or an HttpMessageHandler with NotSupportedException;
            /// Microsoft.Owin's AppBuilder also accepts a middleware type and constructs it with
            /// these args.
            /// </summary>
            public IAppBuilder Use(object middleware, params object[] args)
            {
                Middleware.Add(middleware);
                return this;
            }
        }

        private sealed class Server : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly List<object> _middleware;

            public Server(string url, List<object> middleware)
            {
                _middleware = middleware;
                _listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
                _listener.Start();
                new Thread(Serve) { IsBackground = true, Name = "WebApp " + url }.Start();
            }

            private void Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch { return; }
                    Task.Run(() => Answer(context));
                }
            }

            private async Task Answer(HttpListenerContext listenerContext)
            {
                var lr = listenerContext.Request;
                var request = new OwinRequest { Method = lr.HttpMethod, Uri = lr.Url, Body = lr.InputStream };
                foreach (string key in lr.Headers.Keys)
                    ((IDictionary<string, string[]>)request.Headers)[key] = lr.Headers.GetValues(key);
                var response = new OwinResponse { StatusCode = 404, Body = new MemoryStream() };
                var context = new OwinContext { Request = request, Response = response };
                try
                {
                    await Run(context, 0);
                }
                catch (Exception e)
                {
                    response.StatusCode = 500;
                    response.Body = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(e.GetBaseException().Message));
                }
                var lresp = listenerContext.Response;
                try
                {
                    lresp.StatusCode = response.StatusCode;
                    foreach (var h in response.Headers)
                    {
                        if (h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) { lresp.ContentType = h.Value.FirstOrDefault(); continue; }
                        foreach (var v in h.Value) lresp.Headers.Add(h.Key, v);
                    }
                    // The whole answer is buffered in a MemoryStream and sent with a fixed
                    // Content-Length only after the pipeline has finished, whereas the OWIN
                    // HttpListener host streams Response.Body to the client as it is written.
                    var bytes = ((MemoryStream)response.Body).ToArray();
                    lresp.ContentLength64 = bytes.Length;
                    lresp.OutputStream.Write(bytes, 0, bytes.Length);
                }
                finally
                {
                    lresp.Close();
                }
            }

            /// <summary>Runs middleware i, whose next() runs i + 1; past the last one the answer stays 404.</summary>
            private Task Run(OwinContext context, int i)
            {
                if (i >= _middleware.Count)
                    return Task.CompletedTask;
                switch (_middleware[i])
                {
                    case Func<IOwinContext, Func<Task>, Task> handler:
                        return handler(context, () => Run(context, i + 1));
                    case HttpMessageHandler handler:
                        return Invoke(handler, context);
                    default:
                        throw new NotSupportedException("middleware " + _middleware[i].GetType());
                }
            }

            private static async Task Invoke(HttpMessageHandler handler, OwinContext context)
            {
                var req = context.Request;
                using (var message = new HttpRequestMessage(new HttpMethod(req.Method), req.Uri))
                {
                    var body = new MemoryStream();
                    await req.Body.CopyToAsync(body);
                    body.Position = 0;
                    message.Content = new StreamContent(body);
                    foreach (var h in req.Headers)
                        if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value))
                            message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using (var invoker = new HttpMessageInvoker(handler, false))
                    using (var answer = await invoker.SendAsync(message, CancellationToken.None))
                    {
                        var res = context.Response;
                        res.StatusCode = (int)answer.StatusCode;
                        foreach (var h in answer.Headers)
                            ((IDictionary<string, string[]>)res.Headers)[h.Key] = h.Value.ToArray();
                        if (answer.Content != null)
                        {
                            foreach (var h in answer.Content.Headers)
                                ((IDictionary<string, string[]>)res.Headers)[h.Key] = h.Value.ToArray();
                            await answer.Content.CopyToAsync(res.Body);
                        }
                    }
                }
            }

            public void Dispose() => _listener.Close();
        }
    }
}
