/*
 * Sends JSON POST requests to a loyalty web service and turns the replies into response objects.
 * Each public operation first calls GetSalt, which posts to the one-time-salt endpoint without
 * auth headers. The returned salt id, and a SHA-256 token built from the configured private key
 * plus that salt, are then put on the one shared HttpClient for a single Request and removed
 * afterwards. Request catches exceptions and returns a status code with a body. The public methods
 * then decide, per endpoint, whether a bad status gives null, an Exception or a SyveTorException.
 */
using ObriRel.SyveTor.DTOs;
using ObriRel.SyveTor.Exceptions;
using ObriRel.SyveTor.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace ObriRel.SyveTor
{
    internal class ApiClient : IDisposable
    {
        /// <summary>
        /// Shared by every call. Per-call auth headers go into its defaults and are taken out again
        /// in the finally block of Request.
        /// </summary>
        private readonly HttpClient webClient;

        /// <summary>
        /// These settings are read once, when the instance is built, so later changes to them only
        /// reach a new ApiClient.
        /// </summary>
        private readonly bool _logging = Settings.Default.FullLogging;
        private readonly string _privateKey = Settings.Default.PrivateKey;
        private readonly string _apiVersion = Settings.Default.ApiVersion;

        internal ApiClient()
        {
            // TimeSpan counts 100 ns ticks, so the millisecond setting is multiplied by 10,000:
            // 30000 ms becomes 300,000,000 ticks, which is 30 seconds.
            webClient = new HttpClient
            {
                BaseAddress = new Uri(Settings.Default.BaseUrl),
                Timeout = new TimeSpan(Settings.Default.RequestTimOutPerMilliseconds * 10000)
            };
        }

        /// <summary>
        /// Запрос
        /// </summary>
        /// <typeparam name="T">Тип отправляемого объекта</typeparam>
        /// <param name="lpApiMethodName">Метод LoyaltyPlan</param>
        /// <param name="requestObject">Отправляемый запрос</param>
        /// <returns></returns>
        private async Task<KeyValuePair<HttpStatusCode, string>> Request<T>(string lpApiMethodName, T requestObject, SaltResponse saltResponse = null)
        {
            try
            {
                // Only authenticated calls pass a salt, so the salt request itself goes out
                // without these headers.
                if(saltResponse != null)
                {
                    webClient.DefaultRequestHeaders.Add("SaltId", saltResponse.SaltId.ToString());
                    // The header carries the hash of private key plus salt, never the raw salt.
                    webClient.DefaultRequestHeaders.Add("AuthorizationToken", GetHex(saltResponse.Salt));
                }

                var jsonStr = JsonConvert.SerializeObject(requestObject);
                if (_logging)
                {
                    var headers = string.Empty;
                    foreach (var header in webClient.DefaultRequestHeaders)
                    {
                        // The token value is masked as "***". For any other header only its first
                        // value is logged.
                        headers = headers + "\n" + header.Key + " : " + (header.Key == "AuthorizationToken" ? "***" : header.Value.First());
                    }
                    PluginContext.Log.Info("========== REQUEST [" + lpApiMethodName + "] ==========");
                    if (!string.IsNullOrEmpty(headers))
                        PluginContext.Log.Info("========== Headers ==========" + headers);
                    PluginContext.Log.Info($"========== BODY ==========\n{jsonStr}");
                }

                var stringContent = new StringContent(jsonStr, Encoding.UTF8, "application/json");

                // The path is relative to BaseUrl, so the qr-code method becomes
                // "CloudValidator/qr-code/" followed by the configured ApiVersion.
                HttpResponseMessage response = await webClient.PostAsync("CloudValidator/" + lpApiMethodName + "/" + _apiVersion, stringContent);
                var jsonData = await response.Content.ReadAsStringAsync();
                if (_logging)
                    PluginContext.Log.Info($"========== RESPONSE [{lpApiMethodName}][STATUS:{response.StatusCode}] ==========\n{jsonData}");
                return new KeyValuePair<HttpStatusCode, string>(response.StatusCode, jsonData);
            }
            catch (HttpRequestException ex)
            {
                // Transport and other failures become a BadRequest result whose body is the
                // innermost exception message, so callers handle them like an error reply from the
                // server.
                PluginContext.Log.Info($"[HttpRequestException]: {ex}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(ex));
            }
            catch (WebException ex)
            {
                PluginContext.Log.Info($"[WebException]: {ex}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(ex));
            }
            catch (Exception ex)
            {
                PluginContext.Log.Info($"[Exception]: {ex}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(ex));
            }
            finally
            {
                // The headers are removed here even after an exception, so they can't carry over
                // into the next call, which may use a new salt or none.
                if (saltResponse != null)
                {
                    webClient.DefaultRequestHeaders.Remove("SaltId");
                    webClient.DefaultRequestHeaders.Remove("AuthorizationToken");
                }
            }
        }

        /// <summary>
        /// Получить первопричину исключения
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        private string GetInnerException(Exception ex)
        {
            // Recurses to the deepest InnerException. For an HttpRequestException wrapping a
            // WebException, the message of the WebException is returned.
            if (ex.InnerException != null)
                return GetInnerException(ex.InnerException);
            else
                return ex.Message;
        }

        /// <summary>
        /// Получить SHA256 хэш
        /// </summary>
        /// <param name="salt"></param>
        /// <returns></returns>
        private string GetHex(string salt)
        {
            // The private key comes first and the salt follows, concatenated before UTF-8
            // encoding. Changing this order changes every token.
            var data = Encoding.UTF8.GetBytes(_privateKey + salt);
            var sha256 = SHA256.Create();
            var hashData = sha256.ComputeHash(data);

            StringBuilder sb = new StringBuilder(hashData.Length * 2);

            foreach (byte b in hashData)
                sb.AppendFormat("{0:X2}", b);

            // X2 writes uppercase pairs, which are lowered at the end. A 32-byte SHA-256 hash
            // gives 64 characters, and byte 0x0F becomes "0f".
            return sb.ToString().ToLower();
        }

        /// <summary>
        /// Получить salt
        /// </summary>
        /// <returns>Токен</returns>
        private SaltResponse GetSalt()
        {
            // Blocks on the task. A non-OK reply, including a folded transport error, throws with
            // the response body in the message.
            var resp = Request("one-time-salt", new SaltRequest()).Result;
            if(resp.Key == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<SaltResponse>(resp.Value);
            }
            throw new Exception("An error occurred while trying to get a salt.\n" + resp.Value);
        }

        /// <summary>
        /// Отправка данных с кода лояльности
        /// </summary>
        /// <param name="qrRequest">Информация с кода</param>
        /// <returns></returns>
        internal QrResponse Checkin(QrRequest qrRequest)
        {
            // GetSalt runs before Request, so each check-in is two POSTs with a fresh salt. On
            // failure this logs and returns null instead of throwing.
            var resp = Request("qr-code", qrRequest, GetSalt()).Result;
            if (resp.Key == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<QrResponse>(resp.Value);
            }
            PluginContext.Log.Error("An error occurred while trying to checkin.\n" + resp.Value);
            return null;
        }

        /// <summary>
        /// Отправка информации о закрытом счете
        /// </summary>
        /// <param name="closedOrder">Закрытый заказ</param>
        /// <returns></returns>
        internal OrderClosedResponse SendClosedOrder(OrderClosedRequest closedOrder)
        {
            var resp = Request("order-closed", closedOrder, GetSalt()).Result;
            if (resp.Key == HttpStatusCode.OK)
            {
                var respObj = JsonConvert.DeserializeObject<OrderClosedResponse>(resp.Value);
                // An HTTP 200 can still carry a rejection; that case throws SyveTorException
                // with the server's code and text.
                if (respObj.Accepted)
                    return respObj;
                throw new SyveTorException($"An error occurred while trying to send closed order.{Environment.NewLine}Code: {respObj.ErrorCode}, Text: {respObj.ErrorText}");
            }
            // A non-OK status throws a plain Exception, unlike the rejection case above.
            throw new Exception("An error occurred while trying to send closed order.\n" + resp.Value);
        }

        /// <summary>
        /// Отправка данных о удаленном заказе
        /// </summary>
        /// <param name="deletedOrder">Удаленный заказ</param>
        /// <returns></returns>
        internal OrderRefundResponse SendDeletedOrder(OrderRefundRequest deletedOrder)
        {
            // Works like SendClosedOrder, but any OK reply is returned as is, with no accepted
            // check.
            var resp = Request("refund", deletedOrder, GetSalt()).Result;
            if (resp.Key == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<OrderRefundResponse>(resp.Value);
            }
            throw new Exception("An error occurred while trying to send deleted order.\n" + resp.Value);
        }

        public void Dispose()
        {
            // After this the HttpClient is disposed, so this instance can send no further
            // requests.
            webClient?.Dispose();
        }
    }
}
