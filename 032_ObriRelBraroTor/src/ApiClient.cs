/*
 * Sends JSON POST requests to a QR payment service over HTTPS with a client certificate and turns
 * the replies into typed responses. The constructor builds one HttpClient from plugin settings,
 * and every public method goes through Request. Request logs when full logging is on and turns any
 * exception into a BadRequest pair holding the innermost exception message. GetQrCode,
 * QetQrdStatus and GetRefundStatus return a response only when the HTTP status is OK and the reply
 * code is "0", and throw otherwise. QrRefund instead logs, shows an error and returns null, and
 * passes a "1" reply on to GetRefundStatus for polling.
 */
using ObriRel.BraroTor.DTO;
using ObriRel.BraroTor.DTOs;
using ObriRel.BraroTor.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace ObriRel.BraroTor
{
    public class ApiClient
    {
        private const string SucсessStatusCode = "0"; //Успешное выполнение запроса
        private const string ProcessingStatusCode = "1"; //В обработке

        /// <summary>
        /// Shared by every request; stays null if any of the catches below ran during construction.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// These settings are read by the field initializers, before the constructor body runs.
        /// </summary>
        private readonly string _login = Settings.Default.UserLogin;
        private readonly string _baseUrl = Settings.Default.BaseUrl;
        private readonly bool _logging = Settings.Default.FullLogging;
        /// <summary>
        /// Given in seconds and applied as the HttpClient timeout for each call.
        /// </summary>
        private readonly int _timeout = Settings.Default.RequestTimOutPerSeconds;

        public ApiClient()
        {
            try
            {
                var certificate = new X509Certificate2(Settings.Default.CertificatePath, Settings.Default.PasswordCertificate);
                var handler = new HttpClientHandler();
                handler.ClientCertificates.Add(certificate);

                _baseUrl = _baseUrl.Last().Equals('/') ? _baseUrl : _baseUrl + '/';
                // Accepts the server certificate only when the platform reports no SSL policy
                // errors.
                handler.ServerCertificateCustomValidationCallback = (sender, cert, chain, errors) => errors == SslPolicyErrors.None;

                _httpClient = new HttpClient(handler)
                {
                    BaseAddress = new Uri(_baseUrl),
                    Timeout = TimeSpan.FromSeconds(_timeout)
                };
                // Default header, so the login goes with every POST from this client.
                _httpClient.DefaultRequestHeaders.Add("X-User-Login", _login);
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                PluginContext.Log.Error($"Ошибка при загрузке сертификата: {e.Message}");
            }
            catch (UriFormatException e)
            {
                // Shown to the user as well as logged, because a bad address in the config needs
                // operator action.
                PluginContext.Operations.AddErrorMessage($"Ошибка при отправке запроса. Проверьте правильность формата адреса сервера в конфигурационном файле плагина!", "ApiClient");
                PluginContext.Log.Error(e.Message + e.StackTrace);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// Returns the HTTP status and the raw body without checking for success. The catches mean
        /// it does not throw, so transport failures come back as BadRequest plus a message. Callers
        /// cannot tell these apart from a real 400 reply.
        /// </summary>
        private async Task<KeyValuePair<HttpStatusCode, string>> Request(string apiMethodName, string body)
        {
            try
            {
                if (_logging)
                {
                    var headers = string.Empty;
                    foreach (var header in _httpClient.DefaultRequestHeaders)
                    {
                        // Only the first value of each header is logged.
                        headers += $"\n{header.Key} : {header.Value.First()}";
                    }

                    PluginContext.Log.Info($"========== REQUEST [{apiMethodName}] ==========");
                    if (!string.IsNullOrEmpty(headers))
                    {
                        PluginContext.Log.Info($"========== Headers =========={headers}");
                    }

                    PluginContext.Log.Info($"========== BODY ==========\n{body}");
                }

                var content = new StringContent(body, Encoding.UTF8, "application/json");

                // The method name is resolved against BaseAddress, which is why the constructor
                // adds a trailing slash to it.
                var response = await _httpClient.PostAsync(apiMethodName, content);
                var responseData = await response.Content.ReadAsStringAsync();

                if (_logging)
                {
                    PluginContext.Log.Info($"========== RESPONSE [{apiMethodName}][STATUS:{response.StatusCode}] ==========\n{JsonConvert.SerializeObject(JsonConvert.DeserializeObject(responseData), Formatting.Indented)}");
                }

                // Non-2xx replies also land here with their body, and each caller decides what to
                // do with them.
                return new KeyValuePair<HttpStatusCode, string>(response.StatusCode, responseData);
            }
            catch (HttpRequestException httpRequestException)
            {
                PluginContext.Log.Info($"[HttpRequestException]: {httpRequestException}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, Helpers.GetInnerException(httpRequestException));
            }
            catch (WebException webException)
            {
                PluginContext.Log.Info($"[WebException]: {webException}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, Helpers.GetInnerException(webException));
            }
            catch (Exception e)
            {
                PluginContext.Log.Info($"[Exception]: {e}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, Helpers.GetInnerException(e));
            }
        }

        public async Task<QrResponse> GetQrCode(QrRequest request)
        {
            var content = JsonConvert.SerializeObject(request, Formatting.Indented);

            var responseQr = await Request("getQrCode", content);

            if (responseQr.Key == HttpStatusCode.OK)
            {
                var response = JsonConvert.DeserializeObject<QrResponse>(responseQr.Value);
                // Codes are compared as strings. "0" is success, and any other code from an OK
                // reply becomes an ApiException carrying the reply.
                if (response.Code == SucсessStatusCode)
                {
                    return response;
                }
                throw new ApiException(response);
            }
            throw new Exception($"An error occurred while trying to get QR.\n{responseQr.Value}");
        }

        public async Task<QrdStatusResponse> QetQrdStatus(QrResponse qrResponse)
        {
            var stateRequest = new QrdStatusRequest(qrResponse);

            // Null properties are left out of the JSON body for the status request.
            var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            var content = JsonConvert.SerializeObject(stateRequest, Formatting.Indented, settings);
            var responseState = await Request("getQrdStatus", content);

            if (responseState.Key == HttpStatusCode.OK)
            {
                var response = JsonConvert.DeserializeObject<QrdStatusResponse>(responseState.Value);
                if (response.Code == SucсessStatusCode)
                {
                    return response;
                }
                throw new ApiException(response);
            }
            throw new Exception($"An error occurred while trying to get state.\n{responseState.Value}");
        }

        public async Task<QrRefundResponse> QrRefund(QrResponse qrResponse, int amount)
        {
            // The amount is passed to the request DTO unchanged; its unit is set there.
            var refundRequest = new QrRefundRequest(qrResponse, amount);

            var content = JsonConvert.SerializeObject(refundRequest, Formatting.Indented);

            var responseRefund = await Request("qrRefund", content);

            if (responseRefund.Key == HttpStatusCode.OK)
            {
                var response = JsonConvert.DeserializeObject<QrRefundResponse>(responseRefund.Value);

                // A "1" reply means the refund is still in processing. GetRefundStatus polls until
                // the state changes, and anything it throws leaves this method uncaught.
                if (response?.Code == ProcessingStatusCode)
                {
                    response = await GetRefundStatus(response);
                }

                if (response?.Code == SucсessStatusCode)
                {
                    return response;
                }

                PluginContext.Log.Error($"An error occurred while trying to refund: {Helpers.GetStatusCode(response)}");
                PluginContext.Operations.AddErrorMessage($"Ошибка при возврате оплаты. {response.Message}", "BraroTorPlugin");
                // Unlike the other calls, a failed refund returns null after reporting instead of
                // throwing.
                return null;
            }
            PluginContext.Log.Error($"An error occurred while trying to refund.\n{responseRefund.Value}");
            PluginContext.Operations.AddErrorMessage($"Ошибка при возврате оплаты. {responseRefund.Value}", "BraroTorPlugin");
            return null;
        }

        /// <summary>
        /// Re-sends the same serialized body until the code is no longer "1". The first check runs
        /// without delay, and later checks are 5 seconds apart. The loop has no limit on attempts.
        /// </summary>
        public async Task<QrRefundResponse> GetRefundStatus(QrRefundResponse qrRefundResponse)
        {
            var content = JsonConvert.SerializeObject(qrRefundResponse, Formatting.Indented);
            var responceRefundStatus = await Request("getRefundStatus", content);

            if (responceRefundStatus.Key == HttpStatusCode.OK)
            {
                var qrResponse = JsonConvert.DeserializeObject<QrRefundResponse>(responceRefundStatus.Value);

                while (qrResponse?.Code == ProcessingStatusCode)
                {
                    responceRefundStatus = await Request("getRefundStatus", content);

                    qrResponse = JsonConvert.DeserializeObject<QrRefundResponse>(responceRefundStatus.Value);
                    // These four codes end polling at once with an ApiException. Other codes end
                    // the loop and are checked below.
                    if (qrResponse?.Code == "-30" || qrResponse?.Code == "-31" || qrResponse?.Code == "-32" || qrResponse?.Code == "-33")
                    {
                        throw new ApiException(qrResponse);
                    }

                    await Task.Delay(5000);
                }

                if (qrResponse?.Code == SucсessStatusCode)
                {
                    return qrResponse;
                }

                // Any final code other than "0", including a null reply, throws here.
                throw new ApiException(qrResponse);
            }
            throw new Exception($"An error occurred while trying to refund.\n{responceRefundStatus.Value}");
        }
    }
}
