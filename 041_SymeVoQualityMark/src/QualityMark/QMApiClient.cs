/*
 * Synchronous client for the QualityMark server, using one shared HttpClient whose timeout and
 * base address come from settings. A token is fetched when the type is first used, and again
 * before any request made while the token is empty; it is then sent as a default Token header.
 * Every call blocks on the async HTTP methods, logs the request and response, and clears the
 * plugin's offline flag on success. Any failure becomes an HttpException whose message is also
 * kept in LastApiRequestError.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using SymeVo.QualityMark.Properties;
using Newtonsoft.Json;
using SymeVo.QualityMark.QualityMark.Models;
using Resto.Front.Api.Data.Orders;
using System.Collections.Generic;
using Resto.Front.Api;
using System.Net.Http.Headers;
using SymeVo.QualityMark.WaiterApi.Models;

namespace SymeVo.QualityMark.QualityMark
{
    public class QMApiClient : IDisposable
    {
        /// <summary>
        /// Stays empty until a token request succeeds. While it is empty, the next GET or POST
        /// first requests a token.
        /// </summary>
        static string _token;
        static readonly HttpClient HttpClient;
        /// <summary>
        /// Message of the most recent failed request. It is overwritten by each failure and not
        /// cleared on success.
        /// </summary>
        public static string LastApiRequestError;

        /// <summary>
        /// Runs once, before the first use of any static member, so that first use also triggers a
        /// token request. A failing token request is logged inside GetToken and does not stop the
        /// type from loading.
        /// </summary>
        static QMApiClient()
        {
            _token = string.Empty;
            LastApiRequestError = string.Empty;
            HttpClient = new HttpClient(new HttpClientHandler())
            {
                Timeout = TimeSpan.FromSeconds(Settings.Default.RequestsTimeout),
                BaseAddress = new Uri(Settings.Default.Endpoint)
            };
            GetToken();
        }

        /// <summary>
        /// Sends a GET and deserializes a successful body into T. A non-success status reads the
        /// server's message from the error body and throws. That throw, and any transport or
        /// parsing failure, lands in the catch, which rethrows an HttpException carrying the text
        /// from GetErrorMessage.
        /// </summary>
        private static T GetRequest<T>(string requestUri, bool needLogResponseContent = true)
        {
            try
            {
                // The token request itself is excluded, so fetching a token cannot start another
                // token fetch.
                if (string.IsNullOrEmpty(_token) && requestUri != "token")
                {
                    GetToken();
                }
                PluginContext.Log.Info("----- GET REQUEST to QM -----");
                PluginContext.Log.Info("----- URI -----: " + requestUri);
                var response = HttpClient.GetAsync(requestUri).GetAwaiter().GetResult();
                var responseContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                PluginContext.Log.Info("----- RESPONSE -----");
                PluginContext.Log.Info($"----- STATUS CODE: {response.StatusCode} -----");
                if (needLogResponseContent)
                {
                    PluginContext.Log.Info("----- RESPONSE CONTENTS: " + responseContent + " -----");
                }
                // A successful reply shows the server is reachable, so offline mode is left and
                // the plugin is asked to switch back to online mode.
                if (response.IsSuccessStatusCode && QualityMarkPlugin.IsOffline)
                {
                    QualityMarkPlugin.IsOffline = false;
                    QualityMarkPlugin.CheckToSetOnlineMode();
                }
                if (response.IsSuccessStatusCode)
                {
                    var result = JsonConvert.DeserializeObject<T>(responseContent);
                    return result;
                }
                else
                {
                    // An empty error body deserializes to null. The resulting null access is
                    // caught below like any other failure.
                    LastApiRequestError = JsonConvert.DeserializeObject<QmErrorResponse>(responseContent).Message;
                    throw new HttpException(LastApiRequestError);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Got {ex.GetType()} exception then sending POST request:", ex);
                // For a server error this keeps the server's own message. Connection failures are
                // reported with a fixed unreachable-server text instead.
                LastApiRequestError = GetErrorMessage(ex);
                throw new HttpException(LastApiRequestError);
            }
        }

        /// <summary>
        /// POST counterpart of GetRequest. It serializes the body as UTF-8 JSON and follows the
        /// same token, logging, offline and error rules.
        /// </summary>
        private static TResponse PostRequest<TResponse, TRequest>(string requestUri, TRequest requestBody)
        {
            try
            {
                if (string.IsNullOrEmpty(_token) && requestUri != "token")
                {
                    GetToken();
                }               
                var requestContent = JsonConvert.SerializeObject(requestBody);
                var content = new StringContent(requestContent, Encoding.UTF8, "application/json");
                // For the token call, the logged body and response are replaced by *** so the
                // credentials and the token do not reach the log.
                var isTokenRequest = requestUri == "token";
                PluginContext.Log.Info("----- POST REQUEST to QM -----");
                PluginContext.Log.Info("----- URI -----: " + requestUri);
                PluginContext.Log.Info("----- BODY -----");
                PluginContext.Log.Info("----- " + (isTokenRequest ? "***" : requestContent) + " -----");
                var response = HttpClient.PostAsync(requestUri, content).GetAwaiter().GetResult();                
                var responseContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                PluginContext.Log.Info("----- RESPONSE -----");
                PluginContext.Log.Info($"----- STATUS CODE: {response.StatusCode} -----");
                PluginContext.Log.Info("----- RESPONSE CONTENTS: " + (isTokenRequest ? "***" : responseContent) + " -----");
                if (response.IsSuccessStatusCode && QualityMarkPlugin.IsOffline)
                {
                    QualityMarkPlugin.IsOffline = false;
                    QualityMarkPlugin.CheckToSetOnlineMode();
                }
                if (response.IsSuccessStatusCode)
                {
                    var result = JsonConvert.DeserializeObject<TResponse>(responseContent);
                    return result;
                }
                else
                {
                    LastApiRequestError = JsonConvert.DeserializeObject<QmErrorResponse>(responseContent).Message;
                    throw new HttpException(LastApiRequestError);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Got {ex.GetType()} exception then sending POST request:", ex);
                LastApiRequestError = GetErrorMessage(ex);
                throw new HttpException(LastApiRequestError);
            }            
        }

        /// <summary>
        /// Walks the inner exceptions until it finds a connection failure or reaches the innermost
        /// exception. A connection failure yields a fixed unreachable-server text; otherwise the
        /// innermost message is returned. For example, an exception wrapping a WebException with
        /// status ConnectFailure gives the fixed text.
        /// </summary>
        private static string GetErrorMessage(Exception ex)
        {
            if (CheckAndSetOfflineMode(ex))
            {
                return "Удаленный сервер недоступен";
            }
            if (ex.InnerException != null)
            {
                return GetErrorMessage(ex.InnerException);
            }
            return ex.Message;
        }

        /// <summary>
        /// Recognises a socket or connection failure by its exception (any system language) or by
        /// its localized error text; other failures are not treated as unreachable.
        /// </summary>
        private static bool CheckAndSetOfflineMode(Exception ex)
        {
            if (ex is System.Net.Sockets.SocketException ||
                ex is System.Net.WebException webException && (webException.Status == System.Net.WebExceptionStatus.ConnectFailure ||
                    webException.Status == System.Net.WebExceptionStatus.NameResolutionFailure || webException.Status == System.Net.WebExceptionStatus.ConnectionClosed) ||
                ex.Message.Contains("Невозможно соединиться с удаленным сервером") ||
                ex.Message.Contains("Невозможно разрешить удаленное имя") ||
                ex.Message.Contains("Сделана попытка выполнить операцию на сокете для недоступного хоста") ||
                ex.Message.Contains("Базовое соединение закрыто") ||
                ex.Message.Contains("Попытка установить соединение была безуспешной")
            )
            {
                return true;
            }
            // Recurses so that a connection failure nested at any depth still counts.
            if (ex.InnerException != null)
            {
                return CheckAndSetOfflineMode(ex.InnerException);
            }
            return false;
        }

        /// <summary>
        /// Swallows every failure after logging it, leaving _token at its previous value. If the
        /// token is still empty, the next request tries again.
        /// </summary>
        public static void GetToken()
        {
            try
            {
                _token = PostRequest<QmTokenResponse, QmTokenRequest>("token", new QmTokenRequest()).Token;
                // The old header is removed first, because adding a second Token value would send
                // both values.
                if (HttpClient.DefaultRequestHeaders.Contains("Token"))
                {
                    HttpClient.DefaultRequestHeaders.Remove("Token");
                }                
                HttpClient.DefaultRequestHeaders.Add("Token", _token);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Got {ex.GetType()} exception in {nameof(GetToken)}", ex);
            }
        }

        /// <summary>
        /// Levels are fetched without logging the response body.
        /// </summary>
        public static List<QmLevel> GetLevels()
        {
            var result = GetRequest<List<QmLevel>>("levels", false);
            return result;
        }

        /// <summary>
        /// Each returned card is stored in CardsCache under its card id, replacing any older entry.
        /// Cards missing from the reply stay in the cache.
        /// </summary>
        public static List<QmCardInfo> GetCards()
        {
            var result = GetRequest<List<QmCardInfo>>("cards", false);
            if (result != null && result.Any())
            {
                result.ForEach(card => QualityMarkPlugin.CardsCache.AddOrUpdate(card.CardId, card));
            }
            return result;
        }

        public static QmCardInfo GetCardInfo(string cardNumber, bool onlyGetClientInfo = false)
        {
            // The card number is inserted into the request path as given.
            var result = GetRequest<QmCardInfo>($"cards/by_number/{cardNumber}", true);
            // Unless only client data is wanted, a second request to the discount endpoint for the
            // configured asset fills in the percent.
            if (!onlyGetClientInfo)
            {
                result.DiscountPercent = GetDiscountInfo(result.CardId).DiscountPercent;
            }
            return result;
        }

        static QmDiscountInfo GetDiscountInfo(int cardId)
        {
            var result = GetRequest<QmDiscountInfo>($"discount/{cardId}?asset_id={Settings.Default.AssetId}");
            return result;
        }

        public static bool SendOperation(QmOperation operation)
        {
            // Any status other than "ok" (ignoring case) returns false. Transport and server
            // errors throw instead.
            var status = PostRequest<QmStatus, QmOperation>("operations", operation).Status;

            return status.Equals("ok", StringComparison.OrdinalIgnoreCase);
        }

        public static void SendAlive()
        {
            // The reply body is ignored. Callers learn of failure only through the thrown
            // exception.
            PostRequest<QmStatus, QmAliveRequest>("iiko_plugin", new QmAliveRequest());
        }

        /// <summary>
        /// Disposes the static HttpClient that all calls share.
        /// </summary>
        public void Dispose()
        {
            HttpClient?.Dispose();
        }
    }
}
