/*
 * Wraps one HttpClient for calls to a remote card and payment service. Each method builds a
 * request from the configured endpoint and token, blocks on the result and maps status codes to
 * operator messages. Most methods share one pattern. A 404 whose body looks like an HTML page is
 * taken as a wrong URL and thrown; the phone lookup checks for a routing-error marker instead. In
 * all the lookup methods, any other 404 gives null. A 401 shows a token hint, and every
 * non-success status throws into a catch that runs ErrorHandler and logs. Callers chain these
 * calls, e.g. a card lookup followed by a payment post.
 */
using SymeVo.Taldero.Models.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;

namespace SymeVo.Taldero.Models
{
    internal class TalderoApiClient : IDisposable
    {
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Token and endpoint are read from settings once per instance, so later settings changes
        /// reach only a newly created client.
        /// </summary>
        private readonly string _token = Properties.Settings.Default.TalderoApiToken;
        /// <summary>
        /// Every request URI is built by plain string concatenation with this value, so relative
        /// paths such as "bonus/pay" depend on how the endpoint string ends.
        /// </summary>
        private readonly string _endpoint = Properties.Settings.Default.Endpoint;

        public TalderoApiClient()
        {
            var handler = new HttpClientHandler();
            // This single client is reused for every request the instance makes.
            _httpClient = new HttpClient(handler);
        }

        public void SendPaymentInfo(PaymentInfo paymentInfo, string uri)
        {
            try
            {
                // Disposing the request also disposes the content attached to it.
                using (var request = new HttpRequestMessage(HttpMethod.Post, _endpoint + uri))
                {
                    PluginContext.Log.Info("[Api] Request to send payment info");
                    // The token is sent as the whole Authorization header value, with no scheme
                    // prefix added here.
                    request.Headers.Add("Authorization", _token);

                    var json = JsonConvert.SerializeObject(paymentInfo);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");
                    request.Content = content;

                    if (Properties.Settings.Default.ApiFullLogging)
                    {
                        PluginContext.Log.Info($"Payment info: {json}");
                    }

                    // .Result blocks the calling thread until the response arrives. Transport
                    // failures then surface wrapped in an AggregateException, which is why
                    // ErrorHandler walks inner exceptions.
                    var response = _httpClient.SendAsync(request).Result;
                    var responseContent = response.Content.ReadAsStringAsync().Result;
                    // An HTML 404 page is read as a wrong endpoint URL. A 404 without it is not
                    // special here and falls to the non-success throw below.
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound && responseContent.Contains("<!DOCTYPE html>"))
                    {
                        PluginContext.Operations.AddErrorMessage("Проверьте корректность url в конфигурационном файле", "Food-x Plugin", TimeSpan.FromSeconds(15));
                        throw new Exception($"{response.StatusCode} {response.Content}");
                    }
                    // A 401 only shows the token hint. The non-success check below still throws,
                    // so the catch adds the generic failure message as well.
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        PluginContext.Operations.AddErrorMessage("Проверьте корректность токена в конфигурационном файле", "Food-x Plugin", TimeSpan.FromSeconds(15));

                    }
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception($"{response.StatusCode} {response.Content}");
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are not rethrown, so the caller gets no signal; the operator sees a
                // failure message naming the card number.
                ErrorHandler(e);
                PluginContext.Log.Error($"{e}");
                PluginContext.Operations.AddErrorMessage($"Не удалось отправить в Food-x оплату по карте {paymentInfo.CardNumber}", "Food-x Plugin", TimeSpan.FromSeconds(15));
            }
        }

        /// <summary>
        /// Returns null on a plain 404 and on any caught error.
        /// </summary>
        public PaymentResponse GetPaymentByCard(PaymentDiscount paymentDiscount, string uri)
        {
            var response = string.Empty;
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, _endpoint + uri))
                {
                    PluginContext.Log.Info("[Api] Request to send payment info");
                    request.Headers.Add("Authorization", _token);

                    var json = JsonConvert.SerializeObject(paymentDiscount);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");
                    request.Content = content;

                    if (Properties.Settings.Default.ApiFullLogging)
                    {
                        PluginContext.Log.Info($"Payment info: {json}");
                    }

                    // Same blocking send as SendPaymentInfo.
                    var httpResponse = _httpClient.SendAsync(request).Result;
                    // The body is read before any status check so it can be logged and inspected
                    // whatever the status is.
                    response = httpResponse.Content.ReadAsStringAsync().Result;

                    PluginContext.Log.Info($"Response from Food-x [{httpResponse.StatusCode}]- {response}");
                    // Unlike SendPaymentInfo, a 404 without an HTML page is treated as nothing
                    // found and returns null instead of throwing.
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        if (response.Contains("<!DOCTYPE html>"))
                        {
                            PluginContext.Operations.AddErrorMessage("Проверьте корректность url в конфигурационном файле", "Food-x Plugin", TimeSpan.FromSeconds(15));
                            throw new Exception($"{httpResponse.StatusCode} {httpResponse.Content}");
                        }
                        else
                        {
                            return null;
                        }
                    }
                    // As in SendPaymentInfo, a 401 only adds the hint, and the check below still
                    // throws.
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        PluginContext.Operations.AddErrorMessage("Проверьте корректность токена в конфигурационном файле", "Food-x Plugin", TimeSpan.FromSeconds(15));
                    }
                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        throw new Exception($"{httpResponse.StatusCode} {httpResponse.Content}");
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHandler(e);
                PluginContext.Log.Error($"{e}");
                return null;
            }

            // Reached only on success, so the body read is a successful response.
            return JsonConvert.DeserializeObject<PaymentResponse>(response);
        }


        public ClientPhone GetClient(string cardNumber)
        {
            var response = string.Empty;
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, _endpoint + $"client_phone?card_num={cardNumber}"))
                {
                    PluginContext.Log.Info("Request to Food-x [GET]: " + _endpoint + $"client_phone?card_num={cardNumber}");
                    request.Headers.Add("Authorization", _token);

                    var httpResponse = _httpClient.SendAsync(request).Result;
                    response = httpResponse.Content.ReadAsStringAsync().Result;

                    PluginContext.Log.Info($"Response from Food-x [{httpResponse.StatusCode}]- {response}");
                    // A plain 404 means no client for this card number and returns null; only an
                    // HTML body counts as a wrong URL.
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        if (response.Contains("<!DOCTYPE html>"))
                        {
                            PluginContext.Operations.AddErrorMessage("Проверьте корректность url в конфигурационном файле", "Food-x Plugin", TimeSpan.FromSeconds(15));
                            throw new Exception($"{httpResponse.StatusCode} {httpResponse.Content}");
                        }
                        else
                        {
                            return null;
                        }

                    }
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        PluginContext.Operations.AddErrorMessage("Проверьте корректность токена в конфигурационном файле", "Food-x Plugin", TimeSpan.FromSeconds(15));
                    }
                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        throw new Exception($"{httpResponse.StatusCode} {httpResponse.Content}");
                    }
                }
            }
            catch (Exception e)
            {
                // The catch does not return, so execution falls through to deserialize whatever
                // body was read before the failure, or the initial value if no response was read.
                ErrorHandler(e);
                PluginContext.Log.Error($"[ApiClient] Got error while getting user's cards request\n {e}");
            }

            return JsonConvert.DeserializeObject<ClientPhone>(response);
        }

        public List<CardInfo> GetUserCards(string phoneNumber)
        {
            var response = string.Empty;
            // Drops the first character whenever the number contains a '+', wherever it appears;
            // e.g. "+79001234567" becomes "79001234567".
            if (phoneNumber.Contains("+"))
            {
                phoneNumber = phoneNumber.Substring(1);
            }
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, _endpoint + $"client?phone={phoneNumber}"))
                {
                    request.Headers.Add("Authorization", _token);
                    // Only this request asks explicitly for a JSON response.
                    request.Headers.Add("Accept", "application/json");
                    PluginContext.Log.Info("Request to Food-x [GET]: " + $"client?phone={phoneNumber}");
                    var httpResponse = _httpClient.SendAsync(request).Result;
                    response = httpResponse.Content.ReadAsStringAsync().Result;

                    PluginContext.Log.Info($"Response from Food-x [{httpResponse.StatusCode}] - {response}");

                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        // This endpoint signals a wrong URL with "RoutingError" in the body rather
                        // than an HTML page; any other 404 means an unknown phone and returns
                        // null.
                        if (response.Contains("RoutingError"))
                        {
                            PluginContext.Operations.AddErrorMessage("Проверьте корректность url в конфигурационном файле", "Food-x Plugin", TimeSpan.FromSeconds(15));
                            throw new Exception($"{httpResponse.StatusCode} {httpResponse.Content}");
                        }
                        else
                        {
                            return null;
                        }

                    }
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        PluginContext.Operations.AddErrorMessage("Проверьте корректность токена в конфигурационном файле", "Food-x Plugin", TimeSpan.FromSeconds(15));
                    }
                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        throw new Exception($"{httpResponse.StatusCode} {httpResponse.Content}");
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHandler(e);
                PluginContext.Log.Error($"[ApiClient] Got error while getting user's cards request\n {e}");
                // Like a plain 404, any caught error gives null here.
                return null;
            }

            return JsonConvert.DeserializeObject<List<CardInfo>>(response);
        }

        public CardInfo GetCardInfoByCardNumber(string cardNumber)
        {
            var response = string.Empty;
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, _endpoint + $"card?card_number={cardNumber}"))
                {
                    PluginContext.Log.Info("Request to Food-x [GET]: " + _endpoint + $"card?card_number={cardNumber}");
                    request.Headers.Add("Authorization", _token);

                    var httpResponse = _httpClient.SendAsync(request).Result;
                    response = httpResponse.Content.ReadAsStringAsync().Result;

                    PluginContext.Log.Info($"Response from Food-x [{httpResponse.StatusCode}] - {response}");
                    // A plain 404 means the card number is unknown and returns null.
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        if (response.Contains("<!DOCTYPE html>"))
                        {
                            PluginContext.Operations.AddErrorMessage("Проверьте корректность url в конфигурационном файле", "Food-x Plugin", TimeSpan.FromSeconds(15));
                            throw new Exception($"{httpResponse.StatusCode} {httpResponse.Content}");
                        }
                        else
                        {
                            return null;
                        }

                    }
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        PluginContext.Operations.AddErrorMessage("Проверьте корректность токена в конфигурационном файле", "Food-x Plugin", TimeSpan.FromSeconds(15));
                    }
                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        throw new Exception($"{httpResponse.StatusCode} {httpResponse.Content}");
                    }
                }
            }
            catch (Exception e)
            {
                // As in GetClient, the catch falls through to deserialization of the body read
                // before the failure, or of the initial value.
                ErrorHandler(e);
                PluginContext.Log.Error($"[ApiClient] Got error while getting card info {e}");
            }

            return JsonConvert.DeserializeObject<CardInfo>(response);
        }

        /// <summary>
        /// cardId takes precedence over cardNumber. If both are null, the query ends with an empty
        /// card_number value.
        /// </summary>
        public CardData GetCardDataByNumberOrId(string cardId = null, string cardNumber = null)
        {
            var response = string.Empty;
            try
            {
                // This initial URI is replaced below before sending, so the log line shows it
                // without the query.
                using (var request = new HttpRequestMessage(HttpMethod.Get, _endpoint+"/bonus"))
                {
                    PluginContext.Log.Info("Request to Food-x [GET]: " + _endpoint + "/bonus");
                    request.Headers.Add("Authorization", _token);

                    if (cardId != null)
                    {
                        // new Uri(string) needs an absolute URI, so an endpoint that is not
                        // absolute throws here and ends in the catch below.
                        request.RequestUri = new Uri(_endpoint + "/bonus?card_id=" + cardId);
                    }
                    else
                    {
                        request.RequestUri = new Uri(_endpoint + "/bonus?card_number=" + cardNumber);
                    }
                    var httpResponse = _httpClient.SendAsync(request).Result;
                    response = httpResponse.Content.ReadAsStringAsync().Result;

                    PluginContext.Log.Info($"Response from Food-x [{httpResponse.StatusCode}]- {response}");
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        if (response.Contains("<!DOCTYPE html>"))
                        {
                            PluginContext.Operations.AddErrorMessage("Проверьте корректность url в конфигурационном файле", "Food-x Plugin", TimeSpan.FromSeconds(15));
                            throw new Exception($"{httpResponse.StatusCode} {httpResponse.Content}");
                        }
                        else
                        {
                            return null;
                        }
                    }
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        PluginContext.Operations.AddErrorMessage("Проверьте корректность токена в конфигурационном файле", "Food-x Plugin", TimeSpan.FromSeconds(15));
                    }
                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        throw new Exception($"{httpResponse.StatusCode} {httpResponse.Content}");
                    }
                }
            }
            catch (Exception e)
            {
                // Again the catch falls through to deserialization instead of returning.
                ErrorHandler(e);
                PluginContext.Log.Error($"[ApiClient] Got error while getting user's card data request\n {e}");
            }

            return JsonConvert.DeserializeObject<CardData>(response);
        }

        /// <summary>
        /// Recurses down the InnerException chain. It shows the internet-connection hint at the
        /// first inner exception whose message contains one of the two localized texts for
        /// name-resolution or connect failures. The outermost exception's own message is never
        /// checked, and any other wording shows nothing.
        /// </summary>
        public static void ErrorHandler(Exception ex)
        {
            if (ex.InnerException != null)
            {
                if (ex.InnerException.Message.Contains("Невозможно разрешить удаленное имя") || ex.InnerException.Message.Contains("Невозможно соединиться с удаленным сервером"))
                {
                    PluginContext.Operations.AddErrorMessage("Проверьте подключение к интернету", "Food-x Plugin", TimeSpan.FromSeconds(15));
                }
                else
                {
                    ErrorHandler(ex.InnerException);
                }
            }
        }

        public void Dispose()
        {
            // Disposing the HttpClient also disposes the handler passed to its constructor.
            _httpClient?.Dispose();
        }
    }
}
