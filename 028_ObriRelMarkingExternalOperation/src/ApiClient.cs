/*
 * Wraps one HttpClient set up from plugin settings with a base URL, identifying headers and a
 * one-minute timeout, and offers a generic GET that logs the whole exchange and turns the JSON
 * body into the requested type. A non-success status is parsed as an error body and raised as
 * ApiResponseException. Any other failure during the request is also rewrapped as
 * ApiResponseException, so callers handle only that one type. The plugin's config service must
 * already exist when the client is built, because the constructor reads the base URL and key from
 * it. The endpoint constants are relative paths resolved against that base URL.
 */
using ObriRel.MarkingExternalOperation.ApiClientLogic;
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Resto.Front.Api;
using ObriRel.MarkingExternalOperation.Configuration;

namespace ObriRel.MarkingExternalOperation
{
    public class ApiClient : IDisposable
    {
        /// <summary>
        /// Created once per instance, reused for every request and released in Dispose.
        /// </summary>
        private HttpClient _httpClient;

        public ApiClient()
        {
            ConstructClient();
        }

        private void ConstructClient()
        {
            try
            {
                var httpClientHandler = new HttpClientHandler();
                _httpClient = new HttpClient(httpClientHandler);

                // Relative endpoints such as "dishes/beer/bottled" are resolved against this base
                // by standard URI rules, so a base path without a trailing slash loses its last
                // segment.
                _httpClient.BaseAddress =
                    new Uri(MarkingExternalOperationsPlugin.PluginConfigService.Get<string>(s => s.DxBxBaseUrl));
                // Default headers go out with every request sent through this client.
                _httpClient.DefaultRequestHeaders.Add("X-Dxbx-Api-Key", MarkingExternalOperationsPlugin.PluginConfigService.Get<string>(s => s.DxBxApiKey));
                _httpClient.DefaultRequestHeaders.Add("X-Dxbx-System-Code", "IIKO");
                _httpClient.DefaultRequestHeaders.Add("X-Dxbx-System-Version",
                    PluginContext.Integration.GetApplicationVersion());
                _httpClient.DefaultRequestHeaders.Add("X-Dxbx-App-Name", "MarkingExternalOperationsPlugin");
                _httpClient.DefaultRequestHeaders.Add("X-Dxbx-App-Version",
                    Assembly.GetExecutingAssembly().GetName().Version.ToString());
                // The host terminal id tells the server which front terminal made the call.
                _httpClient.DefaultRequestHeaders.Add("X-Dxbx-Device-Name",
                    PluginContext.Operations.GetHostTerminal().Id.ToString());
                // Covers the whole request; a timeout surfaces as a cancellation exception, which
                // GetRequestAsync rewraps.
                _httpClient.Timeout = TimeSpan.FromMinutes(1);
            }
            catch (Exception e)
            {
                // Logged and rethrown, so a failed setup propagates out of the constructor to
                // whoever creates the client.
                PluginContext.Log.Error($"Got {e.GetType().Name} in {nameof(ConstructClient)}", e);
                throw;
            }
        }

        /// <summary>
        /// Отправляет GET запрос в ДиджитализацияБокса
        /// </summary>
        /// <typeparam name="TResponse">Тип модели ответа</typeparam>
        /// <param name="endpoint">Конечная точка HTTP API</param>
        /// <param name="source">Источник запроса, используется при логировании для отладки</param>
        public async Task<TResponse> GetRequestAsync<TResponse>(string endpoint, string source)
        {
            try
            {
                PluginContext.Log.Info($"==> GET REQUEST FROM SOURCE: [{source}] TO URL: {endpoint}");

                using (var request = new HttpRequestMessage(HttpMethod.Get, endpoint))
                {
                    // The response is disposed only after ProcessResponseAsync has read its body.
                    using (var httpResponse = await _httpClient.SendAsync(request))
                    {
                        var response = await ProcessResponseAsync<TResponse>(httpResponse, source);
                        return response;
                    }
                }
            }
            catch (Exception e) when (!(e is ApiResponseException))
            {
                // The filter lets an ApiResponseException from ProcessResponseAsync pass through
                // unchanged. Network errors, timeouts and JSON errors are logged and rewrapped,
                // keeping only their message and not the inner exception.
                PluginContext.Log.Error("Got exception in GetRequestAsync", e);
                throw new ApiResponseException($"Unexpected error while sending request {e.Message}");
            }
        }

        /// <summary>
        /// Reads the body as a string first so it is logged in full whatever the status, then picks
        /// the parse target by status. For example, a 200 deserializes into TResponse, while a 401
        /// with an error body becomes UnsuccessfulResponse, whose code and message go into the
        /// exception text.
        /// </summary>
        private static async Task<TResponse> ProcessResponseAsync<TResponse>(HttpResponseMessage httpResponse,
            string source)
        {
            var jsonResponse = await httpResponse.Content.ReadAsStringAsync();

            PluginContext.Log.Info(
                $"<== RESPONSE FROM SOURCE: [{source}]: STATUS CODE {httpResponse.StatusCode} REASON: {httpResponse.ReasonPhrase}");
            PluginContext.Log.Info($"=== JSON RESPONSE === ");
            PluginContext.Log.Info(jsonResponse);
            PluginContext.Log.Info($"=== END OF RESPONSE ==== ");

            if (httpResponse.IsSuccessStatusCode)
            {
                // A body of JSON null or an empty string yields null for reference types such as
                // lists, which callers check for.
                return JsonConvert.DeserializeObject<TResponse>(jsonResponse);
            }
            else
            {
                var unsuccessfulResponse = JsonConvert.DeserializeObject<UnsuccessfulResponse>(jsonResponse);
                throw new ApiResponseException(
                    $"Не удалось получить успешный ответ от сервера DocsInBox!{Environment.NewLine}" +
                    $"Http status code:{httpResponse.StatusCode}{Environment.NewLine}" +
                    $"Error code:{unsuccessfulResponse.Code}{Environment.NewLine}" +
                    $"Message:{unsuccessfulResponse.Message}{Environment.NewLine}");
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);

            _httpClient?.Dispose();
        }
    }

    /// <summary>
    /// Relative paths for GetRequestAsync; ItemsWithGtin carries its own query string, which
    /// survives base-address resolution.
    /// </summary>
    public class ApiEndponints
    {
        public const string BottleBeer = "dishes/beer/bottled";
        public const string DraftBeer = "dishes/beer/draft";
        public const string ItemsWithGtin = "dishes?includeWithoutGtin=false";
    }
}
