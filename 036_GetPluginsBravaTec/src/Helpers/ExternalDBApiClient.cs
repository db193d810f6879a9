/*
 * Talks over HTTP to an external employee service and a sales endpoint, and logs every request and
 * response. Employee lookups and phone updates go through GetRequest and PatchRequest, which the
 * public methods block on with .Result; on any failure these throw an Exception carrying the
 * server's error text. Orders go through SendOrder and PostRequest. A post that fails on the
 * network, times out or gets a non-success status is put into NotSendSapOrdersCache, and the next
 * successful post triggers a resend of the cached batches. All calls share one static HttpClient
 * whose timeout comes from settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Get.Plugins.BravaTec.DTOs;
using Get.Plugins.BravaTec.Properties;
using Get.Plugins.BravaTec.SapLogic.Models;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Get.Plugins.BravaTec.Helpers
{
    /// <summary>
    /// Every member except Dispose is static.
    /// </summary>
    internal class ExternalDBApiClient : IDisposable
    {
        /// <summary>
        /// This field must stay above HttpClient, because static initializers run in declaration
        /// order and the client reads this value when it is built. The setting is read once, so
        /// later changes do not reach the client.
        /// </summary>
        private static readonly int requestTimeoutSeconds = Settings.Default.RequestTimeoutSeconds;
        private static readonly HttpClient HttpClient = new HttpClient()
        {
            Timeout = TimeSpan.FromSeconds(requestTimeoutSeconds),
        };

        /// <summary>
        /// Only the count is logged for this call, not the body. A failure in GetRequest comes out
        /// of .Result wrapped in an AggregateException.
        /// </summary>
        public static List<ExternalDBEmployee> GetEmployees()
        {
            var employees = GetRequest<List<ExternalDBEmployee>>("GetEmployees", "api/employee/", false).Result;
            PluginContext.Log.Info($"<-<-<- Response from 'ExternalDB': employees count is {employees.Count}");
            return employees;
        }

        /// <summary>
        /// A non-empty phone takes precedence over id. Both go into the same path segment, so
        /// "api/employee/{phone}/" is requested whenever a phone is given.
        /// </summary>
        public static ExternalDBEmployee GetEmployee(string id, string phone)
        {
            return string.IsNullOrEmpty(phone)
                ? GetRequest<ExternalDBEmployee>("GetEmployee", $"api/employee/{id}/").Result
                : GetRequest<ExternalDBEmployee>("GetEmployee", $"api/employee/{phone}/").Result;
        }

        /// <summary>
        /// The body is an ExternalDBEmployeeUpdateRequest built from the employee, and the record
        /// is addressed by EmployeeId. The method returns the employee parsed from the response,
        /// and failures come out of .Result as an AggregateException.
        /// </summary>
        public static ExternalDBEmployee UpdateEmployeePhone(ExternalDBEmployee employee)
        {
            var request = new ExternalDBEmployeeUpdateRequest(employee);
            var response = PatchRequest<ExternalDBEmployee>(request, "UpdateEmployeePhone", $"api/employee/{employee.EmployeeId}/");
            return response.Result;
        }

        /// <summary>
        /// Отправка информации о транзакции в SAP.
        /// </summary>
        /// <param name="order"></param>
        /// <param name="isRefund">False - новый чек, true - возврат</param>
        public static async Task<bool> SendOrder(IOrder order, bool isRefund)
        {
            // Each order is sent as a batch of one. The cache stores whole batches, so resends use
            // the same shape.
            var sapOrder = new SapOrder(order, isRefund);
            var sapOrders = new SapOrders(new List<SapOrder>() { sapOrder });
            var result = await PostRequest<SapOrderResponse, SapOrders>(sapOrders, "SendOrder");

            // The cache is flushed only after this post succeeds, which shows the endpoint is
            // reachable again. If the post fails, the cache stays for a later call.
            if(NotSendSapOrdersCache.GetSapOrders().Count > 0 && result != null && result.Status.Equals("Success", StringComparison.InvariantCultureIgnoreCase)) 
            {
                await TryToSendOrdersFromCache();
            }

            // Returns true only for a "Success" status in any letter case. A null result, which
            // PostRequest returns for errors outside its filtered catch, gives false. Network,
            // timeout and non-success HTTP errors are rethrown by PostRequest and reach the caller
            // as exceptions.
            return result?.Status.Equals("Success", StringComparison.InvariantCultureIgnoreCase) ?? false;
        }

        private static async Task TryToSendOrdersFromCache()
        {
            PluginContext.Log.Info("Connection was restored, and sap orders cache is not empty, trying to sent items!");
            // Each entry is deleted only after its post returns a success status. An exception
            // or any other result stops the flush and leaves the rest of the entries cached.
            foreach (var orderRequest in NotSendSapOrdersCache.GetSapOrders())
            {
                PluginContext.Log.Info($"Order items count {NotSendSapOrdersCache.Count} in cache!");

                // A failed resend goes through the same filtered catch in PostRequest, so the
                // batch is passed to AddOrUpdate again. The exception ends this loop and leaves
                // SendOrder, even though the new order's own post succeeded.
                var resendResult = await PostRequest<SapOrderResponse, SapOrders>(orderRequest.Value, "SendOrder");
                if (resendResult == null || !resendResult.Status.Equals("Success", StringComparison.InvariantCultureIgnoreCase))
                {
                    break;
                }
                NotSendSapOrdersCache.Delete(orderRequest.Key);

                PluginContext.Log.Info("Sap order " + orderRequest.Value.Sales.First().TransactionNumber + " was successfully sent to the server and removed from the cache! ");
            }
        }

        /// <summary>
        /// Every call posts to the same "api/sales/" address under ExternalDB_Base_Url; source only
        /// labels the log lines. A non-success status is turned into an ApiClientException inside
        /// the try, so it reaches the same filtered catch as network errors.
        /// </summary>
        private static async Task<TResponse> PostRequest<TResponse, TRequest>(TRequest requestBody, string source)
        {
            var statusCode = HttpStatusCode.NoContent;
            string responseContent;
            try
            {
                var serializedRequestBody = JsonConvert.SerializeObject(requestBody);
                var requestContent = new StringContent(serializedRequestBody, Encoding.UTF8, "application/json");
                PluginContext.Log.Info("================== SAP REQUEST ==================");
                PluginContext.Log.Info($"===== SAP POST REQUEST FROM METHOD: {source} =====");
                PluginContext.Log.Info($"===================== SAP URI =======================");
                PluginContext.Log.Info($"{Settings.Default.ExternalDB_Base_Url}api/sales/");
                PluginContext.Log.Info($"==================================================");
                PluginContext.Log.Info("====================== SAP BODY =====================");
                PluginContext.Log.Info($"{serializedRequestBody}");
                PluginContext.Log.Info($"==================================================");
                var response = await HttpClient.PostAsync($"{Settings.Default.ExternalDB_Base_Url}api/sales/", requestContent);
                PluginContext.Log.Info($"================= SAP RESPONSE FROM METHOD: {source} ======================");
                PluginContext.Log.Info($"====== SAP STATUS CODE: {response.StatusCode} ===== REASON: {response.ReasonPhrase} =====");
                responseContent = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    PluginContext.Log.Info("================== SAP CONTENT ===================");
                    PluginContext.Log.Info($"{responseContent}");
                    PluginContext.Log.Info("==================================================");
                    return JsonConvert.DeserializeObject<TResponse>(responseContent);
                }
                throw new ApiClientException($"Got error while getting result from POST request!\nStatus code: {response.StatusCode}, reason: {response.ReasonPhrase}, message: {responseContent}");            
            }
            catch (Exception exc) when (exc is HttpRequestException || exc is WebException || exc is ApiClientException || exc is TaskCanceledException)
            {
                // Network failures, timeouts (which HttpClient reports as TaskCanceledException)
                // and non-success statuses are cached for a later resend, then rethrown.
                PluginContext.Log.Error("Got request or network error, order will be added to cache NotSendSapOrdersCache, and sent later!");
                // A body the server reported as a validation error is rethrown without being
                // queued for resending.
                if (exc is ApiClientException && exc.Message.Contains("validation error")) // "validation error for SalesData"
                {
                    PluginContext.Log.Warn("Response message contains \"validation error for SalesData\" order will be not added to cache!");
                    throw;
                }

                // For the SapOrders batches that SendOrder and the cache flush pass in, this cast
                // yields the batch itself.
                NotSendSapOrdersCache.AddOrUpdate(requestBody as SapOrders);
                throw;
            }
            catch (Exception ex)
            {
                // Any other error, such as a response body that fails to deserialize, is logged
                // only and returns null without caching.
                PluginContext.Log.Error($"Error in POST request", ex);
                responseContent = JsonConvert.SerializeObject(new ResponseDTO
                {
                    Messages = new List<MessageInfo>
                {
                    new MessageInfo
                    {
                        Status = "Error",
                        Code = (int)statusCode,
                        Message = GetErrorMessage(ex)
                    }
                }
                });
                PluginContext.Log.Error("'" + source + ": " + responseContent);
                return default;
            }
            
        }

        /// <summary>
        /// Success needs both a 2xx status and a body with no "detail" or "error" key, because the
        /// service can report errors inside a 2xx body. Every other outcome, including an
        /// exception, ends at the final throw with a message built by ErrorsHandler.
        /// </summary>
        private static async Task<T> GetRequest<T>(string source, string urn, bool responseLogging = true)
        {
            var statusCode = HttpStatusCode.NoContent;
            string responseContent;
            try
            {
                // Employee lookups use ExternalDbEmployeeBaseUrl, while PATCH and POST use
                // ExternalDB_Base_Url. The urn is appended as is, so the base URL needs its
                // trailing slash.
                var requestUri = Settings.Default.ExternalDbEmployeeBaseUrl + urn;
                using var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
                PluginContext.Log.Info("----- GET REQUEST [" + source + "] -----");
                PluginContext.Log.Info("Uri:" + "  " + requestUri);
                PluginContext.Log.Info("----- RESPONSE [" + source + "] -----");
                var response = await HttpClient.SendAsync(request);
                responseContent = await response.Content.ReadAsStringAsync();
                statusCode = response.StatusCode;

                if (response.IsSuccessStatusCode && !responseContent.Contains("\"detail\":") && !responseContent.Contains("\"error\":"))
                {
                    if (responseLogging)
                    {
                        PluginContext.Log.Info(responseContent);
                    }

                    return JsonConvert.DeserializeObject<T>(responseContent);
                }
                PluginContext.Log.Error("'" + source + "': " + responseContent);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Error in GET request", ex);
                // The exception becomes a JSON error body, so ErrorsHandler below works on the
                // same kind of text as a failed response.
                responseContent = JsonConvert.SerializeObject(new ResponseDTO
                {
                    Messages = new List<MessageInfo>
                    {
                        new MessageInfo
                        {
                            Status = "Error",
                            Code = (int) statusCode,
                            Message = GetErrorMessage(ex)
                        }
                    }
                });
                PluginContext.Log.Error("'" + source + ": " + responseContent);
            }
            // Both failure paths assign responseContent before reaching this throw.
            throw new Exception(ErrorsHandler(responseContent, source));
        }

        /// <summary>
        /// Works like GetRequest but sends a PATCH with a JSON body and always logs the response
        /// body.
        /// </summary>
        private static async Task<T> PatchRequest<T>(object contentObject, string source, string urn)
        {
            var statusCode = HttpStatusCode.NoContent;
            string responseContent;
            try
            {
                var requestUri = Settings.Default.ExternalDB_Base_Url + urn;
                var requestBodyStr = JsonConvert.SerializeObject(contentObject);
                var requestContent = new StringContent(requestBodyStr, Encoding.UTF8, "application/json");
                PluginContext.Log.Info("----- PATCH REQUEST [" + source + "] -----");
                PluginContext.Log.Info("Uri:" + "  " + requestUri);
                PluginContext.Log.Info("----- BODY -----");
                PluginContext.Log.Info(requestBodyStr);
                using var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri);
                PluginContext.Log.Info("----- RESPONSE [" + source + "] -----");
                request.Content = requestContent;
                var response = await HttpClient.SendAsync(request);
                statusCode = response.StatusCode;
                responseContent = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode && !responseContent.Contains("\"detail\":") && !responseContent.Contains("\"error\":"))
                {
                    PluginContext.Log.Info(responseContent);
                    return JsonConvert.DeserializeObject<T>(responseContent);
                }
                PluginContext.Log.Error("'" + source + "': " + responseContent);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Error in PATCH request", ex);
                responseContent = JsonConvert.SerializeObject(new ResponseDTO
                {
                    Messages = new List<MessageInfo>
                    {
                        new MessageInfo
                        {
                            Status = "Error",
                            Code = (int)statusCode,
                            Message = GetErrorMessage(ex)
                        }
                    }
                });
                PluginContext.Log.Error("'" + source + ": " + responseContent);
            }
            throw new Exception(ErrorsHandler(responseContent, source));
        }

        /// <summary>
        /// Picks the most specific message: Error first, then Detail, then the raw text. For
        /// example, a body {"detail":"Not found."} from GetEmployee gives "'GetEmployee': Not
        /// found.".
        /// </summary>
        private static string ErrorsHandler(string responseContent, string source)
        {
            var content = JsonConvert.DeserializeObject<ExternalDBErrorResponseDTO>(responseContent);
            if (content == null || string.IsNullOrEmpty(content.Error) && string.IsNullOrEmpty(content.Detail))
            {
                return $"'{source}': " + responseContent;
            }
            return string.IsNullOrEmpty(content.Error)
                ? $"'{source}': " + content.Detail
                : $"'{source}': " + content.Error;
        }

        /// <summary>
        /// Returns the innermost exception's message. For an HttpRequestException wrapping a
        /// WebException, that is the WebException's message.
        /// </summary>
        private static string GetErrorMessage(Exception exception)
        {
            if (exception.InnerException == null) return exception.Message;
            return GetErrorMessage(exception.InnerException);
        }

        /// <summary>
        /// HttpClient is static, so disposing any instance disposes the one client that every
        /// static method uses. Later requests then fail with ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            HttpClient.Dispose();
        }
    }
}
