/*
 * Sends an order-ready notification to an external HTTP API whose base address comes from plugin
 * settings, and logs every step. NotifyOnReadyRequest builds a JSON body with the order id and
 * phone. ApiRequest creates the HttpWebRequest, logs the URI, headers and body, and writes the
 * body to the request stream. NotifyOnReadyRequest then sends it, logs the response text and
 * returns whether the status was 200 OK. On a WebException it logs any error response body and
 * throws a new WebException wrapping the original.
 */
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk.ApiClient
{
    public class RestApi
    {
        /// <summary>
        /// Read once, in the static initializer. If the setting is not an absolute URI, the Uri
        /// constructor throws and the type fails to initialize. Relative paths are resolved against
        /// it by standard Uri rules, so without a trailing slash the last path segment is replaced.
        /// </summary>
        private static readonly Uri ApiEndpoint = new(FenvoDexPlugin.GlobalSettings.Get(s => s.ApiNotificationUrl));

        private static HttpWebRequest ApiRequest(Uri uriWithQuerry, string method, object? parameters = null)
        {
            var res = (HttpWebRequest) WebRequest.Create(uriWithQuerry);

            PluginContext.Log.Info($"-----{method} REQUEST----");
            PluginContext.Log.Info($"Uri: {uriWithQuerry}");
            res.Method = method;

            PluginContext.Log.Info("--------HEADERS------");
            // Headers are logged before ContentType is set, so Content-Type is absent from this
            // log.
            foreach (string header in res.Headers.AllKeys)
            {
                PluginContext.Log.Info(header + ": " + res.Headers.Get(header));
            }

            PluginContext.Log.Info("---------------------");
            res.ContentType = "application/json";
            var body = JsonConvert.SerializeObject(parameters);

            // SerializeObject(null) yields the text "null", so a call without parameters sends no
            // body at all.
            if (body != "null")
            {
                var data = Encoding.UTF8.GetBytes(body);
                PluginContext.Log.Info("---------BODY--------");
                PluginContext.Log.Info(body);

                // Method and ContentType must be set before the request stream is opened.
                using (var stream = res.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                PluginContext.Log.Info("---------------------");
            }

            return res;
        }

        internal static bool NotifyOnReadyRequest(string notifyId, string trnOrderId)
        {
            const string url = "reminders/orderReady";
            const string method = "POST";

            PluginContext.Log.Info($"Call Notify On Ready Request method");

            Dictionary<string, object> parameters = new()
            {
                ["order_id"] = trnOrderId,
                ["phone"] = notifyId
            };

            try
            {
                var res = (HttpWebResponse) ApiRequest(new Uri(ApiEndpoint, url), method, parameters).GetResponse();
                var response = new StreamReader(res.GetResponseStream()!).ReadToEnd();
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(response);
                PluginContext.Log.Info("---------------------");

                // A status other than 200, such as 201, returns false.
                return res.StatusCode == HttpStatusCode.OK;
            }
            catch (WebException we)
            {
                if (we.Response != null)
                {
                    var response = new StreamReader(we.Response.GetResponseStream()!).ReadToEnd();
                    PluginContext.Log.Info("-------EX RESPONSE------");
                    PluginContext.Log.Info(response);
                    PluginContext.Log.Info("---------------------");
                }

                // Callers must catch WebException; the original exception is kept as the inner
                // exception.
                throw new WebException(we.Message, we);
            }
        }
    }
}
