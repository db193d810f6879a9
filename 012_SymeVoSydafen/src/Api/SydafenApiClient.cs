/*
 * Wraps an HTTP JSON API on top of one HttpClient built from the application settings. Its base
 * address always ends with a slash, its timeout is 30 seconds when the setting is zero, and every
 * request carries the configured token in the Authorization header. Every public method goes
 * through the private Request, which posts JSON or issues a GET, logs when FullLog is on, and
 * turns failures into null plus an on-screen message. Public methods block on the task's Result
 * and deserialize the body with Newtonsoft.Json. They return null, or an empty list for the order
 * list, when the body is null or empty. Dispose releases the shared HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using SymeVo.Sydafen.Exceptions;
using SymeVo.Sydafen.DTOs;
using SymeVo.Sydafen.Enums;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace SymeVo.Sydafen.Api
{
    public class SydafenApiClient : IDisposable
    {
        private const string _source = "SydafenApiClient";

        private const string _post = "POST";
        private const string _get = "GET";

        #region Configuration Fields

        private readonly string _token = Properties.Settings.Default.SydafenApiToken;
        private readonly string _endpoint = Properties.Settings.Default.Endpoint;

        #endregion

        #region Constructors & Init

        private readonly TimeSpan _timeOut;
        private readonly HttpClient _httpClient;

        public SydafenApiClient()
        {
            // A setting of 0 falls back to 30 seconds; any other value, e.g. 10, is used as is.
            var requestTimeout = Properties.Settings.Default.RequestsTimeoutFromSec == 0
                ? 30
                : Properties.Settings.Default.RequestsTimeoutFromSec;

            var endpoint = _endpoint.EndsWith("/") ? _endpoint : _endpoint + '/';

            _timeOut = TimeSpan.FromSeconds(requestTimeout);
            _httpClient = new HttpClient(new HttpClientHandler())
            {
                BaseAddress = new Uri(endpoint), Timeout = _timeOut
            };

            // The token is sent as the whole header value, with no scheme prefix.
            _httpClient.DefaultRequestHeaders.Add("Authorization", _token);
        }

        #endregion

        /// <summary>
        /// Returns the response body, or null on a 401, on a 404 with a non-HTML body or on any caught
        /// failure; exceptions are logged and shown, never rethrown to callers.
        /// </summary>
        private async Task<string> Request(string uri, string method, object data = null)
        {
            try
            {
                // The relative uri must not start with a slash, and any query string in it is
                // appended unchanged.
                var requestUri = _httpClient.BaseAddress.AbsoluteUri + uri;
                // A null data serializes to the text "null"; GET requests never send this content.
                var requestText = JsonConvert.SerializeObject(data);
                var content = new StringContent(requestText, Encoding.UTF8, "application/json");
                if (Properties.Settings.Default.FullLog)
                {
                    // Some bodies carry the token, so every occurrence is replaced with asterisks
                    // before the body is logged.
                    var loggedText = string.IsNullOrEmpty(_token) ? requestText : requestText.Replace(_token, "***");
                    PluginContext.Log.Info($"[{_source}] - Request [{method}]: " + requestUri);
                    PluginContext.Log.Info($"[{_source}] - Request body: " + loggedText);
                }

                HttpResponseMessage response;
                if (method == _post)
                {
                    response = await _httpClient.PostAsync(requestUri, content);
                }
                else if (method == _get)
                {
                    response = await _httpClient.GetAsync(requestUri);
                }
                else
                {
                    throw new Exception($"[{_source}] - API method not found. Uri: {uri}, method: {method}");
                }

                // The body is read before the status checks so it can be logged and inspected for
                // an HTML page on a 404.
                var responseContent = response.Content.ReadAsStringAsync().Result;
                if (Properties.Settings.Default.FullLog && !string.IsNullOrEmpty(responseContent))
                {
                    PluginContext.Log.Info($"[{_source}] - Response: " + responseContent);
                }

                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    // A 404 with a non-HTML body counts as "not found" and yields null with no
                    // message.
                    if (!responseContent.Contains("<!DOCTYPE html>"))
                    {
                        return null;
                    }

                    PluginContext.Operations.AddErrorMessage(
                        "Проверьте корректность url в конфигурационном файле",
                        SydafenPlugin.Sender,
                        TimeSpan.FromSeconds(15));
                    // The throw lands in the general catch below, so the caller still receives
                    // null.
                    throw new Exception($"[{_source}] - StatusCode: {response.StatusCode}: {response.Content}");
                }

                // A 401 shows a message and gives null, so callers never deserialize an error
                // payload.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    PluginContext.Operations.AddErrorMessage(
                        "Проверьте корректность токена в конфигурационном файле",
                        SydafenPlugin.Sender,
                        TimeSpan.FromSeconds(15));
                    return null;
                }
                else if (!response.IsSuccessStatusCode)
                {
                    // Any other failing status, e.g. 500, throws into the general catch, which
                    // passes it to ApiErrorHandle and returns null.
                    throw new Exception($"{response.StatusCode} {response.Content}");
                }
                else
                {
                    PluginContext.Log.Info(
                        $"[{_source}] - Response status code [{(int) response.StatusCode}]: {response.StatusCode}");
                }

                return responseContent;
            }
            catch (HttpRequestException ex)
            {
                PluginContext.Log.Error("Got error in SydafenApiClient.", ex);
                PluginContext.Operations.AddErrorMessage(
                    "Ошибка, при поптыке отправить запрос. Проверьте подключение к интернету.",
                    SydafenPlugin.Sender);
            }
            catch (Exception ex)
            {
                ExceptionHandler.ApiErrorHandle(ex);
                PluginContext.Log.Error("Got error in SydafenApiClient.", ex);
            }

            return null;
        }

        public string SendProductsInfo(List<ProductInfo> products)
        {
            // Returns the raw response body, or null on any failure handled by Request.
            return Request("v2/integrations/iiko/add/products", _post, products)?.Result;
        }

        public void SendRemainingProducts(StopList stopList)
        {
            // The response is read to wait for completion and then discarded.
            var b = Request("v2/integrations/iiko/allowed/product", _post, stopList)?.Result;
        }

        public string SendPaymentInfo(PaymentInfo paymentInfo, string payType)
        {
            string response = null;

            // A payType other than the three listed, e.g. Chop, sends nothing, leaves response
            // null and triggers the error message below.
            switch (payType)
            {
                case SydafenBonusType.Bonus:
                    response = Request("v1/bonus/pay", _post, paymentInfo)?.Result;
                    break;
                case SydafenBonusType.BonusDiscount:
                    response = Request("v1/bonus_discount/pay", _post, paymentInfo)?.Result;
                    break;
                case SydafenBonusType.Discount:
                    response = Request("v1/discount/pay", _post, paymentInfo)?.Result;
                    break;
            }

            if (response == null)
            {
                PluginContext.Operations.AddErrorMessage($"Не удалось отправить в Sydafen оплату по карте {paymentInfo.CardNumber}", SydafenPlugin.Sender, TimeSpan.FromSeconds(15));
            }

            return response;
        }

        public PaymentResponse GetPaymentByCard(PaymentDiscount paymentDiscount, string payType)
        {
            string response = null;

            switch (payType)
            {
                case SydafenBonusType.Bonus:
                    response = Request("v1/bonus/calc", _post, paymentDiscount)?.Result;
                    break;
                case SydafenBonusType.BonusDiscount:
                    response = Request("v1/bonus_discount/calc", _post, paymentDiscount)?.Result;
                    break;
                case SydafenBonusType.Discount:
                    response = Request("v1/discount/calc", _post, paymentDiscount)?.Result;
                    break;
            }

            // Both a null and an empty body map to null, so callers only need one check.
            return string.IsNullOrEmpty(response)
                ? null
                : JsonConvert.DeserializeObject<PaymentResponse>(response);
        }

        public SydafenClient GetClient(string cardNumber)
        {
            // The card number goes both into the query string and into the JSON body.
            var b = Request($"v1/client_phone?card_num={cardNumber}", _post, new CardRequest(cardNumber))?.Result;
            return string.IsNullOrEmpty(b) ? null : JsonConvert.DeserializeObject<SydafenClient>(b);
        }

        public SydafenCardInfo GetUserCards(string phoneNumber)
        {
            // Substring(1) drops the first character whenever a "+" appears anywhere, e.g.
            // "+79001234567" becomes "79001234567".
            phoneNumber = phoneNumber.Contains("+") ? phoneNumber.Substring(1) : phoneNumber;
            var b = Request("v1/client", _post, new PhoneRequest(phoneNumber))?.Result;
            // The response is a JSON array, and only its first card is returned; an empty array
            // gives null.
            return string.IsNullOrEmpty(b) ? null : JsonConvert.DeserializeObject<List<SydafenCardInfo>>(b)?.FirstOrDefault();
        }

        public SydafenCardInfo GetCardInfoByCardNumber(string cardNumber)
        {
            var b = Request("v1/card", _post, new CardRequest(cardNumber))?.Result;
            return string.IsNullOrEmpty(b) ? null : JsonConvert.DeserializeObject<SydafenCardInfo>(b);
        }

        public SydafenCardData GetCardDataByNumberOrId(string cardId = null, string cardNumber = null)
        {
            // cardId wins when both are given; if both are null the query ends in an empty
            // card_number=.
            var request = cardId != null
                ? $"v1/bonus?card_id={cardId}"
                : $"v1/bonus?card_number={cardNumber}";

            var b = Request(request, _get)?.Result;
            return string.IsNullOrEmpty(b) ? null : JsonConvert.DeserializeObject<SydafenCardData>(b);
        }

        public List<SydafenOrder> GetSydafenOrders()
        {
            var uri = "v2/orders/list";
            var method = _post;
            var requestData = new SydafenTokenRequest(_token);
            var response = Request(uri, method, requestData).Result;

            // Failure yields an empty list rather than null, so callers can iterate without a
            // check.
            return string.IsNullOrEmpty(response) ? new List<SydafenOrder>() : JsonConvert.DeserializeObject<List<SydafenOrder>>(response);
        }

        public SydafenOrder SendUpdateByOrder(SydafenOrder sydafenOrder)
        {
            var uri = "v2/orders";
            var method = _post;
            // The token travels in the body as well as in the Authorization header.
            var requestData = new SydafenOrderRequest(sydafenOrder, _token);
            var response = Request(uri, method, requestData).Result;
            return string.IsNullOrEmpty(response) ? null : JsonConvert.DeserializeObject<SydafenOrder>(response);
        }

        public SydafenOrder GetUpdate()
        {
            var uri = "v2/orders/update";
            var method = _post;
            var requestData = new SydafenTokenRequest(_token);
            var response = Request(uri, method, requestData).Result;
            return string.IsNullOrEmpty(response) ? null : JsonConvert.DeserializeObject<SydafenOrder>(response);
        }
        
        #region IDisposable

        public void Dispose()
        {
            _httpClient?.Dispose();
        }

        #endregion
    }
}
