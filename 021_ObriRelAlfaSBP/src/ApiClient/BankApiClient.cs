/*
 * Sends the plugin's bank API calls (QR creation, payment status, reversal eligibility and
 * reversal) through one generic POST helper, and turns every failure into a null result. Each
 * public method calls PostAsync. PostAsync serializes the request to JSON and has the injected
 * signer sign that exact text. It then posts the text to the named client's base address, with the
 * signature in Authorization, and deserializes the reply with the shared JSON options. Callers can
 * only tell a failure by null. A reply whose ErrorCode is not zero is still returned so its code
 * and message can be read.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using ObriRel.AlfaSBP.ApiClient.Dtos.Requests;
using ObriRel.AlfaSBP.ApiClient.Dtos.Responses;
using ObriRel.AlfaSBP.ApiClient.Interfaces;
using ObriRel.AlfaSBP.Configuration;
using Resto.Front.Api;

namespace ObriRel.AlfaSBP.ApiClient
{
    /// <summary>
    /// Registered as a singleton, so one instance with its signer and builders serves every call in
    /// the plugin.
    /// </summary>
    public class BankApiClient : IApiClient
    {
        private readonly ILog _logger;
        private readonly JsonSerializerOptions _jsonSerializerOptions;
        private readonly IHttpClientFactory _clientFactory;
        private readonly IRequestSigner _signer;

        private readonly IRequestFormBuilder<CreateQrCodeRequest> _qrBuilder;
        private readonly IRequestFormBuilder<QrReversalEligibilityRequest> _reversalBuilder;
        private readonly IRequestFormBuilder<QrPaymentStatusRequest> _statusBuilder;
        private readonly IRequestFormBuilder<QrReversalRequest> _fullReversalBuilder;

        public BankApiClient(
            IHttpClientFactory clientFactory,
            ILog logger,
            JsonSerializerOptions jsonSerializerOptions,
            IRequestSigner requestSigner,
            IRequestFormBuilder<CreateQrCodeRequest> qrBuilder,
            IRequestFormBuilder<QrReversalEligibilityRequest> reversalBuilder,
            IRequestFormBuilder<QrPaymentStatusRequest> statusBuilder,
            IRequestFormBuilder<QrReversalRequest> fullReversalBuilder
            )
        {
            _clientFactory = clientFactory;
            _logger = logger;
            _jsonSerializerOptions = jsonSerializerOptions;
            _qrBuilder = qrBuilder;
            _reversalBuilder = reversalBuilder;
            _statusBuilder = statusBuilder;
            _fullReversalBuilder = fullReversalBuilder;
            _signer = requestSigner;
        }

        /// <summary>
        /// Null here covers a transport error, timeout, non-success status, 429 throttling, an
        /// empty body or unreadable JSON. The extra log line only marks which operation failed.
        /// </summary>
        public async Task<CreateQrCodeResponse?> CreateQrCodeAsync(CreateQrCodeRequest request)
        {
            var result = await PostAsync<CreateQrCodeRequest, CreateQrCodeResponse>(request);
            if (result == null)
            {
                _logger.Error("Failed to get QR Code response from API.");
                return null;
            }

            return result;
        }

        public async Task<QrPaymentStatusResponse?> CheckQrPaymentStatusAsync(QrPaymentStatusRequest request)
        {
            // Unlike the other operations, this one resumes without the caller's synchronization
            // context. It returns null in the same cases, just without an early return.
            var result = await PostAsync<QrPaymentStatusRequest, QrPaymentStatusResponse>(request)
                .ConfigureAwait(false);
            if (result == null)
            {
                _logger.Error("Failed to get QR status response from API.");
            }

            return result;
        }

        /// <summary>
        /// Returns the reply even when ErrorCode is non-zero. Only a missing reply becomes null, so
        /// the caller must check ErrorCode itself.
        /// </summary>
        public async Task<QrReversalEligibilityResponse?> CheckQrReversalAvailabilityAsync(
            QrReversalEligibilityRequest request)
        {
            var result = await PostAsync<QrReversalEligibilityRequest, QrReversalEligibilityResponse>(request);
            if (result == null)
            {
                _logger.Error("Failed to get QR reversal response from API.");
                return null;
            }

            if (result.ErrorCode != 0)
            {
                _logger.Error($"Reversal failed. Code: {result.ErrorCode}, Message: {result.Message}");
                return result;
            }

            _logger.Info($"Reversal successful. TrxId: {result.TrxId}");
            return result;
        }

        /// <summary>
        /// Uses the same result rules as the eligibility check: null only when there is no usable
        /// reply, and a non-zero ErrorCode is logged and still returned.
        /// </summary>
        public async Task<QrReversalResponse?> ExecuteQrReversalAsync(QrReversalRequest request)
        {
            var result = await PostAsync<QrReversalRequest, QrReversalResponse>(request);
            if (result == null)
            {
                _logger.Error("Failed to get full QR reversal response from API.");
                return null;
            }

            if (result.ErrorCode != 0)
            {
                _logger.Error($"Full reversal failed. Code: {result.ErrorCode}, Message: {result.Message}");
                return result;
            }

            _logger.Info($"Full reversal successful. TrxId: {result.TrxId}");
            return result;
        }

        /// <summary>
        /// Never throws for network, timeout or parsing problems. Every exception is logged and
        /// becomes default, which is null for the reference-type replies used here.
        /// </summary>
        private async Task<TResponse?> PostAsync<TRequest, TResponse>(TRequest data)
        {
            try
            {
                // The name must match the AddHttpClient registration. The configure callback runs
                // on each creation, so the base address and headers reflect the current settings.
                var client = _clientFactory.CreateClient("BankApiClient");

                // The request is serialized without _jsonSerializerOptions, so its property names
                // follow the DTOs themselves. The signature is computed over this exact string, so
                // the body sent must stay byte-for-byte the same text.
                var jsonPayload = JsonSerializer.Serialize(data);
                var signature = _signer.Sign(jsonPayload);

                // Posts to BaseAddress itself with no relative path, so the configured address
                // must be the full endpoint.
                using var request =
                    new HttpRequestMessage(HttpMethod.Post, client.BaseAddress)
                    {
                        Content = new StringContent(jsonPayload, Encoding.UTF8, "application/x-www-form-urlencoded")
                    };

                request.Headers.Add("key-name", PluginSettingsHelper.KeyAlias);
                // Puts the raw Base64 signature in as the whole header value, without the header
                // parser checking its format.
                request.Headers.TryAddWithoutValidation("Authorization", signature);

                // With FullLog on, the body and every header, including the Authorization
                // signature, go to the log.
                if (PluginSettingsHelper.FullLog)
                {
                    _logger.Info($"POST {client.BaseAddress}");
                    _logger.Info("REQUEST BODY: " + jsonPayload);

                    foreach (var h in request.Headers)
                    {
                        _logger.Info($"HEADER: {h.Key} = {string.Join(", ", h.Value)}");
                    }
                }

                using var response = await client.SendAsync(request).ConfigureAwait(false);
                // The body is read before any status check so it can be logged for error replies
                // as well.
                var responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                _logger.Info($"HTTP {(int)response.StatusCode} {response.StatusCode}");

                if (!string.IsNullOrWhiteSpace(responseText) && PluginSettingsHelper.FullLog)
                {
                    _logger.Info("RESPONSE BODY: " + responseText);
                }

                // On 429 the call waits a full minute and then returns null without retrying, so
                // the caller's await lasts at least 60 seconds.
                if (response.StatusCode == (System.Net.HttpStatusCode)429)
                {
                    _logger.Error($"Exceeded the limit of requests per minute. Status Code: {response.StatusCode}.");
                    await Task.Delay(60_000).ConfigureAwait(false);
                    return default;
                }

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error($"Request failed: {response.StatusCode}");
                    return default;
                }

                // A successful reply with an empty or whitespace body yields null. A malformed
                // body throws JsonException, which the last catch also turns into null.
                return !string.IsNullOrWhiteSpace(responseText)
                    ? JsonSerializer.Deserialize<TResponse>(responseText, _jsonSerializerOptions)
                    : default;
            }
            catch (TaskCanceledException timeoutEx)
            {
                // Reached when the 30-second client timeout set at registration runs out, since
                // HttpClient reports timeouts as TaskCanceledException.
                _logger.Error("Bank API request timeout.", timeoutEx);
                return default;
            }
            catch (HttpRequestException httpEx)
            {
                _logger.Error("HTTP transport error while calling bank API.", httpEx);
                return default;
            }
            catch (Exception ex)
            {
                // Also catches failures while the client is being created, such as the
                // InvalidOperationException thrown when the mTLS certificate is null, and signing
                // errors rethrown by the signer.
                _logger.Error("Unexpected error while calling bank API.", ex);
                return default;
            }
        }
    }
}
