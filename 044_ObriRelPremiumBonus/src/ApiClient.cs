/*
 * Holds the transport half of the client: one generic Request helper serializes any DTO to JSON
 * and POSTs it to the configured base address plus an endpoint name, using the configured token
 * and timeout. It logs the request and the reply, then hands back the status code and raw body as
 * a pair. Failures are folded into that pair rather than thrown, so callers branch on the status.
 */
namespace ObriRel.PremiumBonus
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using DTOs;
    using Newtonsoft.Json;
    using Resto.Front.Api;


    internal partial class ApiClient
    {
        private readonly string _baseUrl = Properties.Settings.Default.BaseUrl;
        /// <summary>
        /// Timeout setting in seconds, floored at 5: a configured 3 becomes 5, while 10 stays 10.
        /// </summary>
        private readonly int _timeout = Properties.Settings.Default.RequestTimOutPerSeconds < 5 ? 5 : Properties.Settings.Default.RequestTimOutPerSeconds;
        private readonly string _token = Properties.Settings.Default.Token;

        private KeyValuePair<HttpStatusCode, string> Request<T>(string apiMethodUrl, T requestObject)
        {
            try
            {
                var content = JsonConvert.SerializeObject(requestObject);

                var request = (HttpWebRequest)WebRequest.Create(_baseUrl + apiMethodUrl);
                request.Method = "POST";
                // The token is sent as the whole Authorization header value, with no scheme prefix
                // added here.
                request.Headers.Add(HttpRequestHeader.Authorization, _token);
                request.Accept = "application/json";
                request.ContentType = "application/json";
                // Converts seconds to milliseconds via ticks: 10 seconds is 100,000,000 ticks,
                // i.e. 10,000 ms.
                request.Timeout = (int)new TimeSpan(_timeout * TimeSpan.TicksPerSecond).TotalMilliseconds;
                // ContentLength must equal the number of bytes written below, so both use the
                // UTF-8 byte count rather than the string length, which differs for non-ASCII
                // text.
                request.ContentLength = Encoding.UTF8.GetByteCount(content);

                PluginContext.Log.Info($@"========== REQUEST [{apiMethodUrl}] ==========");
                PluginContext.Log.Info($"========== BODY ==========\n{content}");

                using (var streamWriter = request.GetRequestStream())
                {
                    streamWriter.Write(Encoding.UTF8.GetBytes(content), 0, Encoding.UTF8.GetByteCount(content));
                }

                // HttpWebRequest throws WebException for 4xx and 5xx statuses, so error replies
                // are handled in the catch below rather than here.
                var response = (HttpWebResponse)request.GetResponse();
                string responseContent;

                using (var streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    responseContent = streamReader.ReadToEnd();
                }

                response.Close();

                PluginContext.Log.Info($"========== RESPONSE [{apiMethodUrl}][STATUS:{response.StatusCode}] ==========\n{responseContent}");

                return new KeyValuePair<HttpStatusCode, string>(response.StatusCode, responseContent);
            }
            catch (HttpRequestException ex)
            {
                PluginContext.Log.Info($@"[HttpRequestException]: {ex}");
                return new KeyValuePair<HttpStatusCode, string>(
                    HttpStatusCode.BadRequest, GetInnerException(ex));
            }
            catch (WebException ex)
            {
                PluginContext.Log.Info($@"[WebException]: {ex}");
                // When the server did answer with an error status, its body and real status are
                // returned so callers can parse the ErrorResponse JSON.
                var errorResponse = ex.Response as HttpWebResponse;
                if (errorResponse != null)
                {
                    using (errorResponse)
                    using (var streamReader = new StreamReader(errorResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        var errorContent = streamReader.ReadToEnd();
                        PluginContext.Log.Info($"========== RESPONSE [{apiMethodUrl}][STATUS:{errorResponse.StatusCode}] ==========\n{errorContent}");
                        return new KeyValuePair<HttpStatusCode, string>(errorResponse.StatusCode, errorContent);
                    }
                }
                // Without a server response the value here is an exception message, not JSON, so
                // callers that parse it as an ErrorResponse may fail to deserialize.
                return new KeyValuePair<HttpStatusCode, string>(
                    HttpStatusCode.BadRequest, GetInnerException(ex));
            }
            catch (Exception ex)
            {
                PluginContext.Log.Info($@"[Exception]: {ex}");
                return new KeyValuePair<HttpStatusCode, string>(
                    HttpStatusCode.BadRequest, GetInnerException(ex));
            }
        }

        /// <summary>
        /// Walks down to the innermost exception and returns its message, e.g. a WebException
        /// wrapping a socket error yields the socket error's text.
        /// </summary>
        private string GetInnerException(Exception ex) => ex.InnerException != null ? GetInnerException(ex.InnerException) : ex.Message;
    }
}
