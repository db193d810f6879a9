/*
 * Wraps a loyalty and order HTTP API for the front-end plugin. One HttpClient is built from
 * settings in the constructor and carries the base address, the timeout and an Authorization
 * header holding the token. Every public method builds a relative path and a DTO body, passes them
 * to the private Request method and blocks on the task's Result, so callers run synchronously.
 * Request logs the call and sends it as POST or GET. It turns 401, 404 and other failures into
 * staff messages or log entries and returns null; on success it returns the response text. Callers
 * treat null or empty text as no data and otherwise deserialize it with Json.NET.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using SymeVo.Taldero.Exceptions;
using SymeVo.Taldero.Models.DTOs;
using SymeVo.Taldero.Models.Enums;
using Newtonsoft.Json;
using PluginContext = Resto.Front.Api.PluginContext;
using SymeVo.Sydafen.Models.DTOs;

namespace SymeVo.Taldero.Models.Api
{
    public class TalderoApiClient : IDisposable
    {
        private const string _source = nameof(TalderoApiClient);
        /// <summary>
        /// These two strings are the only methods Request accepts; any other value throws inside
        /// Request and ends as a null result.
        /// </summary>
        private const string _post = "POST";
        private const string _get = "GET";
        private readonly TimeSpan _timeOut;
        /// <summary>
        /// Token and endpoint are read from settings when each instance is created, so later
        /// changes to the settings do not reach an existing client.
        /// </summary>
        private readonly string _token = Properties.Settings.Default.TalderoApiToken;
        private readonly string _endpoint = Properties.Settings.Default.Endpoint;
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Constructor.
        /// </summary>
        public TalderoApiClient()
        {
            // A timeout setting of zero falls back to 30 seconds, so 0 gives a 30-second limit and
            // 45 gives 45 seconds. When the limit passes, HttpClient cancels the request and the
            // general catch in Request returns null.
            var timeout = Properties.Settings.Default.RequestsTimeoutFromSec == 0
                ? 30
                : Properties.Settings.Default.RequestsTimeoutFromSec;
            _timeOut = TimeSpan.FromSeconds(timeout);

            var handler = new HttpClientHandler();
            // new Uri throws on an empty or malformed endpoint setting, so a bad configuration
            // fails at construction rather than at the first request.
            _httpClient = new HttpClient(handler)
            {
                BaseAddress = new Uri(_endpoint),
                Timeout = _timeOut
            };
            // The token is sent as the whole Authorization value, with no scheme prefix, on every
            // request from this client.
            _httpClient.DefaultRequestHeaders.Add("Authorization", _token);
        }

        /// <summary>
        /// Performes http request.
        /// </summary>
        /// <param name="uri">URI- part of the query.</param>
        /// <param name="method">HTTP-method.</param>
        /// <param name="data">DTO.</param>
        /// <returns>Result.</returns>
        private async Task<string> Request(string uri, string method, object data = null)
        {
            try
            {
                // The path is joined to the absolute base address as plain text, so the endpoint
                // setting must end with a slash: a base ending in /api/ plus v1/card gives
                // …/api/v1/card.
                var requestUri = _httpClient.BaseAddress.AbsoluteUri + uri;
                // A null data argument serializes to the text null; GET requests send no body
                // because GetAsync takes no content.
                var body = JsonConvert.SerializeObject(data);
                var bodyContent = new StringContent(
                    body,
                    Encoding.UTF8,
                    "application/json");
                PluginContext.Log.Info($"[{_source}] - Request [{method}]: {requestUri}");
                if (Properties.Settings.Default.FullLog)
                {
                    // With full logging on, any copy of the token in the body is replaced by ***
                    // before logging; the order methods put the token there. An empty token skips
                    // the replacement, because string.Replace throws on an empty search string.
                    var loggedBody = string.IsNullOrEmpty(_token) || body == null
                        ? body
                        : body.Replace(_token, "***");
                    PluginContext.Log.Info($"[{_source}] - Request body: {loggedBody}");
                }

                var response = method == _post
                    ? await _httpClient.PostAsync(requestUri, bodyContent)
                    : method == _get
                        ? await _httpClient.GetAsync(requestUri)
                        : throw new Exception($"[{_source}] - API method not found. " +
                                              $"Uri: {uri}, method: {method}");

                // The body is read before the status checks so that it can be logged and inspected
                // on both success and error responses.
                var content = response.Content.ReadAsStringAsync().Result;
                if (Properties.Settings.Default.FullLog && !string.IsNullOrEmpty(content))
                {
                    PluginContext.Log.Info($"[{_source}] - Response: {content}");
                }

                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    // A 404 whose body is an HTML page is taken as a wrong base URL. Staff get a
                    // message, and the thrown exception is caught below, logged and turned into
                    // null.
                    if (content.Contains("<!DOCTYPE html>"))
                    {
                        PluginContext.Operations.AddErrorMessage(
                            "Проверьте корректность url в конфигурационном файле",
                            "Food-x Plugin",
                            TimeSpan.FromSeconds(15));
                        throw new Exception($"[{_source}] - StatusCode: {response.StatusCode}: {response.Content}");
                    }

                    // Worked, but not response data.
                    return null;
                }

                // A 401 only shows a message to the user; it does not throw, and null is returned
                // to the caller rather than the body.
                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    PluginContext.Operations.AddErrorMessage(
                        "Проверьте корректность токена в конфигурационном файле",
                        "Food-x Plugin",
                        TimeSpan.FromSeconds(15));
                    return null;
                }
                else
                {
                    // Any other non-success status throws, so an error body never reaches callers
                    // as content; the catch returns null instead.
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception($"{response.StatusCode} {response.Content}");
                    }

                    PluginContext.Log.Info($"[{_source}] - Response status code: {response.StatusCode}");
                }

                return content;
            }
            catch (HttpRequestException exception)
            {
                // Network-level failures arrive as HttpRequestException and get a connectivity
                // message instead of going through the shared error handler.
                PluginContext.Log.Error("Got error in TalderoApiClient.", exception);
                PluginContext.Operations
                    .AddErrorMessage("Ошибка, при поптыке отправить запрос. Проверьте подключение к интернету.",
                        "Food-x Plugin");
                return null;
            }
            catch (Exception exception)
            {
                // Everything else ends here, including the exceptions thrown above, timeouts and
                // an unknown method. It goes to the shared API error handler and the log, and
                // Request returns null.
                ExceptionHandler.ApiErrorHandle(exception);
                PluginContext.Log.Error("Got error in TalderoApiClient.", exception);
                return null;
            }
        }

        /// <summary>
        /// Sends products info.
        /// </summary>
        /// <param name="products">Products.</param>
        /// <returns>Response.</returns>
        public string SendProductsInfo(List<ProductInfo> products)
        {
            // The raw response text is returned unparsed; null means Request failed or got a 404
            // without an HTML page.
            var response = Request("v2/integrations/iiko/add/products", _post, products);
            return response?.Result;
        }
        
        /// <summary>
        /// Sends allowed products.
        /// </summary>
        /// <param name="stopList">Products.</param>
        public void SendRemainingProducts(StopList stopList)
        {
            // The call blocks until the request finishes; the response text is not used.
            var response = Request("v2/integrations/iiko/allowed/product", _post, stopList)?.Result;
        }

        /// <summary>
        /// Sends payment info.
        /// </summary>
        /// <param name="paymentInfo">Payment info.</param>
        /// <param name="payType">Payment type.</param>
        /// <returns>Response.</returns>
        public string SendPaymentInfo(PaymentInfo paymentInfo, string payType)
        {
            string result = null;
            // Any pay type outside the three listed sends no request and returns null. A null
            // result, as from a failed request, is shown to staff.
            switch (payType)
            {
                case FxBonusType.Bonus:
                    result = Request("v1/bonus/pay", _post, paymentInfo)?.Result;
                    break;

                case FxBonusType.BonusDiscount:
                    result = Request("v1/bonus_discount/pay", _post, paymentInfo)?.Result;
                    break;

                case FxBonusType.Discount:
                    result = Request("v1/discount/pay", _post, paymentInfo)?.Result;
                    break;
            }

            if (result == null)
            {
                PluginContext.Operations.AddErrorMessage($"Не удалось отправить в Food-x оплату по карте {paymentInfo.CardNumber}", "Food-x Plugin", TimeSpan.FromSeconds(15));
            }

            return result;
        }

        /// <summary>
        /// Calculates payment by card.
        /// </summary>
        /// <param name="paymentDiscount">Payment info.</param>
        /// <param name="payType">Paytype.</param>
        /// <returns>Bonus response.</returns>
        public PaymentResponse GetPaymentByCard(PaymentDiscount paymentDiscount, string payType)
        {
            string result = null;
            // Each pay type picks the calc endpoint that matches the pay endpoint in
            // SendPaymentInfo. An unlisted type, such as Chop, sends nothing and the method
            // returns null.
            switch (payType)
            {
                case FxBonusType.Bonus:
                    result = Request("v1/bonus/calc", _post, paymentDiscount)?.Result;
                    break;

                case FxBonusType.BonusDiscount:
                    result = Request("v1/bonus_discount/calc", _post, paymentDiscount)?.Result;
                    break;

                case FxBonusType.Discount:
                    result = Request("v1/discount/calc", _post, paymentDiscount)?.Result;
                    break;
            }

            // Empty text, like null from a failed request, gives null rather than a deserialized
            // object.
            return string.IsNullOrEmpty(result)
                ? null
                : JsonConvert.DeserializeObject<PaymentResponse>(result);
        }

        /// <summary>
        /// Gets client.
        /// </summary>
        public FxClient GetClient(string cardNumber)
        {
            // The card number goes both into the query string and into the JSON body as
            // card_number.
            var response = Request($"v1/client_phone?card_num={cardNumber}", _post, new CardRequest(cardNumber));
            var result = response?.Result;
            return string.IsNullOrEmpty(result)
                ? null
                : JsonConvert.DeserializeObject<FxClient>(result);
        }
        
        /// <summary>
        /// Gets user card by phone number.
        /// </summary>
        public FxCardInfo GetUserCards(string phoneNumber)
        {
            // The first character is dropped whenever the number contains a plus, so +71234567890
            // becomes 71234567890; a number without a plus is sent as is.
            phoneNumber = phoneNumber.Contains("+")
                ? phoneNumber.Substring(1)
                : phoneNumber;
            var response = Request("v1/client", _post, new PhoneRequest(phoneNumber));
            var result = response?.Result;
            var fxCards = string.IsNullOrEmpty(result)
                ? null
                : JsonConvert.DeserializeObject<List<FxCardInfo>>(result);
            // The API answers with a list and only its first card is used; an empty list gives
            // null, as a failed request does.
            return fxCards is null
                ? null
                : fxCards.FirstOrDefault();
        }

        /// <summary>
        /// Gets info about card.
        /// </summary>
        /// <param name="cardNumber">Card number.</param>
        /// <returns>Card info.</returns>
        public FxCardInfo GetCardInfoByCardNumber(string cardNumber)
        {
            var response = Request("v1/card", _post, new CardRequest(cardNumber));
            var result = response?.Result;
            return string.IsNullOrEmpty(result) 
                ? null
                : JsonConvert.DeserializeObject<FxCardInfo>(result);
        }
        
        /// <summary>
        /// Gets info about status card. For virtual card.
        /// </summary>
        /// <param name="cardId">Card id.</param>
        /// <param name="cardNumber">Card number.</param>
        /// <returns>Card info.</returns>
        public FxCardData GetCardDataByNumberOrId(string cardId = null, string cardNumber = null)
        {
            // cardId wins when both are given; when both are null, the query carries an empty
            // card_number value.
            var postfix = cardId != null
                ? $"v1/bonus?card_id={cardId}"
                : $"v1/bonus?card_number={cardNumber}";
            // This is the only GET call, so no body is sent.
            var response = Request(postfix, _get);
            var result = response?.Result;
            return string.IsNullOrEmpty(result) 
                ? null
                : JsonConvert.DeserializeObject<FxCardData>(result);
        }

        /// <summary>
        /// Get fx-orders.
        /// </summary>
        /// <returns>Fx orders.</returns>
        public List<FxOrder> GetFxOrders()
        {
            var postfix = "v2/orders/list";
            // The token travels in the body here as well as in the Authorization header.
            var response = Request(postfix, _post, new SydafenTokenRequest(_token));
            var result = response.Result;
            return string.IsNullOrEmpty(result)
                ? null
                : JsonConvert.DeserializeObject<List<FxOrder>>(result);
        }

        /// <summary>
        /// Send update by fx-order.
        /// </summary>
        /// <param name="fxOrder">Fx-order.</param>
        /// <returns>Fx order.</returns>
        public FxOrder SendUpdateByOrder(FxOrder fxOrder)
        {
            var postfix = "v2/orders";
            // The order is wrapped with the token under the order and token keys; the token key is
            // left out when the token is null.
            var response = Request(postfix, _post, new FxOrderRequest(fxOrder, _token));
            var result = response.Result;
            return string.IsNullOrEmpty(result)
                ? null
                : JsonConvert.DeserializeObject<FxOrder>(result);
        }

        /// <summary>
        /// Get update.
        /// </summary>
        /// <returns>Fx order.</returns>
        public FxOrder GetUpdate()
        {
            var postfix = "v2/orders/update";
            var response = Request(postfix, _post, new SydafenTokenRequest(_token));
            var result = response.Result;
            return string.IsNullOrEmpty(result)
                ? null
                : JsonConvert.DeserializeObject<FxOrder>(result);
        }

        public void Dispose()
        {
            // Disposing the HttpClient also disposes the handler created in the constructor,
            // because the handler was passed without asking the client to keep it.
            _httpClient?.Dispose();
        }
    }
}
