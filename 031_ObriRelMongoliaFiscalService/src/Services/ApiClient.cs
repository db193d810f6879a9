/*
 * Sends fiscal receipts to an HTTP service as JSON and turns the replies into typed results.
 * SendReceiptAsync builds the request through the receipt factory, overlays the receipt type and
 * customer fields held in the cached receipt, and posts it to "rest/receipt". RefundReceiptAsync
 * sends a DELETE to the same endpoint with a return request built from the cached receipt. Both go
 * through RequestAsync, which serializes the body, logs, sends, deserializes the reply and throws
 * on a non-success status. Endpoints are relative, so they resolve against the HttpClient's base
 * address.
 */
using ObriRel.MongoliaFiscalService.DTOs;
using ObriRel.MongoliaFiscalService.Interfaces;
using ObriRel.MongoliaFiscalService.Mappers;
using ObriRel.MongoliaFiscalService.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Orders;
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace ObriRel.MongoliaFiscalService.Services
{
    public class ApiClient : IApiClient
    {
        private readonly HttpClient _httpClient;
        private readonly ILog _logger;
        private readonly IReceiptRequestFactory _receiptRequestFactory;
        private readonly JsonSerializerOptions _jsonOptions;
        /// <summary>
        /// Read once per instance; when true, request and response bodies are also written to the
        /// log.
        /// </summary>
        private readonly bool _fullLog = Settings.Default.FullLog;

        public ApiClient(HttpClient httpClient, ILog logger, JsonSerializerOptions jsonOptions, IReceiptRequestFactory receiptRequestFactory)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _jsonOptions = jsonOptions ?? throw new ArgumentNullException(nameof(jsonOptions));
            _receiptRequestFactory = receiptRequestFactory ?? throw new ArgumentNullException(nameof(receiptRequestFactory));
        }

        public async Task<ReceiptResponse> SendReceiptAsync(IOrder order, ReceiptProductsCache receipt)
        {
            var receiptRequest = _receiptRequestFactory.Create(order, receipt);

            // A non-null Type means the operator chose B2C or B2B through OrderHandler, so its
            // consumer number and customer TIN are copied; only the first entry of Receipts
            // receives the TIN.
            if (receipt.Type != null)
            {
                receiptRequest.ConsumerNo = receipt.ConsumerNo;
                receiptRequest.CustomerTin = receipt.CustomerTin;
                receiptRequest.Type = receipt.Type;
                receiptRequest.Receipts.FirstOrDefault().CustomerTin = receipt.CustomerTin;
            }
            else 
            {
                // Without a chosen type the request goes out as a consumer receipt, and no
                // customer fields are copied from the cache.
                receiptRequest.Type = "B2C_RECEIPT";
            }
            return await RequestAsync<ReceiptRequest, ReceiptResponse>("rest/receipt", receiptRequest);
        }
        public async Task<bool> RefundReceiptAsync(ReceiptProductsCache receiptResponse)
        {
            var refundReceiptRequest = new ReceiptReturnRequest(receiptResponse);

            // The reply is read as a bool, so a success status with an empty body gives default
            // false, which the caller treats as a failed refund.
            return await RequestAsync<ReceiptReturnRequest, bool>("rest/receipt", refundReceiptRequest, HttpMethod.Delete)
                .ConfigureAwait(false);
        }
        public async Task<TResponse> RequestAsync<TRequest, TResponse>(
            string endpoint,
            TRequest data,
            HttpMethod method = null)
        {
            try
            {
                if (method == null)
                {
                    method = HttpMethod.Post;
                }

                // Disposed when the method leaves, after the reply has been read.
                using var request = new HttpRequestMessage(method, endpoint);
                string requestJson = null;
                if (data != null)
                {
                    requestJson = JsonSerializer.Serialize(data, _jsonOptions);
                    var content = new StringContent(requestJson, Encoding.UTF8, "application/json");
                    request.Content = content;

                    if (_fullLog)
                    {
                        _logger.Info($"{method} Request to URL: [{_httpClient.BaseAddress}{endpoint}]\nREQUEST BODY: \n{requestJson}");
                    }
                }
                else
                {
                    _logger.Info($"{method} Request to URL: [{_httpClient.BaseAddress}{endpoint}]");
                }

                var response = await _httpClient.SendAsync(request).ConfigureAwait(false);

                _logger.Info($"Request [{endpoint}]: Received response with status code: {response.StatusCode}");

                var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (_fullLog)
                {
                    _logger.Info("RESPONSE BODY: " + responseContent);
                }

                // Deserializing before the status check lets an error body supply the message
                // below. An error body that is not valid JSON for TResponse makes Deserialize
                // throw instead, and that exception is what the caller sees.
                var result = !string.IsNullOrWhiteSpace(responseContent)
                    ? JsonSerializer.Deserialize<TResponse>(responseContent, _jsonOptions)
                    : default;

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error($"Error when making a request to {endpoint}. Status Code: {response.StatusCode}, Reason: {response.ReasonPhrase}");

                    // Only a ReceiptResponse carries a service message; for other response types,
                    // such as the bool of a refund, the HTTP reason phrase is used.
                    var message = (result as ReceiptResponse)?.Message ?? response.ReasonPhrase;
                    throw new Exception($"Error while execute request: {response.StatusCode}, message: {message}");
                }

                return result;
            }
            catch (HttpRequestException ex)
            {
                _logger.Error("HTTP error when calling " + endpoint + ": " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                // This also catches the exception thrown for a non-success status, so that case is
                // logged twice before it is rethrown.
                _logger.Error($"Unexpected error during {method} {endpoint}: {ex}");
                throw;
            }
        }

        public void Dispose()
        {
            // The injected HttpClient is owned and disposed here.
            _httpClient?.Dispose();
        }
    }
}
