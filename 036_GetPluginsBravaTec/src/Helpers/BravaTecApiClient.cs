/*
 * Wraps the remote REST service used for loyalty order transactions, wallet balances and
 * redemptions, and prepaid cards. Each public method first renews a session token if its stored
 * expiry has passed, then calls one of four verb helpers. The helpers build the URI from the
 * configured base, set the shared headers, log, send, and treat a 2xx response without error
 * markers in the body as success. On any other outcome they throw an Exception whose text comes
 * from ErrorsHandler. Tokens and expiries are static and shared by all callers. Every successful
 * request also drains the persistent BadRequestQueue, where SendOrder stores orders that failed
 * with a connection error.
 */
using Get.Common.Cache;
using Get.Plugins.BravaTec.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Get.Plugins.BravaTec.Helpers
{
    /// <summary>
    /// Used only through static members: all state, including tokens and the retry queue, lives for
    /// the process, not per instance.
    /// </summary>
    internal class BravaTecApiClient : IDisposable
    {
        /// <summary>
        /// Null until the first successful authorization. Compared against local DateTime.Now to
        /// decide whether the matching token must be renewed.
        /// </summary>
        private static DateTime? _expirationWalletsTokenTime;
        private static DateTime? _expirationCapillaryTokenTime;
        /// <summary>
        /// Empty until the first successful authorization. SetHeaders sends the chosen one as
        /// X-Access-Token.
        /// </summary>
        private static string _tokenWallets = string.Empty;
        private static string _tokenCapillary = string.Empty;

        private static readonly HttpClient HttpClient = new HttpClient();
        /// <summary>
        /// Read once when the type is initialized, so a later change to the setting only applies
        /// after a restart.
        /// </summary>
        private static readonly int requestTimeoutSeconds = Properties.Settings.Default.RequestTimeoutSeconds;
        /// <summary>
        /// Created at type initialization, so BravaTecPlugin.DatabaseCache must already be usable
        /// before any member of this class is first touched. Entries persist across restarts.
        /// </summary>
        private static readonly LiteDatabaseCollection<BadRequestModel> BadRequestQueue = BravaTecPlugin.DatabaseCache.CreateNewCollection<BadRequestModel>("BadRequestQueue");
        /// <summary>
        /// 0 means idle and 1 means a drain is running. It also stops the nested drain that a
        /// successful resend would otherwise start from inside SendRequestsFromQueue.
        /// </summary>
        private static int _drainingQueue;

        /// <summary>
        /// Returns true when the order was posted. Returns false when the first transaction has no
        /// line items, or when the failure is caught below. Any other exception reaches the caller.
        /// </summary>
        public static async Task<bool> SendOrder(OrderRequestDTO orderInfo, int orderNumber)
        {
            try
            {
                // Only the first loyalty transaction is checked. If LoyaltyTransactions is empty,
                // First() throws InvalidOperationException, which the filter below does not catch.
                if (orderInfo.LoyaltyTransactions.First().LineItems.LineItem.Count == 0)
                    return false;

                // A connection failure during authorization also surfaces as an Exception whose
                // message contains "Connection error". It is therefore caught below, and the order
                // is queued as well.
                await CheckCapillaryTokenAndAuth();

                // addCapillaryToken makes SetHeaders send the loyalty-transaction token as
                // X-Access-Token.
                var response = await PostRequest<OrderResponseDTO>(orderInfo, "SendOrderInCapilary",
                    "jalrilix-group/reward/v1/loyalty-transactions", orderNumber, addCapillaryToken: true);
                return true;
            }
            catch (Exception e) when (e is AggregateException || e.Message.Contains("Connection error"))
            {
                // Only a failure whose message, or inner message, contains "Connection error"
                // queues the order. That text matches the Status that GetRequest and PostRequest
                // write into their error body when the connection fails or times out. Other
                // failures just return false, and other exceptions propagate to the caller.
                if ((e.InnerException ?? e).Message.Contains("Connection error"))
                {
                    // Json.NET writes a ValueTuple as Item1, Item2 and drops the element names.
                    // The (OrderRequestDTO, int) shape here must match the tuple type that the
                    // "SendOrder" case in SendRequestsFromQueue deserializes.
                    BadRequestQueue.AddOrUpdate(new BadRequestModel(nameof(SendOrder), JsonConvert.SerializeObject((orderInfo, orderNumber))));
                    PluginContext.Log.Error("Got request or network error, order will be added to cache BadRequestQueue, and sent later!");
                }

                return false;
            }
        }

        /// <summary>
        /// Sends no access token and makes no token check. It blocks on Result, so failures reach
        /// the caller wrapped in AggregateException. First() throws if CustomerDetails is empty.
        /// The value returned by GetEnumDescription is used as the query key.
        /// </summary>
        public static CustomerInfo GetCustomerInfo(string searchingValue, SearchClientTypes searchClientType, int orderNumber)
            => GetRequest<CustomerResponseDTO>("GetCustomerInfo",
                urn: $"retail/customer/v1/customers?{searchClientType.GetEnumDescription()}={searchingValue}",
                uniqueCode: orderNumber).Result.CustomerDetails.First();

        public static BlueWalletBalanceResponseDTO GetCustomerBlueWalletBalance(string phone, int orderNumber)
        {
            // Renews the wallets token synchronously; it blocks on the authorization POST when the
            // token has expired.
            CheckWalletsTokenAndAuth();
            return GetRequest<BlueWalletBalanceResponseDTO>("GetCustomerBlueWalletBalance",
                urn: $"jalrilix-group/payments/v1/wallets?customerPhoneNumber={phone}",
                uniqueCode: orderNumber,
                addWalletsToken: true,
                addCapillaryToken: false).Result;
        }

        /// <summary>
        /// Blocks on Result, so an error thrown by PostRequest reaches the caller inside an
        /// AggregateException.
        /// </summary>
        public static BlueWalletTransactionResponseDTO BlueWalletWriteOff(BlueWalletTransactionRequestDTO transactionRequest, string walletId, int orderNumber)
        {
            CheckWalletsTokenAndAuth();
            return PostRequest<BlueWalletTransactionResponseDTO>(transactionRequest, "BlueWalletWriteOff",
                $"jalrilix-group/payments/v1/wallets/{walletId}/redemptions", orderNumber, addWalletsToken: true, addCapillaryToken: false).Result;
        }

        /// <summary>
        /// Cancels a redemption by sending a JSON body with DELETE to the same path that
        /// BlueWalletWriteOff posts to. DeleteRequest always adds the wallets token.
        /// </summary>
        public static BlueWalletCancelTransactionResponseDTO BlueWalletRefund(BlueWalletCancelTransactionRequestDTO transactionRequest, string walletId, int orderNumber)
        {
            CheckWalletsTokenAndAuth();
            return DeleteRequest<BlueWalletCancelTransactionResponseDTO>(transactionRequest, "BlueWalletRefund",
                $"jalrilix-group/payments/v1/wallets/{walletId}/redemptions", orderNumber).Result;
        }

        /// <summary>
        /// Balance lookup is a POST with a body, not a GET. Only PrepaidCardDetails of the response
        /// is returned.
        /// </summary>
        public static PrepaidCardDetails GetCustomerGiftCardBalance(GiftCardBalanceRequestDTO request, int orderNumber)
        {
            CheckWalletsTokenAndAuth();
            return PostRequest<GiftCardBalanceResponseDTO>(request, "GetCustomerGiftCardBalance", $"jalrilix-group/payments/v1/prepaid-cards/{request.CardNumber}/balances", orderNumber, addWalletsToken: true, addCapillaryToken: false).Result.PrepaidCardDetails;
        }

        public static PrepaidCardDetails GiftCardWriteOff(GiftCardTransactionRequestDTO transactionRequest, int orderNumber)
        {
            CheckWalletsTokenAndAuth();
            // The positional true, false are addWalletsToken and addCapillaryToken.
            return PutRequest<GiftCardTransactionResponseDTO>(transactionRequest, "GiftCardWriteOff",
                $"jalrilix-group/payments/v1/prepaid-cards/{transactionRequest.CardNumber}/redemptions", orderNumber, true, false).Result.PrepaidCardDetails;
        }

        public static PrepaidCardDetails GiftCardRefund(GiftCardCancelTransactionRequestDTO transactionRequest, int orderNumber)
        {
            CheckWalletsTokenAndAuth();
            // Refund uses the same PUT URL as GiftCardWriteOff; only the request DTO type differs.
            return PutRequest<GiftCardTransactionResponseDTO>(transactionRequest, "GiftCardRefund",
                $"jalrilix-group/payments/v1/prepaid-cards/{transactionRequest.CardNumber}/redemptions", orderNumber, addWalletsToken: true, addCapillaryToken: false).Result.PrepaidCardDetails;
        }

        /// <summary>
        /// Replays queued calls by dispatching on the stored method name, deserializing the
        /// parameters into the same tuple shape that was serialized. It runs synchronously on the
        /// thread of whichever request just succeeded.
        /// </summary>
        private static void SendRequestsFromQueue()
        {
            // CompareExchange sets the flag to 1 only when it was 0 and returns the old value. A
            // non-zero result means another drain, or this same drain further up the stack, is
            // already running.
            if (Interlocked.CompareExchange(ref _drainingQueue, 1, 0) != 0)
                return;
            try
            {
                // Returning here still runs the finally block, so the flag is released.
                if (BadRequestQueue.Count == 0)
                    return;

                PluginContext.Log.Info($"The number of unsent requests in capillary {BadRequestQueue.Count}");
                foreach (var request in BadRequestQueue.GetAll())
                {
                    switch (request.Value.MethodName)
                    {
                        case "SendOrder":
                            var orderInfo = JsonConvert.DeserializeObject<(OrderRequestDTO orderInfo, int orderNumber)>
                                (request.Value.SerializedIncomingMethodParameters);
                            // The entry is removed before the resend. A failed resend is not
                            // retried from this entry; only SendOrder adds a new entry, and only
                            // on a connection error.
                            BadRequestQueue.Remove(request.Key);
                            // SendOrder handles its own connection failures and returns false, so
                            // the loop continues. Other exceptions arrive wrapped in
                            // AggregateException at the outer catch.
                            SendOrder(orderInfo.orderInfo, orderInfo.orderNumber).Wait();
                            break;
                        case "BlueWalletWriteOff":
                            var blueWalletWriteOffBody = JsonConvert.DeserializeObject
                                <(BlueWalletTransactionRequestDTO transactionRequest, string walletId, int orderNumber)>
                                (request.Value.SerializedIncomingMethodParameters);
                            BadRequestQueue.Remove(request.Key);
                            // The result is discarded. Any failure throws out of the loop, which
                            // ends this pass and leaves the remaining entries for the next
                            // successful request.
                            BlueWalletWriteOff(blueWalletWriteOffBody.transactionRequest,
                                blueWalletWriteOffBody.walletId,
                                blueWalletWriteOffBody.orderNumber);
                            break;
                        case "BlueWalletRefund":
                            var blueWalletBodyCancelBody = JsonConvert.DeserializeObject
                                <(BlueWalletCancelTransactionRequestDTO transactionRequest, string walletId, int orderNumber)>
                                (request.Value.SerializedIncomingMethodParameters);
                            BadRequestQueue.Remove(request.Key);
                            BlueWalletRefund(blueWalletBodyCancelBody.transactionRequest,
                                blueWalletBodyCancelBody.walletId,
                                blueWalletBodyCancelBody.orderNumber);
                            break;
                        case "GetCustomerGiftCardBalance":
                            var getCustomerGiftCardBalanceBody = JsonConvert.DeserializeObject
                                <(GiftCardBalanceRequestDTO transactionRequest, int orderNumber)>
                                (request.Value.SerializedIncomingMethodParameters);
                            BadRequestQueue.Remove(request.Key);
                            GetCustomerGiftCardBalance(getCustomerGiftCardBalanceBody.transactionRequest,
                                getCustomerGiftCardBalanceBody.orderNumber);
                            break;
                        case "GiftCardWriteOff":
                            var giftCardWriteOffBody = JsonConvert.DeserializeObject
                                <(GiftCardTransactionRequestDTO transactionRequest, int orderNumber)>
                                (request.Value.SerializedIncomingMethodParameters);
                            BadRequestQueue.Remove(request.Key);
                            GiftCardWriteOff(giftCardWriteOffBody.transactionRequest,
                            giftCardWriteOffBody.orderNumber);
                            break;
                        case "GiftCardRefund":
                            var giftCardBodyCancelBody = JsonConvert.DeserializeObject
                                <(GiftCardCancelTransactionRequestDTO transactionRequest, int orderNumber)>
                                (request.Value.SerializedIncomingMethodParameters);
                            BadRequestQueue.Remove(request.Key);
                            GiftCardRefund(giftCardBodyCancelBody.transactionRequest,
                            giftCardBodyCancelBody.orderNumber);
                            break;
                        default:
                            // Unrecognised entries are not removed, so they are logged again on
                            // every drain.
                            PluginContext.Log.Warn("Unknown type of request!");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // One failing entry stops the pass; entries not yet reached stay queued.
                PluginContext.Log.Error($"Error while sending request from queue:\n{ex}");
            }
            finally
            {
                // Released in finally, so early returns and exceptions both allow a later drain.
                Interlocked.Exchange(ref _drainingQueue, 0);
            }
        }

        /// <summary>
        /// Returns the deserialized body on success. Every failure ends in the throw at the bottom,
        /// with a message built by ErrorsHandler. statusCode keeps NoContent when no response
        /// arrives. For example, a timeout reports Code 204 with Status "Connection error", which
        /// ErrorsHandler renders as "'source': &lt;innermost message&gt;: status: Connection
        /// error".
        /// </summary>
        private static async Task<T> GetRequest<T>(string source, string urn, int uniqueCode, bool addWalletsToken = false, bool addCapillaryToken = false)
        {
            var statusCode = HttpStatusCode.NoContent;
            string responseContent;
            HttpRequestMessage request = null;
            try
            {
                // A new client is made per call with the configured timeout; for example, a
                // setting of 30 lets the request run for up to 30 seconds before
                // TaskCanceledException.
                var client = new HttpClient() { Timeout = TimeSpan.FromSeconds(requestTimeoutSeconds)};
                // Plain concatenation with urns that have no leading slash, so Base_Url must end
                // with the separator.
                string requestUri = Properties.Settings.Default.Base_Url + urn;

                using (request = new HttpRequestMessage(HttpMethod.Get, requestUri))
                {
                    SetHeaders(request, uniqueCode, addWalletsToken, addCapillaryToken);

                    PluginContext.Log.Info("----- GET REQUEST [" + source + "] -----");
                    PluginContext.Log.Info("Uri:  " + requestUri);
                    PluginContext.Log.Info("----- HEADERS -----");
                    // Authorization and X-Access-Token values are masked by GetLoggableHeaderValue
                    // before logging.
                    foreach (var header in request.Headers)
                        PluginContext.Log.Info(header.Key + ": " + GetLoggableHeaderValue(header));

                    PluginContext.Log.Info("----- RESPONSE [" + source + "] -----");
                    // ResponseContentRead buffers the whole body before SendAsync completes.
                    var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                    statusCode = response.StatusCode;
                    responseContent = await response.Content.ReadAsStringAsync();

                    // The body is checked by substring, not parsed, so both spacing variants are
                    // listed. For example, a 200 whose body contains "status":"E" is treated as a
                    // failure and ends in the throw below.
                    if (response.IsSuccessStatusCode && !responseContent.Contains("\"status\":\"E\"") && !responseContent.Contains("\"status\": \"E\"") && !responseContent.Contains("\"status\":\"Failure\"") && !responseContent.Contains("\"status\": \"Failure\""))
                    {
                        PluginContext.Log.Info($"Status[{statusCode}]:{responseContent}");
                        // Drains the retry queue before returning, so this caller waits for every
                        // queued resend.
                        SendRequestsFromQueue();
                        return JsonConvert.DeserializeObject<T>(responseContent);
                    }
                    else
                    {
                        PluginContext.Log.Error($"'{source}'Status[{statusCode}]: {responseContent}");
                        PluginContext.Log.Info("Request not sended on server, he will be added on queue!");
                    }
                }
            }
            catch (Exception ex) when (ex is AggregateException || ex is HttpRequestException || ex is TaskCanceledException)
            {
                PluginContext.Log.Error($"Error in GET request", ex);
                responseContent = JsonConvert.SerializeObject(new ResponseDTO() { Messages = new List<MessageInfo>() { new MessageInfo() { Status = "Connection error", Code = (int?)statusCode, Message = GetErrorMessage(ex) } } });
                PluginContext.Log.Error($"'{source}: {responseContent}");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Error in GET request", ex);
                responseContent = JsonConvert.SerializeObject(new ResponseDTO() { Messages = new List<MessageInfo>() { new MessageInfo() { Status = "Error", Code = (int?)statusCode, Message = GetErrorMessage(ex) } } });
                PluginContext.Log.Error($"'{source}: {responseContent}");
            }

            // Reached both for non-success responses, where responseContent is the server body,
            // and for caught exceptions, where it is the synthetic ResponseDTO JSON.
            throw new Exception(ErrorsHandler(responseContent, statusCode, source));
        }

        /// <summary>
        /// Works like GetRequest, but sends contentObject as a UTF-8 JSON body. It adds the
        /// "status": "Unable marker to the failure check, and its connection filter omits
        /// AggregateException.
        /// </summary>
        private static async Task<T> PostRequest<T>(object contentObject, string source, string urn, int uniqueCode, bool addWalletsToken = false, bool addCapillaryToken = false)
        {
            var statusCode = HttpStatusCode.NoContent;
            string responseContent;
            try
            {
                var client = new HttpClient() { Timeout = TimeSpan.FromSeconds(requestTimeoutSeconds) };
                string requestUri = Properties.Settings.Default.Base_Url + urn;

                // Uses Json.NET default settings; the full body is logged below as is.
                var json = JsonConvert.SerializeObject(contentObject);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                PluginContext.Log.Info("----- CAPILLARY POST REQUEST [" + source + "] -----");
                PluginContext.Log.Info("Uri:  " + requestUri);
                using (var request = new HttpRequestMessage(HttpMethod.Post, requestUri))
                {
                    SetHeaders(request, uniqueCode, addWalletsToken, addCapillaryToken);

                    PluginContext.Log.Info("----- HEADERS -----");
                    foreach (var header in request.Headers)
                        PluginContext.Log.Info(header.Key + ": " + GetLoggableHeaderValue(header));
                    PluginContext.Log.Info("----- BODY -----");
                    PluginContext.Log.Info(json);


                    PluginContext.Log.Info("----- CAPILLARY RESPONSE [" + source + "] -----");

                    request.Content = content;
                    var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                    statusCode = response.StatusCode;
                    responseContent = await response.Content.ReadAsStringAsync();

                    // The "Unable" marker only matches with a space after the colon.
                    if (response.IsSuccessStatusCode && !responseContent.Contains("\"status\":\"E\"") && !responseContent.Contains("\"status\": \"E\"") && !responseContent.Contains("\"status\":\"Failure\"") && !responseContent.Contains("\"status\": \"Failure\"") && !responseContent.Contains("\"status\": \"Unable"))
                    {
                        PluginContext.Log.Info($"Status[{statusCode}]:{responseContent}");
                        SendRequestsFromQueue();
                        return JsonConvert.DeserializeObject<T>(responseContent);
                    }
                    else
                    {
                        PluginContext.Log.Error($"'{source}'Status[{statusCode}]: {responseContent}");
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                PluginContext.Log.Error("Error in POST request", ex);
                responseContent = JsonConvert.SerializeObject(new ResponseDTO() { Messages = new List<MessageInfo>() { new MessageInfo() { Status = "Connection error", Code = (int?)statusCode, Message = GetErrorMessage(ex) } } });
                PluginContext.Log.Error($"'{source}: {responseContent}");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Error in POST request", ex);
                responseContent = JsonConvert.SerializeObject(new ResponseDTO() { Messages = new List<MessageInfo>() { new MessageInfo() { Status = "Error", Code = (int?)statusCode, Message = GetErrorMessage(ex) } } });
                PluginContext.Log.Error($"'{source}: {responseContent}");
            }

            throw new Exception(ErrorsHandler(responseContent, statusCode, source));
        }

        /// <summary>
        /// Same flow as PostRequest with PUT. It has a single catch, so connection failures are
        /// reported with Status "Error", not "Connection error".
        /// </summary>
        private static async Task<T> PutRequest<T>(object contentObject, string source, string urn, int uniqueCode, bool addWalletsToken = false, bool addCapillaryToken = false)
        {
            var statusCode = HttpStatusCode.NoContent;
            string responseContent;
            try
            {
                var client = new HttpClient() { Timeout = TimeSpan.FromSeconds(requestTimeoutSeconds) };
                string requestUri = Properties.Settings.Default.Base_Url + urn;

                var json = JsonConvert.SerializeObject(contentObject);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                PluginContext.Log.Info("----- PUT REQUEST [" + source + "] -----");
                PluginContext.Log.Info("Uri:  " + requestUri);
                using (var request = new HttpRequestMessage(HttpMethod.Put, requestUri))
                {
                    SetHeaders(request, uniqueCode, addWalletsToken, addCapillaryToken);

                    PluginContext.Log.Info("----- HEADERS -----");
                    foreach (var header in request.Headers)
                        PluginContext.Log.Info(header.Key + ": " + GetLoggableHeaderValue(header));
                    PluginContext.Log.Info("----- BODY -----");
                    PluginContext.Log.Info(json);
                    PluginContext.Log.Info("----- RESPONSE [" + source + "] -----");

                    request.Content = content;
                    // Blocks on Result inside the async method, so send failures arrive as
                    // AggregateException. GetErrorMessage then walks down to the innermost
                    // message.
                    var response = client.SendAsync(request, HttpCompletionOption.ResponseContentRead).Result;
                    statusCode = response.StatusCode;
                    responseContent = await response.Content.ReadAsStringAsync();

                    if (response.IsSuccessStatusCode && !responseContent.Contains("\"status\":\"E\"") && !responseContent.Contains("\"status\": \"E\"") && !responseContent.Contains("\"status\":\"Failure\"") && !responseContent.Contains("\"status\": \"Failure\""))
                    {
                        PluginContext.Log.Info($"Status[{statusCode}]:{responseContent}");
                        SendRequestsFromQueue();
                        return JsonConvert.DeserializeObject<T>(responseContent);
                    }
                    else
                    {
                        PluginContext.Log.Error($"'{source}'Status[{statusCode}]: {responseContent}");
                    }
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Error in PUT request", ex);
                responseContent = JsonConvert.SerializeObject(new ResponseDTO() { Messages = new List<MessageInfo>() { new MessageInfo() { Status = "Error", Code = (int?)statusCode, Message = GetErrorMessage(ex) } } });
                PluginContext.Log.Error($"'{source}: {responseContent}");
            }
            throw new Exception(ErrorsHandler(responseContent, statusCode, source));
        }

        /// <summary>
        /// Unlike the other helpers, success requires the body to contain an explicit "status" of
        /// "Success"; a 2xx without it is treated as a failure. The wallets token is always added.
        /// </summary>
        private static async Task<T> DeleteRequest<T>(object contentObject, string source, string urn, int uniqueCode)
        {
            var statusCode = HttpStatusCode.NoContent;
            string responseContent;
            try
            {
                var client = new HttpClient() { Timeout = TimeSpan.FromSeconds(requestTimeoutSeconds) };
                string requestUri = Properties.Settings.Default.Base_Url + urn;

                var json = JsonConvert.SerializeObject(contentObject);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                PluginContext.Log.Info("----- DELETE REQUEST [" + source + "] -----");
                PluginContext.Log.Info("Uri:  " + requestUri);
                using (var request = new HttpRequestMessage(HttpMethod.Delete, requestUri))
                {
                    SetHeaders(request, uniqueCode, addWalletsToken: true, false);

                    PluginContext.Log.Info("----- HEADERS -----");
                    foreach (var header in request.Headers)
                        PluginContext.Log.Info(header.Key + ": " + GetLoggableHeaderValue(header));
                    PluginContext.Log.Info("----- BODY -----");
                    PluginContext.Log.Info(json);
                    PluginContext.Log.Info("----- RESPONSE [" + source + "] -----");

                    request.Content = content;
                    var response = client.SendAsync(request, HttpCompletionOption.ResponseContentRead).Result;
                    statusCode = response.StatusCode;
                    responseContent = await response.Content.ReadAsStringAsync();

                    if (response.IsSuccessStatusCode && (responseContent.Contains("\"status\":\"Success\"") || responseContent.Contains("\"status\": \"Success\"")))
                    {
                        PluginContext.Log.Info($"Status[{statusCode}]:{responseContent}");
                        SendRequestsFromQueue();
                        return JsonConvert.DeserializeObject<T>(responseContent);
                    }
                    else
                    {
                        PluginContext.Log.Error($"'{source}'Status[{statusCode}]: {responseContent}");
                    }
                }
            }
            catch (WebException ex)
            {
                // Records 400 and keeps the innermost message as plain text rather than
                // ResponseDTO JSON.
                statusCode = HttpStatusCode.BadRequest;
                responseContent = GetErrorMessage(ex);
                PluginContext.Log.Error($"'{source}: {responseContent}");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Error in DELETE request", ex);
                responseContent = JsonConvert.SerializeObject(new ResponseDTO() { Messages = new List<MessageInfo>() { new MessageInfo() { Status = "Error", Code = (int?)statusCode, Message = GetErrorMessage(ex) } } });
                PluginContext.Log.Error($"[DELETE] '{source}: {responseContent}");
            }
            throw new Exception(ErrorsHandler(responseContent, statusCode, source));
        }

        /// <summary>
        /// Renews the wallets token only when no expiry is stored or it has passed. The
        /// authorization call uses a random Unique-Reference-Code from 0 to 499999 and no access
        /// token.
        /// </summary>
        private static void CheckWalletsTokenAndAuth()
        {
            if (_expirationWalletsTokenTime.HasValue && _expirationWalletsTokenTime.Value > DateTime.Now)
                return;

            var response = PostRequest<WalletsAuthResponseDTO>(new WalletsAuthRequestDTO(),
                "CheckWalletsTokenAndAuth",
                "jalrilix-group/payments/v1/wallets/authorizations",
                new Random().Next(0, 500000)).Result;

            var token = response?.PostAuthorizationResponses?.AuthToken;
            if (string.IsNullOrEmpty(token))
            {
                // Thrown when the response lacks an AuthToken; the first server message, if any,
                // becomes the error text.
                throw new Exception(ErrorsHandler(response?.Messages?.First()?.Message, HttpStatusCode.BadRequest, "CheckWalletsTokenAndAuth"));
            }
            _tokenWallets = token;

            // The first authorization counts from now. Later ones add the TTL to the stored
            // expiry, not to the current time. For example, auth at 10:00:00 with TtlSeconds 3600
            // gives 11:00:00, and the next renewal adds 3600 to 11:00:00.
            if (!_expirationWalletsTokenTime.HasValue)
            {
                _expirationWalletsTokenTime = DateTime.Now;
            }
            _expirationWalletsTokenTime = _expirationWalletsTokenTime.Value.AddSeconds(response.PostAuthorizationResponses.TtlSeconds);
        }

        /// <summary>
        /// Same renewal rule as the wallets token, but it uses an awaited GET and stores the expiry
        /// in its own field.
        /// </summary>
        private static async Task CheckCapillaryTokenAndAuth()
        {
            if (_expirationCapillaryTokenTime.HasValue && _expirationCapillaryTokenTime.Value > DateTime.Now)
                return;

            var response = await GetRequest<CapillaryAuthResponseDTO>(
                "CheckCapillaryTokenAndAuth",
                "jalrilix-group/reward/v1/loyalty-transactions/authorizations",
                new Random().Next(0, 500000));

            var token = response?.AuthToken;
            if (string.IsNullOrEmpty(token))
            {
                throw new Exception(ErrorsHandler(response?.Messages?.First()?.Message, HttpStatusCode.BadRequest, "CheckCapillaryTokenAndAuth"));
            }
            _tokenCapillary = token;

            if (!_expirationCapillaryTokenTime.HasValue)
            {
                _expirationCapillaryTokenTime = DateTime.Now;
            }
            _expirationCapillaryTokenTime = _expirationCapillaryTokenTime.Value.AddSeconds(response.TtlSeconds);
        }

        /// <summary>
        /// Builds the exception text from the first ResponseDTO message when responseContent parses
        /// with messages. Sources whose name contains "BlueWallet" get a short "Status
        /// &lt;code&gt;: &lt;message&gt;" form; others get "'source': message: status: Status".
        /// </summary>
        private static string ErrorsHandler(string responseContent, HttpStatusCode statusCode, string source)
        {
            var response = JsonConvert.DeserializeObject<ResponseDTO>(responseContent);
            if (response != null && response.Messages != null && response.Messages.Count() > 0)
            {
                var message = response.Messages.First();
                if (source.Contains("BlueWallet"))
                {
                    return $"Status {message.Code}: {message.Message}";
                }
                return $"'{source}': {message.Message}: status: {message.Status}";
            }
            else if (source.Contains("BlueWallet"))
            {
                // HttpStatusCode formats as its enum name. For example, a 400 with an unparsable
                // body gives "Status BadRequest: <body>".
                return $"Status {statusCode}: {responseContent}";
            }
            return $"'{source}': {responseContent}";
        }

        /// <summary>
        /// Every request carries Basic credentials from settings plus the fixed Channel, Lob, Org
        /// and language headers. At most the flagged tokens are added on top.
        /// </summary>
        private static void SetHeaders(HttpRequestMessage request, int uniqueCode, bool addWalletsToken, bool addCapillaryToken)
        {
            // Encoding.ASCII replaces any non-ASCII character in the username or password with
            // '?'.
            var accessToken = Convert.ToBase64String(Encoding.ASCII.GetBytes(
                Properties.Settings.Default.Auth_Username + ":" +
                Properties.Settings.Default.Auth_Password));
            request.Headers.Add("Authorization", "Basic " + accessToken);

            request.Headers.Add("Channel-Id", Properties.Settings.Default.Channel_Id);
            request.Headers.Add("Lob-Id", Properties.Settings.Default.Lob_Id);
            request.Headers.Add("Org-Id", Properties.Settings.Default.Org_Id);
            request.Headers.Add("Accept-Language", Properties.Settings.Default.Accept_Language);
            if (addWalletsToken)
            {
                request.Headers.Add("X-Access-Token", _tokenWallets);
            }
            if (addCapillaryToken)
            {
                request.Headers.Add("X-Access-Token", _tokenCapillary);
            }
            // The order number, or a random number for authorization calls.
            request.Headers.Add("Unique-Reference-Code", $"{uniqueCode}");
            request.Headers.Add("Client-Timestamp", $"{GetTimeStamp()}");
        }

        /// <summary>
        /// Masks the credential and token headers. For other headers only the first value is shown.
        /// </summary>
        private static string GetLoggableHeaderValue(KeyValuePair<string, IEnumerable<string>> header)
            => header.Key == "Authorization" || header.Key == "X-Access-Token" ? "***" : header.Value.First();

        /// <summary>
        /// Whole seconds since the Unix epoch in UTC; the int cast truncates, so 100.9 seconds
        /// becomes 100.
        /// </summary>
        private static int GetTimeStamp()
            => (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;

        /// <summary>
        /// Recurses to the innermost exception. For example, an AggregateException wrapping an
        /// HttpRequestException wrapping a WebException yields the WebException's message.
        /// </summary>
        private static string GetErrorMessage(Exception exception)
             => exception.InnerException == null ? exception.Message : GetErrorMessage(exception.InnerException);

        /// <summary>
        /// Disposes the static client shared by the whole type, not one owned by this instance.
        /// </summary>
        public void Dispose()
        {
            HttpClient.Dispose();
        }
    }
}
