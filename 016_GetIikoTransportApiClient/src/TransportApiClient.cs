/*
 * Wraps the cloud transport API's endpoints as typed async methods over one HttpClient. Each
 * public method builds a request object and hands it with a relative path to Post. Post fetches a
 * bearer token through GetToken and calls Send; if Send reports a 401, Post asks GetToken for a
 * new token and repeats the call once. The token is cached in _token and read or replaced only
 * under _tokenLock, so parallel calls share it. Send serializes the body, optionally logs both
 * directions through Logger, turns network failures and error statuses into TransportError events
 * and exceptions, and deserializes the answer into the caller's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Get.IikoTransportApiClient.DTOs.Request.Generals;
using Get.IikoTransportApiClient.DTOs.Response.Organizations;
using Get.IikoTransportApiClient.Enums;
using Get.IikoTransportApiClient.Handlers;
using Get.IikoTransportApiClient.Requests;
using Get.IikoTransportApiClient.Requests.Delivery.RetrieveDeliveryOrders;
using Get.IikoTransportApiClient.Requests.General.Authorization;
using Get.IikoTransportApiClient.Requests.General.Operations;
using Get.IikoTransportApiClient.Requests.General.Organizations;
using Get.IikoTransportApiClient.Requests.LoyaltyAndDiscounts.Customers;
using Get.IikoTransportApiClient.Requests.LoyaltyAndDiscounts.DiscountsAndPromotions;
using Get.IikoTransportApiClient.Requests.Orders;
using Get.IikoTransportApiClient.Requests.Orders.CreateOrder;
using Get.IikoTransportApiClient.Responses;
using Get.IikoTransportApiClient.Responses.Delivery.RetrieveDeliveryOrders;
using Get.IikoTransportApiClient.Responses.General.Authorization;
using Get.IikoTransportApiClient.Responses.General.Dictionaries;
using Get.IikoTransportApiClient.Responses.General.Operations;
using Get.IikoTransportApiClient.Responses.General.Organizations;
using Get.IikoTransportApiClient.Responses.General.TerminalGroups;
using Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.Customers;
using Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.DiscountsAndPromotions;
using Get.IikoTransportApiClient.Responses.Orders;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient
{
    /// <summary>
    /// Client of the cloud transport API (POST {baseUrl}/api/1/..., JSON bodies of this library's
    /// request classes). A bearer token is taken from api/1/access_token with the API login and
    /// taken again once when a call answers 401. A call that cannot reach the server raises
    /// TransportError (ServerUnavailable); an error answer raises TransportError (Unknown). Both
    /// then throw, with the server's errorDescription as the message where there is one.
    /// </summary>
    public class TransportApiClient : IDisposable
    {
        public const string DefaultBaseUrl = "https://api-ru.iiko.services";

        /// <summary>
        /// One HttpClient serves every call; requests carry their own Authorization header, so the
        /// client's default headers are never changed.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly string _apiLogin;
        private readonly SemaphoreSlim _tokenLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Cached bearer token, null until the first call; it is replaced when GetToken is asked to
        /// renew.
        /// </summary>
        private string _token;

        /// <summary>Raised before a failed call throws.</summary>
        public event EventHandler<TransportErrorEventArgs> TransportError;

        /// <summary>Where calls made with logging on write their request and answer.</summary>
        public Action<string> Logger { get; set; }

        public TransportApiClient(string apiLogin, string baseUrl = DefaultBaseUrl, TimeSpan? timeout = null)
        {
            _apiLogin = apiLogin;
            // The base address must end in exactly one slash so that relative paths such as
            // api/1/organizations are appended to it; without the slash, Uri resolution would
            // replace the last segment of a base like .../v2 instead of keeping it.
            _httpClient = new HttpClient { BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/") };
            // Without a timeout, HttpClient keeps its own default; an expired timeout surfaces as
            // TaskCanceledException, which Send treats as an unreachable server.
            if (timeout.HasValue)
                _httpClient.Timeout = timeout.Value;
        }

        /// <summary>
        /// This endpoint is always called with logging off.
        /// </summary>
        public async Task<List<Organization>> GetOrganizations(List<Guid> organizationIds, bool returnAdditionalInfo, bool includeDisabled, List<string> returnExternalData = null)
            => (await Post<OrganizationsResponse>("api/1/organizations", new OrganizationsRequest(organizationIds, returnAdditionalInfo, includeDisabled, returnExternalData), false)).Organizations;

        public Task<PaymentTypesResponse> GetPaymentTypes(List<Guid> organizationIds, bool logging = false)
            => Post<PaymentTypesResponse>("api/1/payment_types", new RequestMultiOrg(organizationIds), logging);

        /// <summary>True when every terminal group asked about is alive.</summary>
        public async Task<bool> CheckTerminalAvailability(List<Guid> organizationIds, List<Guid> terminalGroupIds, bool logging = false)
        {
            var response = await Post<CheckTerminalsAvailabilityResponse>("api/1/terminal_groups/is_alive", new RequestMultiOrgAndTerminal(organizationIds, terminalGroupIds), logging);
            // True only when the response has a status list and each requested id has an entry
            // with IsAlive set. For example, asking about A and B with A alive and B missing gives
            // false. An empty id list gives true whenever the list exists, because All over
            // nothing is true.
            return response.IsAliveStatus != null && terminalGroupIds.All(id => response.IsAliveStatus.Any(s => s.TerminalGroupId == id && s.IsAlive));
        }

        /// <summary>
        /// A missing Programs array becomes an empty list, so callers can iterate without a null
        /// check.
        /// </summary>
        public async Task<List<Program>> GetLoyaltyPrograms(Guid organizationId, bool logging = false)
            => (await Post<LoyaltyProgramsResponse>("api/1/loyalty/iiko/program", new RequestSinglOrg(organizationId), logging)).Programs ?? new List<Program>();

        /// <summary>
        /// Unlike GetLoyaltyPrograms, the list is returned as the response holds it, with no
        /// empty-list fallback.
        /// </summary>
        public async Task<List<ManualCondition>> GetManualConditions(Guid organizationId, bool logging = false)
            => (await Post<ManualConditionsResponse>("api/1/loyalty/iiko/manual_condition", new RequestSinglOrg(organizationId), logging)).ManualConditions;

        /// <summary>
        /// Logging here follows the request's own IsLoyaltyTraceEnabled flag rather than a
        /// parameter.
        /// </summary>
        public Task<CalculateOrderResponse> CalculateOrder(CalculateOrderRequest request)
            => Post<CalculateOrderResponse>("api/1/loyalty/iiko/calculate", request, request.IsLoyaltyTraceEnabled);

        /// <summary>The template's {0} takes the code; without a template the code is the text.</summary>
        public async Task<bool> SendSms(Guid organizationId, string phone, string code, string template, bool logging = false)
        {
            // With template "Code: {0}" and code "1234" the text becomes "Code: 1234". A template
            // with a placeholder index above 0 makes string.Format throw FormatException before
            // any request is sent.
            var text = string.IsNullOrEmpty(template) ? code : string.Format(template, code);
            // The answer is deserialized as object and dropped; the method returns true on success
            // and otherwise throws, so it never returns false.
            await Post<object>("api/1/loyalty/iiko/message/send_sms", new SendSmsRequest(organizationId, phone, text), logging);
            return true;
        }

        /// <summary>
        /// True only when the server reports at least one SMS left; a count of zero gives false.
        /// </summary>
        public async Task<bool> CheckSmsSendingPossibility(Guid organizationId, bool logging = false)
            => (await Post<CheckSmsPossibilityResponse>("api/1/loyalty/iiko/check_sms_sending_possibility", new CheckSmsPossibilityRequest(organizationId), logging)).AvailableSmsCount > 0;

        /// <summary>
        /// The null-conditional yields null when the body deserializes to null rather than to an
        /// object.
        /// </summary>
        public async Task<Guid?> CreateCustomer(Guid organizationId, string name, string phone, string cardNumber, bool logging = false)
            => (await Post<CreateCustomerResponse>("api/1/loyalty/iiko/customer/create_or_update", new CreateCustomerRequest(organizationId, name, phone, cardNumber), logging))?.Id;

        public async Task<bool> AddCardToCustomer(Guid organizationId, Guid customerId, string cardTrack, string cardNumber, bool logging = false)
        {
            await Post<object>("api/1/loyalty/iiko/customer/card/add", new AddCardRequest(customerId, cardTrack, cardNumber, organizationId), logging);
            return true;
        }

        /// <summary>type: phone, id, email, cardNumber or cardTrack.</summary>
        public Task<CustomerInfoResponse> GetCustomerInfo(Guid organizationId, string type, string identifier, bool logging = false)
            => Post<CustomerInfoResponse>("api/1/loyalty/iiko/customer/info", new CustomerInfoRequest(organizationId, type, identifier), logging);

        public Task<CouponResponse> GetCouponInfo(string number, Guid organizationId, bool logging = false)
            => Post<CouponResponse>("api/1/loyalty/iiko/coupons/info", new CouponRequest(number, organizationId), logging);

        public Task<TransactionResponse> HoldMoney(Guid organizationId, Guid customerId, Guid walletId, decimal sum, string comment, bool logging = false)
            => Post<TransactionResponse>("api/1/loyalty/iiko/customer/wallet/hold", new HoldMoneyRequest(organizationId, customerId, walletId, sum, comment), logging);

        public async Task<bool> CancelHoldMoney(Guid organizationId, Guid transactionId, bool logging = false)
        {
            await Post<object>("api/1/loyalty/iiko/customer/wallet/cancel_hold", new CancelHoldMoneyRequest(organizationId, transactionId), logging);
            return true;
        }

        /// <summary>
        /// Customer and wallet ids are strings here, while HoldMoney takes Guids; refill and
        /// withdrawal differ only in the path they post to.
        /// </summary>
        public async Task<bool> RefillBalance(Guid organizationId, string customerId, string walletId, decimal sum, string comment, bool logging = false)
        {
            await Post<object>("api/1/loyalty/iiko/customer/wallet/topup", new CustomerWalletBalanceChangeRequest(organizationId, customerId, walletId, sum, comment), logging);
            return true;
        }

        public async Task<bool> WithdrawBalance(Guid organizationId, string customerId, string walletId, decimal sum, string comment, bool logging = false)
        {
            await Post<object>("api/1/loyalty/iiko/customer/wallet/chargeoff", new CustomerWalletBalanceChangeRequest(organizationId, customerId, walletId, sum, comment), logging);
            return true;
        }

        /// <summary>
        /// The settings object takes its arguments in the order checkStopList,
        /// transportToFrontTimeout, servicePrint, which differs from this method's parameter order.
        /// </summary>
        public Task<CreateOrderResponse> CreateOrder(Guid organizationId, Guid terminalGroupId, Order order, bool checkStopList, bool? servicePrint, int? transportToFrontTimeout, bool logging = false)
            => Post<CreateOrderResponse>("api/1/order/create", new CreateOrderRequest(organizationId, terminalGroupId, order, new CreateOrderSettings(checkStopList, transportToFrontTimeout, servicePrint)), logging);

        public Task<GetStatusOfCommandResponse> GetStatusOfCommand(Guid organizationId, Guid correlationId, bool logging = false)
            => Post<GetStatusOfCommandResponse>("api/1/commands/status", new GetStatusOfCommandRequest(organizationId, correlationId), logging);

        public Task<Response> CloseOrder(Guid organizationId, Guid orderId, ChequeAdditionalInfo chequeAdditionalInfo = null, bool logging = false)
            => Post<Response>("api/1/order/close", new CloseOrderRequest(organizationId, orderId, chequeAdditionalInfo), logging);

        public Task<Response> InitOrdersByPosOrders(Guid organizationId, Guid terminalGroupId, List<Guid> posOrderIds, bool logging = false)
            => Post<Response>("api/1/order/init_by_posOrder", new InitOrdersByPosOrdersRequest(organizationId, terminalGroupId, posOrderIds), logging);

        public Task<OrdersInfoResponse> RetrieveOrdersByIds(List<Guid> organizationIds, List<string> sourceKeys, List<Guid> orderIds, List<Guid> posOrderIds, List<string> returnExternalDataKeys, bool logging = false)
            => Post<OrdersInfoResponse>("api/1/order/by_id", new RetrieveOrdersByIdsRequest(organizationIds, sourceKeys, orderIds, posOrderIds, returnExternalDataKeys), logging);

        /// <summary>The request's customer carries only its id and type, so the phone is not sent.</summary>
        public Task<Response> AddCustomerToOrder(Guid organizationId, Guid orderId, Guid customerId, string phone, bool logging = false)
            => Post<Response>("api/1/order/add_customer", new AddCustomerToOrderRequest(organizationId, orderId, customerId, "regular"), logging);

        public Task<Response> ChangeTableOrdersPayments(Guid organizationId, Guid orderId, List<Payment> payments, List<Tip> tips = null, bool logging = false)
            => Post<Response>("api/1/order/change_payments", new ChangeTableOrdersPaymentsRequest(organizationId, orderId, payments, tips), logging);

        public Task<RetrieveOrdersByIDsResponse> RetrieveDeliveryOrdersByIDs(List<Guid> orderIds, Guid organizationId, bool logging = false)
            => Post<RetrieveOrdersByIDsResponse>("api/1/deliveries/by_id", new RetrieveDeliveryOrdersByIDs(organizationId, orderIds), logging);

        /// <summary>
        /// Returns the cached token, or fetches a new one when there is none or renew is true. The
        /// semaphore lets only one caller fetch at a time, and callers that arrive later without
        /// renew get the token the first one stored. Each caller passing renew=true fetches again,
        /// even if another caller has just renewed.
        /// </summary>
        private async Task<string> GetToken(bool renew)
        {
            // ConfigureAwait(false) keeps the continuation off the caller's synchronization
            // context, so a caller that blocks on the task does not deadlock.
            await _tokenLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_token == null || renew)
                    _token = (await Send<AccessTokenResponse>("api/1/access_token", new AccessTokenRequest(_apiLogin), null, false).ConfigureAwait(false)).Token;
                return _token;
            }
            finally
            {
                // Released in finally so that a failed token request does not leave the lock held
                // and block every later call.
                _tokenLock.Release();
            }
        }

        /// <summary>
        /// Retries exactly once: a second 401 from the retry is not caught and leaves Post as
        /// UnauthorizedAccessException, without a TransportError event.
        /// </summary>
        private async Task<T> Post<T>(string path, object body, bool logging)
        {
            try
            {
                return await Send<T>(path, body, await GetToken(false).ConfigureAwait(false), logging).ConfigureAwait(false);
            }
            catch (UnauthorizedAccessException)
            {
                return await Send<T>(path, body, await GetToken(true).ConfigureAwait(false), logging).ConfigureAwait(false);
            }
        }

        private async Task<T> Send<T>(string path, object body, string token, bool logging)
        {
            var json = JsonConvert.SerializeObject(body);
            if (logging)
                Logger?.Invoke($"-> {path}: {json}");
            // A fresh request message is built on every call because an HttpRequestMessage cannot
            // be sent twice; this is what lets Post resend after a 401.
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            if (token != null)
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            HttpResponseMessage response;
            string text;
            try
            {
                response = await _httpClient.SendAsync(request).ConfigureAwait(false);
                text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is WebException)
            {
                TransportError?.Invoke(this, new TransportErrorEventArgs(TransportErrorCode.ServerUnavailable, _httpClient.BaseAddress));
                // GetBaseException gives the innermost message, such as the socket or DNS error,
                // rather than the wrapper's generic text.
                throw new HttpRequestException($"The server {_httpClient.BaseAddress} is unavailable: {e.GetBaseException().Message}", e);
            }
            if (logging)
                Logger?.Invoke($"<- {path} [{(int)response.StatusCode}]: {text}");
            // A 401 becomes UnauthorizedAccessException only when a token was sent, which is the
            // signal Post catches to renew and retry.
            if (response.StatusCode == HttpStatusCode.Unauthorized && token != null)
                throw new UnauthorizedAccessException(text);
            if (!response.IsSuccessStatusCode)
            {
                ErrorResponse error = null;
                // A body that is not JSON, such as an HTML error page, leaves error null instead
                // of failing the parse.
                try { error = JsonConvert.DeserializeObject<ErrorResponse>(text); } catch (JsonException) { }
                // The message prefers errorDescription, then message, then the status line. For
                // example, a 502 with an HTML body gives "502 Bad Gateway".
                var message = error?.ErrorDescription ?? error?.Message ?? $"{(int)response.StatusCode} {response.ReasonPhrase}";
                TransportError?.Invoke(this, new TransportErrorEventArgs(TransportErrorCode.Unknown, message));
                throw new HttpRequestException(message);
            }
            // Only a success status reaches this line; the whole body is deserialized into T.
            return JsonConvert.DeserializeObject<T>(text);
        }

        public void Dispose()
        {
            // Disposes both the HttpClient and the semaphore, so the instance cannot make further
            // calls after this.
            _httpClient.Dispose();
            _tokenLock.Dispose();
        }
    }
}
