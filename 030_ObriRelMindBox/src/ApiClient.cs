/*
 * Sends request objects as JSON to a remote service's "sync" endpoint and turns the replies into
 * typed responses or exceptions. Each public method picks an operation name from settings, calls
 * Request, and blocks on the result. If the status is OK, it deserializes the body into
 * CustomerInfoResponse and passes it through ValidateResponseStatus. The HttpClient, its
 * authorization header, the base URL and the logging flag are set once per instance. All of them
 * are shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.Remoting;
using System.Text;
using System.Threading.Tasks;
using ObriRel.MindBox.DTOs;
using ObriRel.MindBox.Exceptions;
using ObriRel.MindBox.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace ObriRel.MindBox
{
    public class ApiClient
    {
        private readonly HttpClient _httpClient;
        private readonly HttpClientHandler _clientHandler;
        /// <summary>
        /// Field initializers run before the constructor body, so both values are already set when
        /// the constructor builds the client. Settings changed later do not affect an existing
        /// instance.
        /// </summary>
        private readonly string _baseUrl = Settings.Default.BaseUrl;
        private readonly bool _logging = Settings.Default.FullLogging;

        public ApiClient()
        {
            _clientHandler = new HttpClientHandler();
            _httpClient = new HttpClient(_clientHandler)
            {
                BaseAddress = new Uri(_baseUrl),
                Timeout = TimeSpan.FromSeconds(Settings.Default.RequestTimeOut)
            };

            // Added once to the default headers, so every post carries it without per-call setup.
            _httpClient.DefaultRequestHeaders.Add(Settings.Default.AuthorizationHeaderName,
                Settings.Default.AuthorizationHeaderValue);
        }

        public ApiResponseStatus GetAuthorization(AuthorizationRequest authorizationRequest)
        {
            // Request catches its own exceptions and returns a pair instead. So a non-OK key here
            // covers both real HTTP failures and transport errors reported as BadRequest.
            var result = Request(Settings.Default.AuthorizationOperationName, authorizationRequest).Result;

            if (result.Key == HttpStatusCode.OK)
            {
                var response = JsonConvert.DeserializeObject<CustomerInfoResponse>(result.Value);

                ValidateResponseStatus(response);
                // CustomerInfoResponse is accepted by ValidateResponseStatus, so it is an
                // ApiResponseStatus and can be returned as one.
                return response;
            }

            // A transport failure reaches this line as, for example, "HTTP error: BadRequest,
            // content: <innermost exception message>".
            throw new Exception(string.Format("HTTP error: {0}, content: {1}", result.Key, result.Value));
        }
        
        public CustomerInfoResponse GetCustomerInfo(AuthorizationRequest customer)
        {
            var result = Request(Settings.Default.GetCustomerOperationName, customer).Result;

            if (result.Key == HttpStatusCode.OK)
            {
                var response = JsonConvert.DeserializeObject<CustomerInfoResponse>(result.Value);

                ValidateResponseStatus(response);
                return response;
            }

            throw new Exception(string.Format("HTTP error: {0}, content: {1}", result.Key, result.Value));
        }

        public CustomerInfoResponse GetAuthorizedPreorder(CustomerOrderRequest authorizedPreorderRequest)
        {
            var result = Request(Settings.Default.AuthorizedPreorderOperationName, authorizedPreorderRequest).Result;

            if (result.Key == HttpStatusCode.OK)
            {
                var response = JsonConvert.DeserializeObject<CustomerInfoResponse>(result.Value);

                ValidateResponseStatus(response);
                return response;
            }

            throw new Exception(string.Format("HTTP error: {0}, content: {1}", result.Key, result.Value));
        }

        public CustomerInfoResponse CreateAuthorizedOrder(CustomerOrderRequest createAuthorizedOrderRequest,
            Guid idempotencyKey)
        {
            // The key is appended to the operation name. Request places the operation after
            // "&operation=", so the key becomes its own transactionId query parameter. Passing the
            // same Guid again sends the same transactionId.
            var result = Request(
                $"{Settings.Default.CreateAuthorizedOrderOperationName}&transactionId={idempotencyKey}",
                createAuthorizedOrderRequest).Result;

            if (result.Key == HttpStatusCode.OK)
            {
                var response = JsonConvert.DeserializeObject<CustomerInfoResponse>(result.Value);

                ValidateResponseStatus(response);
                return response;
            }

            throw new Exception(string.Format("HTTP error: {0}, content: {1}", result.Key, result.Value));
        }

        public CustomerInfoResponse GetAnonymousPreorder(AuthorizedRequest authorizedPreorderRequest)
        {
            var result = Request(Settings.Default.AnonymousPreorderOperationName, authorizedPreorderRequest).Result;

            if (result.Key == HttpStatusCode.OK)
            {
                var response = JsonConvert.DeserializeObject<CustomerInfoResponse>(result.Value);

                ValidateResponseStatus(response);
                return response;
            }

            throw new Exception(string.Format("HTTP error: {0}, content: {1}", result.Key, result.Value));
        }

        public CustomerInfoResponse CreateAnonymousOrder(AuthorizedRequest authorizedPreorderRequest,
            Guid idempotencyKey)
        {
            // Same transactionId handling as CreateAuthorizedOrder, applied to the anonymous order
            // operation.
            var result = Request(
                $"{Settings.Default.CreateAnonymousOrderOperationName}&transactionId={idempotencyKey}",
                authorizedPreorderRequest).Result;

            if (result.Key == HttpStatusCode.OK)
            {
                var response = JsonConvert.DeserializeObject<CustomerInfoResponse>(result.Value);

                ValidateResponseStatus(response);
                return response;
            }

            throw new Exception(string.Format("HTTP error: {0}, content: {1}", result.Key, result.Value));
        }

        public CustomerInfoResponse ChangeStatus(ChangeStatusRequest changeStatusRequest)
        {
            var result = Request(Settings.Default.ChangeStatusOperationName, changeStatusRequest).Result;

            if (result.Key == HttpStatusCode.OK)
            {
                var response = JsonConvert.DeserializeObject<CustomerInfoResponse>(result.Value);

                ValidateResponseStatus(response);
                return response;
            }

            throw new Exception(string.Format("HTTP error: {0}, content: {1}", result.Key, result.Value));
        }

        /// <summary>
        /// Only an exact, case-sensitive "Success" returns normally. Each known failure status maps
        /// to its own exception type carrying the server's ErrorMessage. A null or unrecognised
        /// Status falls to default.
        /// </summary>
        private static void ValidateResponseStatus(ApiResponseStatus apiResponse)
        {
            switch (apiResponse.Status)
            {
                case "Success": return;
                case "ValidationError":
                    throw new ValidationException("Validation error: " + apiResponse.ErrorMessage);
                case "ProtocolError":
                    throw new IntegrationException("Protocol error: " + apiResponse.ErrorMessage);
                case "InternalServerError": throw new ServerException("Server error: " + apiResponse.ErrorMessage);
                default:
                    throw new Exception("Unknown status: " + apiResponse.Status);
            }
        }

        private async Task<KeyValuePair<HttpStatusCode, string>> Request<T>(string operation, T requestObject)
        {
            try
            {
                // Null properties are left out of the JSON entirely, so unset optional DTO fields
                // are absent rather than sent as null.
                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                var stringPostData = JsonConvert.SerializeObject(requestObject, settings);

                // For base B, endpoint E and operation Op the result is B +
                // "sync?endpointId=E&operation=Op". Create* operations add their own
                // "&transactionId=..." inside Op.
                var url = _baseUrl + "sync?endpointId=" + Settings.Default.EndpointId + "&operation=" + operation;

                if (_logging)
                {
                    var header = string.Empty;

                    foreach (var h in _httpClient.DefaultRequestHeaders)
                    {
                        // The authorization header is matched case-insensitively and its value is
                        // replaced with asterisks. Other headers log only their first value.
                        var isSecret = string.Equals(h.Key, Settings.Default.AuthorizationHeaderName,
                            StringComparison.OrdinalIgnoreCase);
                        header += "\n" + h.Key + " : " + (isSecret ? "***" : h.Value.FirstOrDefault());
                    }

                    PluginContext.Log.Info($"========== REQUEST [{url}] ==========");

                    if (!string.IsNullOrEmpty(header))
                    {
                        PluginContext.Log.Info($"========== Headers ==========" + header);
                    }

                    // The body is serialized again with the same settings, so the logged text
                    // matches what is posted.
                    PluginContext.Log.Info("========== BODY ==========\n" +
                                           JsonConvert.SerializeObject(requestObject, settings));
                }

                var stringContent = new StringContent(stringPostData, Encoding.UTF8, "application/json");

                // PostAsync does not throw on non-success status codes. The status is carried back
                // in the returned pair instead.
                var response = await _httpClient.PostAsync(url, stringContent);

                // The body is read whatever the status, so server error content reaches the
                // caller's exception message.
                var responseValue = await response.Content.ReadAsStringAsync();

                if (_logging)
                {
                    // The body is parsed and re-serialized for the log. A non-JSON body throws
                    // here, which the general catch turns into a BadRequest result even though the
                    // post already completed.
                    var indented = JsonConvert.SerializeObject(JsonConvert.DeserializeObject(responseValue));
                    PluginContext.Log.Info(
                        $"========== RESPONSE [{operation}][STATUS:{response.StatusCode}] ==========\n{indented}");
                }

                return new KeyValuePair<HttpStatusCode, string>(response.StatusCode, responseValue);
            }
            catch (HttpRequestException exception)
            {
                // Each catch logs the full exception and returns BadRequest with the innermost
                // message. Callers therefore never see these exceptions directly, only the non-OK
                // pair.
                PluginContext.Log.Info($"[HttpRequestException]: {exception}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest,
                    GetInnerException(exception));
            }

            catch (WebException exception)
            {
                PluginContext.Log.Info($"[WebException]: {exception}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest,
                    GetInnerException(exception));
            }

            catch (Exception exception)
            {
                PluginContext.Log.Info($"[Exception]: {exception}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest,
                    GetInnerException(exception));
            }
        }

        /// <summary>
        /// Walks InnerException recursively to the deepest exception. For an HttpRequestException
        /// wrapping a WebException wrapping a socket error, the socket error's message is returned.
        /// </summary>
        private string GetInnerException(Exception ex)
        {
            return ex.InnerException == null ? ex.Message : GetInnerException(ex.InnerException);
        }
    }
}
