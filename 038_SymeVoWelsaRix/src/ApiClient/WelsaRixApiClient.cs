/*
 * Wraps the stock service's HTTP API for the plugin, using one HttpClient whose base address and
 * timeout come from plugin settings. Every endpoint path gets the terminal query string, which is
 * built once in the constructor. GetProducts and CheckValidApiClientData send GETs to the
 * current-prices endpoint, and SendOrderStatus POSTs a one-element list. Each Request overload
 * catches every exception and returns it as BadRequest with the innermost exception message, so
 * callers decide outcomes only from the status code and body.
 */
using SymeVo.WelsaRix.Dtos;
using SymeVo.WelsaRix.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace SymeVo.WelsaRix.ApiClient
{
    /// <summary>
    /// Owns its HttpClient for its whole lifetime, so one instance should be reused for many calls
    /// and disposed once at the end.
    /// </summary>
    internal class WelsaRixApiClient : IDisposable
    {
        private HttpClient HttpClient { get; }
        private bool IsFullLogging { get; }
        /// <summary>
        /// Built once at construction, so later changes to the terminal ids are not seen by this
        /// instance.
        /// </summary>
        private string AuthQuery { get; }

        internal WelsaRixApiClient()
        {
            AuthQuery = $"?terminal_group_id={WelsaRixPlugin.TerminalGroupId}&terminal_id={WelsaRixPlugin.TerminalId}";

            IsFullLogging = Settings.Default.IsFullLogging;

            // The timeout never drops below 15 seconds: a setting of 10 becomes 15, while 30 stays
            // 30.
            var timeOut = Settings.Default.RequestTimeOutInSeconds > 15 ? Settings.Default.RequestTimeOutInSeconds : 15;

            var stockUrl = Settings.Default.StockUrl;
            HttpClient = new HttpClient
            {
                BaseAddress = new Uri(stockUrl),
                Timeout = TimeSpan.FromSeconds(timeOut)
            };

            PluginContext.Log.Info($"{nameof(WelsaRixApiClient)} successfully created. [{stockUrl}|{WelsaRixPlugin.TerminalGroupId}|{WelsaRixPlugin.TerminalId}|{timeOut}]");
        }

        /// <summary>
        /// Serializes requestObject with its GetJson extension, posts it as UTF-8 JSON and returns
        /// the status code paired with the raw response body.
        /// </summary>
        private async Task<KeyValuePair<HttpStatusCode, string>> Request<T>(string url, T requestObject)
        {
            try
            {
                var jsonObject = requestObject.GetJson();

                if (IsFullLogging)
                    PluginContext.Log.Info($"<- <- [POST] Request to welsarix (URL: {HttpClient.BaseAddress}{url}):\n" + jsonObject);

                var content = new StringContent(jsonObject, Encoding.UTF8, "application/json");
                var response = await HttpClient.PostAsync(url, content);

                var responseContent = await response.Content?.ReadAsStringAsync();
                if (IsFullLogging)
                    PluginContext.Log.Info($" -> -> Resp from welsarix ({response.StatusCode}):\n" + responseContent);

                return new KeyValuePair<HttpStatusCode, string>(response.StatusCode, responseContent);
            }
            catch (HttpRequestException ex)
            {
                PluginContext.Log.Error($"[HttpRequestException]: {ex}");
                // A failure in transport or serialization is reported as HTTP 400, so callers can
                // tell it from a real server 400 only by the text in Value.
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(ex));
            }
            catch (WebException ex)
            {
                PluginContext.Log.Error($"[WebException]: {ex}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(ex));
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"[Exception]: {ex}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(ex));
            }
        }

        /// <summary>
        /// Same as the generic overload, but the body is posted as given, without serialization.
        /// </summary>
        private async Task<KeyValuePair<HttpStatusCode, string>> Request(string url, string requestBody)
        {
            try
            {
                if (IsFullLogging)
                    PluginContext.Log.Info($"<- <- [POST] Request to welsarix (URL: {HttpClient.BaseAddress}{url}):\n" + requestBody);

                var content = new StringContent(requestBody, Encoding.UTF8, "application/json");
                var response = await HttpClient.PostAsync(url, content);

                var responseContent = await response.Content?.ReadAsStringAsync();
                if (IsFullLogging)
                    PluginContext.Log.Info($" -> -> Resp from welsarix ({response.StatusCode}):\n" + responseContent);

                return new KeyValuePair<HttpStatusCode, string>(response.StatusCode, responseContent);
            }
            catch (HttpRequestException ex)
            {
                PluginContext.Log.Error($"[HttpRequestException]: {ex}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(ex));
            }
            catch (WebException ex)
            {
                PluginContext.Log.Error($"[WebException]: {ex}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(ex));
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"[Exception]: {ex}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(ex));
            }
        }

        /// <summary>
        /// GET variant with no body; its error handling is the same as the POST overloads.
        /// </summary>
        private async Task<KeyValuePair<HttpStatusCode, string>> Request(string url)
        {
            try
            {
                if (IsFullLogging)
                    PluginContext.Log.Info($"<- <- [GET] Request to welsarix (URL: {HttpClient.BaseAddress}{url}):\n");

                var response = await HttpClient.GetAsync(url);

                var responseContent = await response.Content.ReadAsStringAsync();
                if (IsFullLogging)
                    PluginContext.Log.Info($" -> -> Resp from welsarix ({response.StatusCode}):\n" + responseContent);

                return new KeyValuePair<HttpStatusCode, string>(response.StatusCode, responseContent);
            }
            catch (HttpRequestException ex)
            {
                PluginContext.Log.Error($"[HttpRequestException]: {ex}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(ex));
            }
            catch (WebException ex)
            {
                PluginContext.Log.Error($"[WebException]: {ex}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(ex));
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"[Exception]: {ex}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(ex));
            }
        }

        /// <summary>
        /// Follows InnerException down to the deepest exception and returns that message. For a
        /// chain outer → middle → inner, it returns inner's Message.
        /// </summary>
        private static string GetInnerException(Exception ex)
        {
            return ex.InnerException != null ? GetInnerException(ex.InnerException) : ex.Message;
        }

        public async Task<List<ProductInfoResponse>> GetProducts()
        {
            if (IsFullLogging)
                PluginContext.Log.Info("GetProducts");

            // Any status other than 200 gives an empty list, so a failed call looks the same as an
            // empty price list. A malformed body on a 200 response is not caught here.
            var result = await Request("api/v1/menu/current_prices/" + AuthQuery);
            return result.Key == HttpStatusCode.OK
                ? JsonConvert.DeserializeObject<List<ProductInfoResponse>>(result.Value)
                : new List<ProductInfoResponse>();
        }

        public async Task<bool> SendOrderStatus(OrderInfoRequest orderInfo)
        {
            // Sends the single status wrapped in a list. Success means any code below 300: 204
            // gives true, 302 gives false, and a caught exception (mapped to 400) gives false.
            var result = await Request("api/v1/order/postback/" + AuthQuery, new List<OrderInfoRequest> { orderInfo });
            return result.Key < HttpStatusCode.MultipleChoices;
        }

        public async Task CheckValidApiClientData()
        {
            // Probes the same endpoint as GetProducts. Only the two failure shapes below stop the
            // plugin; any other error returns without action.
            var result = await Request("api/v1/menu/current_prices/" + AuthQuery);
            // Matches a request that failed before any response, whose innermost exception message
            // has either of these name-resolution texts, and also any server 400 body that
            // contains them.
            if (result.Key == HttpStatusCode.BadRequest && (result.Value.Contains("Невозможно разрешить удаленное имя") || result.Value.Contains("NameResolutionFailure")))
            {
                PluginContext.Operations.AddErrorMessage("Incorrect url! Plugin was shutdown! Check field StockUrl in config file!", "WelsaRix", null);
                PluginContext.Shutdown();
            }

            // A 401 whose body contains "Invalid token" also shuts the plugin down after showing
            // the error message.
            if (result.Key == HttpStatusCode.Unauthorized && result.Value.Contains("Invalid token"))
            {
                PluginContext.Operations.AddErrorMessage("Incorrect token! Plugin was shutdown! Check field CheckValidApiClientData in config file!", "WelsaRix", null);
                PluginContext.Shutdown();
            }
        }

        public void Dispose()
        {
            // The null-conditional guards only the call; the property is always set in the
            // constructor unless construction threw.
            HttpClient?.Dispose();
        }
    }
}
