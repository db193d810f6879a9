/*
 * Sends JSON requests through the injected HttpClient and turns the replies back into objects with
 * the injected serializer options. PostAsync and GetAsync only build and log the request.
 * SendAsync sends it, reads the whole body and logs the status and body. It then either throws
 * ApiRequestException or deserializes the body; a blank body yields default(TResponse), which is
 * null for reference types.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using ObriRel.WebArrivals.Core;
using ObriRel.WebArrivals.Interfaces;
using Resto.Front.Api;

namespace ObriRel.WebArrivals.Services
{
    /// <summary>
    /// Typed client of the WebArrivals service: JSON in and out with the registered options;
    /// transport errors and error statuses throw ApiRequestException.
    /// </summary>
    public class ApiClient : IApiClient
    {
        private readonly HttpClient _httpClient;
        private readonly ILog _log;
        private readonly JsonSerializerOptions _jsonOptions;

        public ApiClient(HttpClient httpClient, ILog log, JsonSerializerOptions jsonOptions)
        {
            _httpClient = httpClient;
            _log = log;
            _jsonOptions = jsonOptions;
        }

        public Task<TResponse> PostAsync<TRequest, TResponse>(string endpoint, TRequest data)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
            // A null body (the load choice) is sent without content.
            if (data != null)
            {
                // The body is serialized once; the same text is logged, shortened by
                // JsonLogHelper, and sent.
                var json = JsonSerializer.Serialize(data, _jsonOptions);
                _log.Info($"POST {endpoint} {JsonLogHelper.SerializeWithTruncatedFields(json)}");
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            else
            {
                _log.Info($"POST {endpoint}");
            }

            return SendAsync<TResponse>(request);
        }

        public Task<TResponse> GetAsync<TResponse>(string endpoint)
        {
            _log.Info($"GET {endpoint}");
            return SendAsync<TResponse>(new HttpRequestMessage(HttpMethod.Get, endpoint));
        }

        private async Task<TResponse> SendAsync<TResponse>(HttpRequestMessage request)
        {
            string body;
            HttpResponseMessage response;
            try
            {
                // The request is disposed once the body is read; its Method and RequestUri are
                // still read afterwards to build the messages.
                using (request)
                {
                    response = await _httpClient.SendAsync(request).ConfigureAwait(false);
                    body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                // Only HttpRequestException and TaskCanceledException, which HttpClient raises on
                // a timeout, are wrapped; any other exception leaves unwrapped.
                throw new ApiRequestException($"{request.Method} {request.RequestUri} failed: {ex.Message}", ex);
            }

            _log.Info($"{request.Method} {request.RequestUri}: {(int)response.StatusCode} {body}");

            // The body is logged before this check, so the service's error text is in the log
            // while the exception holds only the code and reason phrase.
            if (!response.IsSuccessStatusCode)
                throw new ApiRequestException($"{request.Method} {request.RequestUri} answered {(int)response.StatusCode} {response.ReasonPhrase}", null);

            return string.IsNullOrWhiteSpace(body) ? default : JsonSerializer.Deserialize<TResponse>(body, _jsonOptions);
        }
    }
}
