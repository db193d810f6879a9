/*
 * Wraps a JSON-over-HTTP POS loyalty service behind blocking methods. One HttpClient built from
 * the configured base URL is shared by all calls. The constructor fetches an access token unless
 * the coupon-only or coupon-from-transport settings are on, and that token is sent in an
 * AccessToken default header with each POST. Every public operation goes through the private
 * Request. Request serializes the body, logs when full logging is on, retries once with a fresh
 * token after a 401, and turns exceptions into a BadRequest pair carrying the innermost message.
 * GetUserInfo, UpdateOrder and GetPayments throw with the server's fault reason and message on any
 * non-OK status.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using ObriRel.Front.IIkoCard5.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Common;

using System.Threading.Tasks;

namespace ObriRel.Front.IIkoCard5
{
    public class POSApiClient : IDisposable
    {
        /// <summary>
        /// Read once per instance from settings. When true, settings, requests and responses are
        /// written to the plugin log.
        /// </summary>
        private readonly bool _logging = Properties.Settings.Default.FullLogging;
        private readonly string _baseUrl = Properties.Settings.Default.PosUrl;
        /// <summary>
        /// Sent as the AccessToken header on every POST. GetToken empties it first, so a failed
        /// fetch leaves no old token behind.
        /// </summary>
        private string _token;
        /// <summary>
        /// SetTimeOut replaces this instance, so anything set on the old client, including the
        /// AccessToken header, does not carry over. The next POST adds the header again.
        /// </summary>
        private HttpClient _webClient;

        public POSApiClient()
        {
            if (_logging)
            {
                // The password is masked in this line, while the user name and timeout are written
                // as stored.
                PluginContext.Log.Info($" === Settings [POS] ===\nURL: {_baseUrl}\nPosUserName: {Properties.Settings.Default.PosUserName}\nPosPassword: ***\nTimeOut: {Properties.Settings.Default.RequestTimOut}");
            }
            _webClient = new HttpClient { BaseAddress = new Uri(_baseUrl) };
            // With coupons only, or with coupon info taken from the transport API, no token is
            // fetched here. GetToken then runs only from the 401 path inside Request.
            if (!Properties.Settings.Default.IsOnlyCoupons && !Properties.Settings.Default.GetCouponInfoFromTRN)
            {
                // Blocks on the token call and throws when it does not return OK, so construction
                // itself fails.
                GetToken();
            }
        }

        public void SetTimeOut()
        {
            // The setting is in milliseconds, so 5000 gives 5000 × 10000 ticks = 5 seconds. The
            // client made in the constructor keeps HttpClient's default timeout.
            _webClient = new HttpClient { BaseAddress = new Uri(_baseUrl), Timeout = new TimeSpan(Properties.Settings.Default.RequestTimOut * TimeSpan.TicksPerMillisecond) };
            PluginContext.Log.Info($"[POS API CLIENT] Requests timeout changed to {_webClient.Timeout}");
        }

        /// <summary>
        /// Returns the status code with the raw body text. Exceptions raised inside, including the
        /// credential one, do not escape; they come back as a BadRequest pair.
        /// </summary>
        private async Task<KeyValuePair<HttpStatusCode, string>> Request<T>(string url, T requestObject)
        {
            try
            {
                var json = JsonConvert.SerializeObject(requestObject);
                if (_logging)
                {
                    // The token URL's query string carries the user name and password, so only its
                    // path is logged.
                    var logUrl = url.Contains("getAccessToken") ? url.Split('?')[0] : url;
                    PluginContext.Log.Info($"<- <- Request to POS[{logUrl}]" + (string.IsNullOrEmpty(json) ? "" : $":\n{json}"));
                }

                HttpResponseMessage response;
                // The token endpoint is the only GET, and its request object is not sent. Every
                // other URL is POSTed as JSON with the token header.
                if (!url.Contains("getAccessToken"))
                {
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    // Default headers are shared by the whole client and Add appends values, so
                    // the old token is removed before the current one is added.
                    if (_webClient.DefaultRequestHeaders.Contains("AccessToken"))
                        _webClient.DefaultRequestHeaders.Remove("AccessToken");

                    _webClient.DefaultRequestHeaders.Add("AccessToken", _token);
                    response = await _webClient.PostAsync(url, content).ConfigureAwait(false);
                }
                else
                {
                    response = await _webClient.GetAsync(url).ConfigureAwait(false);
                }

                // The body is read for every status, because callers deserialize error details
                // from it.
                var responseText = await response.Content.ReadAsStringAsync();
                if (_logging)
                {
                    PluginContext.Log.Info($" -> -> Resp from POS [{response.StatusCode}]:\n" + responseText);
                }

                // A 401 whose body names a wrong user name or password is fatal and is rethrown.
                // Any other 401 fetches a fresh token and repeats the same request once. A 401 from
                // the token endpoint itself is returned as it is.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    if (responseText.Contains($"Wrong user name [{Properties.Settings.Default.PosUserName}] or password"))
                    {
                        // This throw is caught by the general handler below, so Request returns
                        // BadRequest with this text as the message.
                        throw new Exception($"Wrong user name [{Properties.Settings.Default.PosUserName}] or password.");
                    }
                    else if (!url.Contains("getAccessToken"))
                    {
                        // GetToken calls Request with the token URL, which never enters this
                        // branch, so the retry happens at most once. A failed token fetch throws
                        // here and ends in the general handler as BadRequest.
                        GetToken();
                        _webClient.DefaultRequestHeaders.Remove("AccessToken");
                        _webClient.DefaultRequestHeaders.Add("AccessToken", _token);
                        // A new StringContent is built because the first one was already used by
                        // the first send.
                        response = await _webClient.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).ConfigureAwait(false);
                        responseText = await response.Content.ReadAsStringAsync();
                        if (_logging)
                        {
                            PluginContext.Log.Info($" -> -> Resp from POS [{response.StatusCode}]:\n" + responseText);
                        }
                    }
                }

                // After a retry this is the second response's status, which can again be 401.
                return new KeyValuePair<HttpStatusCode, string>(response.StatusCode, responseText);
            }
            catch (HttpRequestException httpEx)
            {
                PluginContext.Log.Info($"[HttpRequestException]: {httpEx}");
                // BadRequest here stands for any call that did not complete, not only a 400 from
                // the server.
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(httpEx));
            }
            catch (WebException webEx)
            {
                PluginContext.Log.Info($"[WebException]: {webEx}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(webEx));
            }
            catch (Exception ex)
            {
                PluginContext.Log.Info($"[Exception]: {ex}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(ex));
            }
        }

        private static string GetInnerException(Exception ex)
        {
            // Walks InnerException to the deepest one. For example, a request exception wrapping a
            // socket error yields the socket error's message.
            return ex.InnerException != null ? GetInnerException(ex.InnerException) : ex.Message;
        }

        private void GetToken()
        {
            if (_logging)
                PluginContext.Log.Info("GetToken method.");
            _token = string.Empty;
            // A null name or password becomes an empty string before URL-escaping. The empty
            // object is never serialized into a body, because Request issues a GET for this URL.
            var data = Request($"/api/v1/getAccessToken?userName={Uri.EscapeDataString(Properties.Settings.Default.PosUserName ?? string.Empty)}&password={Uri.EscapeDataString(Properties.Settings.Default.PosPassword ?? string.Empty)}", new object()).Result;
            if (data.Key == HttpStatusCode.OK)
            {
                // The token arrives as a JSON string literal, so its quotes are stripped; for
                // example, "abc" becomes abc.
                _token = data.Value.Replace("\"", "");
            }
            else
            {
                throw new Exception("An error occurred while trying to get a token.");
            }
        }

        public PosUpdateOrderResponse GetUserInfo(string phone)
        {
            if (_logging)
                PluginContext.Log.Info("Update method.");
            // Looks up the guest's wallets by phone, and the reply is read with the same response
            // type as UpdateOrder.
            var data = Request("/api/v2/guests/userWallets", new PosUserInfoRequest(phone)).Result;
            if (data.Key == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<PosUpdateOrderResponse>(data.Value);
            }
            else
            {
                // When Request turned an exception into BadRequest, the body is that exception's
                // message, not an error JSON object.
                var error = JsonConvert.DeserializeObject<PosErrorResponse>(data.Value);
                throw new Exception($"[{error.FaultReason}] {error.ErrorMessage}");
            }
        }

        public PosUpdateOrderResponse UpdateOrder(IOrder order, string coupone = null, List<Guid> activatedManualConditions = null)
        {
            if (_logging)
                PluginContext.Log.Info("Update method.");
            // Only the order id, open time, optional coupon and manually activated condition ids
            // are sent, not the order's items.
            var data = Request("/api/v2/update", new PosUpdateOrderRequest(order.Id, order.OpenTime, coupone, activatedManualConditions)).Result;
            if (data.Key == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<PosUpdateOrderResponse>(data.Value);
            }
            else
            {
                var error = JsonConvert.DeserializeObject<PosErrorResponse>(data.Value);
                throw new Exception($"[{error.FaultReason}] {error.ErrorMessage}");
            }
        }

        public PosCalculateResponse GetPayments(Guid orderId, Guid paymentMarketingCampaignId)
        {
            if (_logging)
                PluginContext.Log.Info("GetPayments method.");
            // Asks for payments of one order under one payment campaign.
            var data = Request("/api/v2/getPayments", new PosCalculateRequest(orderId, paymentMarketingCampaignId)).Result;
            if (data.Key == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<PosCalculateResponse>(data.Value);
            }
            else
            {
                var error = JsonConvert.DeserializeObject<PosErrorResponse>(data.Value);
                throw new Exception($"[{error.FaultReason}] {error.ErrorMessage}");
            }
        }

        public void CreateClient(string name, string phone)
        {
            if (_logging)
                PluginContext.Log.Info("CreateClient method.");
            // Registers a guest by phone and name, and blocks until the call completes.
            var data = Request("/api/v2/guests/registerGuest", new CreateCustomerPosRequest(phone, name)).Result;

        }

        public void Dispose()
        {
            _webClient?.Dispose();
        }
    }
}
