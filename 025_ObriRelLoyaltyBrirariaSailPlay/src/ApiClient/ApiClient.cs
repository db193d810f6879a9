/*
 * Wraps a shared HttpClient to call the loyalty service with form-encoded POSTs, plain GETs and a
 * cached login token. Each method takes a relative URI, which is resolved against the client's
 * BaseAddress, and logs the URL, status and full response body. The methods handle errors
 * differently. PostAsync logs any failure and returns default(TResponse). GetAsync logs the
 * failure and rethrows it. GetTokenAsync, when the login is rejected, shows an error on the
 * terminal and shuts the plugin down.
 */
using ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs;
using ObriRel.Loyalty.Briraria.SailPlay.Exceptions;
using ObriRel.Loyalty.Briraria.SailPlay.Interfaces;
using ObriRel.Loyalty.Briraria.SailPlay.Properties;
using ObriRel.Loyalty.Briraria.SailPlay.Statics;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient
{
    public class ApiClient : IApiClient
    {
        /// <summary>
        /// Injected and never disposed here; every request goes through it, and "login/" and every
        /// uri argument are relative to its BaseAddress.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly IPluginLogger _logger;
        /// <summary>
        /// Filled by GetTokenAsync and reused while its Status is "ok"; nothing in this class
        /// clears it.
        /// </summary>
        private TokenResponse _token;

        public ApiClient(HttpClient httpClient, IPluginLogger logger)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _logger = logger;
        }

        /// <summary>
        /// Выполняет POST-запрос к указанному URL.
        /// </summary>
        /// <typeparam name="TRequest">Тип данных запроса.</typeparam>
        /// <typeparam name="TResponse">Тип данных ответа.</typeparam>
        /// <param name="uri">URL для отправки запроса.</param>
        /// <param name="data">Данные запроса.</param>
        /// <returns>Возвращает данные ответа.</returns>
        public async Task<TResponse> PostAsync<TRequest, TResponse>(string uri, TRequest data, bool skipAuth = false)
        {
            // Every failure in this block, including the uri check and a non-success status, is
            // caught below and becomes a default(TResponse) return, so callers see null for
            // reference types instead of an exception.
            try
            {
                if (string.IsNullOrWhiteSpace(uri))
                {
                    throw new ArgumentNullException(nameof(uri));
                }

                // This JSON string is used only for the length logged below; the body actually
                // sent is the form content built from the same object.
                var requestContent = JsonConvert.SerializeObject(data);
                _logger.Info($"POST Request to URL: {_httpClient.BaseAddress}{uri}");
                // Only the size of the serialized request body is logged, not its contents.
                _logger.Info($"Request Body length: {requestContent.Length}");
                // RequestHelper.GetProperties round-trips data through JSON into a string
                // dictionary, so each top-level JSON property becomes one form field; nested data
                // therefore has to be held as a JSON string, as CalculateLightRequest.Cart is.
                var content = new FormUrlEncodedContent(RequestHelper.GetProperties(data));

                using (var httpRequest = new HttpRequestMessage(HttpMethod.Post, uri))
                {

                    httpRequest.Headers.Add("accept", "application/json");

                    httpRequest.Content = content;

                    var response = await _httpClient.SendAsync(httpRequest);

                    _logger.Info($"Received response with status code: {response.StatusCode}");

                    // The body is read before the status check so that error responses are logged
                    // too.
                    var responseContent = await response.Content.ReadAsStringAsync();

                    if (!string.IsNullOrWhiteSpace(responseContent))
                    {
                        _logger.Info("Response Body: " + responseContent);
                    }

                    if (!response.IsSuccessStatusCode)
                    {
                        _logger.Error($"Request failed. Status Code: {response.StatusCode}, Reason: {response.ReasonPhrase}");
                        throw new HttpRequestException($"Error while execute request: {response.StatusCode}, reason: {response.ReasonPhrase}");
                    }

                    return JsonConvert.DeserializeObject<TResponse>(responseContent);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Got unexpected error in PostAsync", ex);
                // The exception stops here and is not passed on to the caller.
                return default;
            }
        }

        /// <summary>
        /// Выполняет GET-запрос к указанному URL.
        /// </summary>
        /// <typeparam name="TResponse">Тип данных ответа.</typeparam>
        /// <param name="url">URL для отправки запроса.</param>
        /// <returns>Возвращает данные ответа.</returns>
        public async Task<TResponse> GetAsync<TResponse>(string url, bool skipAuth = false)
        {
            // Unlike PostAsync, failures here are logged and then rethrown to the caller.
            try
            {
                if (string.IsNullOrWhiteSpace(url))
                {
                    throw new ArgumentNullException(nameof(url));
                }

                _logger.Info($"GET Request to URL: {_httpClient.BaseAddress}{url}");

                var response = await _httpClient.GetAsync(url);

                _logger.Info($"Received response with status code: {response.StatusCode}");

                var responseContent = await response.Content.ReadAsStringAsync();

                if (!string.IsNullOrWhiteSpace(responseContent))
                {
                    _logger.Info("Response Body: " + responseContent);
                }

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error($"Request failed. Status Code: {response.StatusCode}, Reason: {response.ReasonPhrase}");
                    throw new HttpRequestException($"Error while executing request: {response.StatusCode}, reason: {response.ReasonPhrase}");
                }

                return JsonConvert.DeserializeObject<TResponse>(responseContent);
            }
            catch (Exception ex)
            {
                _logger.Error("Got unexpected error in GetAsync", ex);
                throw;
            }
        }

        /// <summary>
        /// Получает токен авторизации.
        /// </summary>
        /// <returns>Возвращает токен авторизации.</returns>
        public async Task<TokenResponse> GetTokenAsync()
        {
            try
            {
                // On a cache hit, a token whose Status is "ok" is returned without a network call;
                // any other status causes a fresh login.
                if (_token != null && _token.Status.Equals("ok"))
                    return _token;
                // Login is a form POST of a default TokenRequest, flattened the same way PostAsync
                // flattens its data.
                var content = new FormUrlEncodedContent(RequestHelper.GetProperties(new TokenRequest()));

                using (var httpRequest = new HttpRequestMessage(HttpMethod.Post, "login/"))
                {
                    httpRequest.Headers.Add("accept", "application/json");

                    httpRequest.Content = content;

                    var response = await _httpClient.SendAsync(httpRequest);

                    if (!response.IsSuccessStatusCode)
                    {
                        _logger.Error($"Failed to retrieve token. Status Code: {response.StatusCode}, Reason: {response.ReasonPhrase}");
                        // Thrown inside the try so that the AuthorizationException handler below
                        // performs the shutdown.
                        throw new AuthorizationException($"Failed to retrieve token. Status Code: {response.StatusCode}");
                    }

                    _logger.Info($"Received token response with status code: {response.StatusCode}");

                    var responseContent = await response.Content.ReadAsStringAsync();
                    if (string.IsNullOrEmpty(responseContent))
                    {
                        throw new InvalidOperationException("Failed to get authorization data from response.");
                    }
                    _logger.Info("Response received.");
                    // A body that deserializes to null becomes an exception, which the general
                    // handler logs and rethrows, so the cache is only overwritten by a non-null
                    // response.
                    var tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(responseContent) ?? throw new NullReferenceException("Failed to read authorization data."); ;
                    _token = tokenResponse;
                    _logger.Info("Token successfully retrieved.");
                    return _token;
                }
            }
            catch (AuthorizationException)
            {
                // On a rejected login the resource error text is shown, the plugin is shut down,
                // and the previous cached token is returned, which may be null.
                PluginContext.Operations.AddErrorMessage(Resources.TokenRetrievalError, "SailPlayLoyaltyPlugin");
                PluginContext.Shutdown("Error while retrieving token, plugin is shutting down.");
                return _token;
            }
            catch (Exception ex)
            {
                // Other failures, such as an empty body, are logged and passed on unchanged.
                _logger.Error("Error while retrieving token in GetTokenAsync", ex);
                throw;
            }
        }
    }
}
