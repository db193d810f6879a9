/*
 * Talks to the POS server over HTTP. GetToken fetches an access token and keeps it as the default
 * AccessToken header, and GetUserInfo posts a guest lookup that needs that header. PingForToken
 * only checks that the login is accepted. Every call goes through Request, which sends token calls
 * as GET and the rest as JSON POST and logs both directions when full logging is on. Request turns
 * transport errors into a BadRequest result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Resto.Front.Api;
using ObriRel.BizLoyalty.DTOs;
using System.Net;
using Newtonsoft.Json;

namespace ObriRel.BizLoyalty
{
    public class POSApiClient : IDisposable
    {
        /// <summary>
        /// Its default headers hold the token and apply to every request sent through it.
        /// </summary>
        private HttpClient _httpClient;
        private string _token;
        private string _baseUrl = Properties.Settings.Default.PosUrl;
        private string _login = Properties.Settings.Default.PosName;
        private string _password = Properties.Settings.Default.PosPassword;
        private bool _logging = Properties.Settings.Default.FullLogging;

        public POSApiClient()
        {
            _httpClient = new HttpClient
            {
                BaseAddress = new Uri(_baseUrl),
                Timeout = TimeSpan.FromMinutes(Properties.Settings.Default.RequestTimeOut)
            };
        }

        /// <summary>
        /// Получить данные пользователя
        /// </summary>
        /// <param name="identifier">identifier Номер карты или телефон</param>
        /// <returns></returns>
        public async Task<UserWalletsResponse> GetUserInfo(string identifier)
        {
            if (_logging)
            {
                PluginContext.Log.Info("GetUserInfo method.");
            }
            // AccessToken is the only default header this class adds, so an empty set means no
            // token is stored, including after a failed GetToken.
            if (!_httpClient.DefaultRequestHeaders.Any()) //not authenticated
            {
                GetToken();
            }
            var response = await Request("/api/v2/guests/userWallets", new UserWalletsRequest(identifier));
            if (response.Key == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<UserWalletsResponse>(response.Value);
            }
            // Any non-OK status lands here, including the BadRequest that Request returns for
            // network errors. A JSON body becomes an exception carrying message or errorMessage,
            // and because that exception is not a JsonException it passes the catch. A non-JSON
            // body is thrown as-is.
            try
            {
                var error = JsonConvert.DeserializeObject<PosErrorResponse>(response.Value);
                throw new Exception(error.Message ?? error.ErrorMessage ?? "");
            }
            catch (JsonException)
            {
                throw new Exception(response.Value);
            }
        }

        public void PingForToken()
        {
            if (_logging)
            {
                PluginContext.Log.Info("PingForToken method.");
            }
            // Keeps no token. Request turns a "Wrong user name" body into a BadRequest result
            // rather than throwing, so the check is repeated here.
            var result = Request($"/api/v1/getAccessToken?userName={Uri.EscapeDataString(_login ?? "")}&password={Uri.EscapeDataString(_password ?? "")}", new { }).Result;
            if (result.Value.Contains("Wrong user name")) throw new Exception(result.Value);
        }

        public void GetToken()
        {
            if (_logging)
            {
                PluginContext.Log.Info("GetToken method.");
            }
            // Removing the old header first means a failed refresh leaves none, so the next
            // GetUserInfo fetches a token again.
            if (_httpClient.DefaultRequestHeaders.Contains("AccessToken"))
            {
                _httpClient.DefaultRequestHeaders.Remove("AccessToken");
            }
            var response = Request($"/api/v1/getAccessToken?userName={Uri.EscapeDataString(_login ?? "")}&password={Uri.EscapeDataString(_password ?? "")}", new {}).Result;
            if (response.Key == HttpStatusCode.OK)
            {
                // The token arrives as a JSON string, so its quotes are stripped: "abc" in the
                // body becomes abc.
                _token = response.Value.Replace("\"", "");
                _httpClient.DefaultRequestHeaders.Add("AccessToken", _token);
            }
            else
            {
                try
                {
                    var error = JsonConvert.DeserializeObject<PosErrorResponse>(response.Value);
                    throw new Exception(error.Message ?? error.ErrorMessage ?? "");
                }
                catch (JsonException)
                {
                    throw new Exception(response.Value);
                }
            }
        }

        private async Task<KeyValuePair<HttpStatusCode, string>> Request<T>(string url, T requestObject)
        {
            try
            {
                // Token calls pass an empty anonymous object, serialized as {}; it is only logged,
                // since GET sends no body.
                var jsonParams = JsonConvert.SerializeObject(requestObject, Formatting.Indented);

                if (_logging)
                {
                    // The query string carries the login and password, so only the path is logged,
                    // and a successful token reply is logged as ***.
                    var logUrl = url.Contains("getAccessToken") ? url.Split('?')[0] : url;
                    PluginContext.Log.Info($"<- <- Request to POS[{logUrl}]" + (string.IsNullOrEmpty(jsonParams) ? "" : $":\n{jsonParams}"));
                }

                //Выполняем запрос
                HttpResponseMessage response;
                if (!url.Contains("getAccessToken"))
                {
                    HttpContent httpContent = new StringContent(jsonParams, Encoding.UTF8, "application/json");
                    response = await _httpClient.PostAsync(url, httpContent);
                }
                else
                {
                    response = await _httpClient.GetAsync(url);
                }

                var responseResult = await response.Content.ReadAsStringAsync();

                if (_logging)
                {
                    var logResult = url.Contains("getAccessToken") && response.IsSuccessStatusCode ? "***" : responseResult;
                    PluginContext.Log.Info($" -> -> Response from POS [{response.StatusCode}]:\n" + logResult);
                }

                // Caught by the general catch below, so the caller gets BadRequest with the
                // response body as its value.
                if (responseResult.Contains("Wrong user name")) throw new Exception(responseResult);
                // On 401 a new token is fetched, but the current request is not retried. The
                // caller still receives the 401 result. A 401 from the token endpoint itself is
                // returned without fetching a new token.
                if (response.StatusCode == HttpStatusCode.Unauthorized && !url.Contains("getAccessToken")) //refresh token
                {
                    // If GetToken throws here, the general catch replaces the 401 with BadRequest
                    // and the token error text.
                    GetToken();
                }
                return new KeyValuePair<HttpStatusCode, string>(response.StatusCode, responseResult);
            }
            catch (HttpRequestException hre)
            {
                // Only this case shows a message on screen. All failures map to BadRequest, so
                // callers see one status for both a server 400 and a transport failure.
                PluginContext.Operations.AddErrorMessage("POS сервер недоступен. Возможно, проблема с сетью или сервером.", BizLoyaltyPlugin.PluginName, BizLoyaltyPlugin.timeOut);
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(hre));
            }
            catch (WebException we)
            {
                PluginContext.Log.Error($"[WebException]: {we}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(we));
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"[Exception]: {ex}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(ex));
            }
        }

        private static string GetInnerException(Exception ex)
        {
            // Follows InnerException down to the deepest exception and returns its message; an
            // exception with no inner one returns its own message.
            return ex.InnerException != null
                ? GetInnerException(ex.InnerException)
                : ex.Message;
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
