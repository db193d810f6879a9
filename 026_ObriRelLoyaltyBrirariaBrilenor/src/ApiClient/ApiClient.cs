/*
 * Wraps an HttpClient as a JSON client for a loyalty service. GetAsync and PostAsync first attach
 * an access token as a "Token" default header, unless skipAuth is set, then log and send the call.
 * Both throw on a non-success status and otherwise turn the response body into the requested type.
 * The token is fetched once by GetTokenAsync, which posts TokenRequest credentials to the
 * AuthenticateIIKO path and reads the "Token" response header. The token is then cached in _token.
 * The two calls fail differently: PostAsync logs and returns default(TResponse), while GetAsync
 * logs and rethrows.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ObriRel.Loyalty.Briraria.Brilenor.ApiClient.Dtos;
using ObriRel.Loyalty.Briraria.Brilenor.Core;
using ObriRel.Loyalty.Briraria.Brilenor.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace ObriRel.Loyalty.Briraria.Brilenor.ApiClient
{
    public interface IApiClient
    {
        Task<TResponse> GetAsync<TResponse>(string url, bool skipAuth = false);
        Task<TResponse> PostAsync<TRequest, TResponse>(string url, TRequest data, bool skipAuth = false);
    }

    public class ApiClient : IApiClient
    {
        private readonly HttpClient _httpClient;
        private readonly IPluginLogger _logger;
        /// <summary>
        /// Cached token; once set it is reused for every later call, and nothing in this class
        /// clears it.
        /// </summary>
        private string _token;

        public ApiClient(HttpClient httpClient, IPluginLogger logger)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _logger = logger;
        }

        public async Task<TResponse> PostAsync<TRequest, TResponse>(string url, TRequest data, bool skipAuth = false)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(url))
                {
                    throw new ArgumentNullException(nameof(url));
                }

                if (!skipAuth)
                {
                    var token = await this.GetTokenAsync();
                    // Removing before adding keeps a single header value instead of appending one
                    // more value per request on the shared client.
                    _httpClient.DefaultRequestHeaders.Remove("Token");
                    _httpClient.DefaultRequestHeaders.Add("Token", token);
                }

                var jsonRequest = JsonConvert.SerializeObject(data);
                _logger.Info($"POST Request to URL: {_httpClient.BaseAddress}{url}\nRequest Body: {jsonRequest}");

                var content = new StringContent(jsonRequest, Encoding.UTF8, "application/json");
                var response = await _httpClient.PostAsync(url, content);

                _logger.Info($"Received response with status code: {response.StatusCode}");
                // The body is read before the status check so that error responses are logged too.
                var responseBody = await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrWhiteSpace(responseBody))
                {
                    _logger.Info("Response Body: " + responseBody);
                }

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error($"Request failed. Status Code: {response.StatusCode}, Reason: {response.ReasonPhrase}");
                    throw new HttpRequestException($"Error while execute request: {response.StatusCode}, reason: {response.ReasonPhrase}");
                }

                return JsonConvert.DeserializeObject<TResponse>(responseBody);
            }
            catch (Exception ex)
            {
                // Every failure ends here, including a blank url, a non-success status and a
                // rethrown token error, so callers get default(TResponse), which is null for
                // reference types, rather than an exception.
                _logger.Error("Got unexpected error in PostAsync", ex);
                return default(TResponse); 
            }
        }

        public async Task<TResponse> GetAsync<TResponse>(string url, bool skipAuth = false)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(url))
                {
                    throw new ArgumentNullException(nameof(url));
                }

                if (!skipAuth)
                {
                    var token = await this.GetTokenAsync();
                    _httpClient.DefaultRequestHeaders.Remove("Token");
                    _httpClient.DefaultRequestHeaders.Add("Token", token);
                }

                _logger.Info($"GET Request to URL: {_httpClient.BaseAddress}{url}");
                var response = await _httpClient.GetAsync(url);

                _logger.Info($"Received response with status code: {response.StatusCode}");
                var responseBody = await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrWhiteSpace(responseBody))
                {
                    _logger.Info("Response Body: " + responseBody);
                }

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error($"Request failed. Status Code: {response.StatusCode}, Reason: {response.ReasonPhrase}");
                    throw new HttpRequestException($"Error while executing request: {response.StatusCode}, reason: {response.ReasonPhrase}");
                }

                return JsonConvert.DeserializeObject<TResponse>(responseBody);
            }
            catch (Exception ex)
            {
                _logger.Error("Got unexpected error in GetAsync", ex);
                // Unlike PostAsync, the exception reaches the caller after logging.
                throw;
            }
        }

        private async Task<string> GetTokenAsync()
        {
            // An empty or null cache means no token has been stored yet, so only the first
            // successful call reaches the server.
            if (!string.IsNullOrEmpty(_token))
            {
                return _token;
            }

            try
            {
                var tokenRequest = new TokenRequest();
                var jsonContent = JsonConvert.SerializeObject(tokenRequest);
                var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");

                var response = await _httpClient.PostAsync("AuthenticateIIKO", content);
                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error($"Failed to retrieve token. Status Code: {response.StatusCode}, Reason: {response.ReasonPhrase}");
                    throw new AuthorizationException($"Failed to retrieve token. Status Code: {response.StatusCode}");
                }

                _logger.Info($"Received token response with status code: {response.StatusCode}");

                if (response.Headers.TryGetValues("Token", out var tokenValues))
                {
                    // A header with several values becomes one comma-joined string, for example
                    // "a" and "b" give "a,b".
                    _token = string.Join(",", tokenValues);
                    _logger.Info("Token successfully retrieved from headers.");
                }
                else
                {
                    // This is caught by the general handler below and rethrown, so GetAsync
                    // surfaces it and PostAsync turns it into a default result.
                    throw new InvalidOperationException("Response doesn't contain the 'Token' header.");
                }
            }
            catch (AuthorizationException)
            {
                // A rejected token request is not rethrown: the message is shown in the front UI
                // and the method falls through to return _token, which is still null or empty
                // here.
                PluginContext.Operations.AddErrorMessage(Resources.TokenRetrievalError, "Tseh85LoyaltyPlugin");
                _logger.Error("Error while retrieving token, plugin can work incorrectly.");
            }
            catch (Exception ex)
            {
                _logger.Error("Error while retrieving token in GetTokenAsync", ex);
                throw;
            }

            return _token;
        }
    }

    /// <summary>
    /// Kept separate from other exceptions so GetTokenAsync can treat a non-success token response
    /// differently from transport or header errors.
    /// </summary>
    public class AuthorizationException : Exception
    {
        public AuthorizationException(string message) : base(message)
        {
        }
    }
}
