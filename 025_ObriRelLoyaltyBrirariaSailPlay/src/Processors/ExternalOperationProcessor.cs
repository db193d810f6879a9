/*
 * Serves the kiosk's loyalty operations for an order by calling the SailPlay API through the
 * injected client and recording results on the order as external data. Operations that call the
 * API block on the client's tasks with .Result, fetch a token before each request and check
 * replies with the helper. State passes between calls only through the order.
 * IdentifyGuestOperation saves the guest JSON that the apply, hold and cancel operations read. The
 * apply operation saves the calculation reply that HoldPaymentOperation reads when the loyalty
 * discount is applied. HoldPaymentOperation saves the purchase-created marker by which cancel and
 * checkout delete the remote purchase.
 */
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Attributes;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Models.Common;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.Component.KioskExternalOperations.Models.Common.Requests;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using Get.Component.KioskExternalOperations.Models.Loyalty;
using Get.Component.KioskExternalOperations.Models.Loyalty.DTOs;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs;
using ObriRel.Loyalty.Briraria.SailPlay.Interfaces;
using ObriRel.Loyalty.Briraria.SailPlay.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace ObriRel.Loyalty.Briraria.SailPlay.Processors
{
    /// <summary>
    /// Each method maps one kiosk request to API calls and to reads and edits of the order through
    /// PluginContext.Operations. Failures are reported as ExternalOperationException, and the
    /// methods with a try/catch also use it to wrap any other exception.
    /// </summary>
    public class ExternalOperationProcessor : ILoyaltyExternalOperationsProcessor
    {
        private readonly IPluginLogger _logger;
        private readonly IApiClient _apiClient;
        /// <summary>
        /// Evaluated once when the instance is created, before the constructor body runs; some
        /// methods use this instance value while others ask PluginContext for default credentials
        /// again on each call.
        /// </summary>
        private readonly ICredentials _credentials = PluginContext.Operations.GetDefaultCredentials();
        private readonly IExternalProcessorHelper _externalProcessorHelper;
        private readonly IDiscountHelper _discountHelper;
        /// <summary>
        /// Counts retries after EntityUsingException in ApplyDiscountsAndGiftedProductsOperation;
        /// being static, the count is shared by all instances and carries over from one call to the
        /// next.
        /// </summary>
        private static int _retryAttempt;

        /// <summary>
        /// Only stores the injected collaborators; no API call or order access happens during
        /// construction.
        /// </summary>
        public ExternalOperationProcessor(IPluginLogger logger, IApiClient apiClient, IExternalProcessorHelper externalProcessorHelper, IDiscountHelper discountHelper)
        {
            _logger = logger;
            _apiClient = apiClient;
            _externalProcessorHelper = externalProcessorHelper;
            _discountHelper = discountHelper;
        }

        /// <summary>
        /// Операция инициализации внешнего плагина (первый вызов плагина чужого API со стороны Kiosk).
        /// </summary>
        /// <param name="initializeExternalPluginRequest">Запрос.</param>
        /// <returns>Ответ.</returns>
        public InitializeExternalPluginResponse InitializeExternalPluginOperation(InitializeExternalPluginRequest initializeExternalPluginRequest)
        {
            // The version reported back is that of the assembly containing SailPlayLoyaltyPlugin,
            // returned to the kiosk as text.
            var pluginInfo = Assembly.GetAssembly(typeof(SailPlayLoyaltyPlugin)).GetName();
            var pluginVersion = pluginInfo.Version;
            // Both versions compared come from the kiosk's own request, and an equal version
            // counts as supported.
            var isKioskPluginVersionSuppoted = initializeExternalPluginRequest.KioskPluginVersion >= initializeExternalPluginRequest.MinimalSupportedKioskPluginVersion;
            if (!isKioskPluginVersionSuppoted)
            {
                // Shutdown is requested, yet the method still returns the response below with
                // Compatible set to false, so the kiosk receives the result of the check either
                // way.
                PluginContext.Shutdown($"Unsupported kiosk plugin version. Current version: {initializeExternalPluginRequest.KioskPluginVersion}, min version: {initializeExternalPluginRequest.MinimalSupportedKioskPluginVersion}");
            }

            return new InitializeExternalPluginResponse
            {
                Compatible = isKioskPluginVersionSuppoted,
                ExternalPluginVersion = $"{pluginVersion}"
            };
        }
        /// <summary>
        /// Проверка возможности идентификации гостя по идентификатору (без применения алгоритмов авторизации).
        /// </summary>
        /// <param name="loyaltyCheckGuestRequest">Запрос.</param>
        /// <returns>Ответ.</returns>
        public LoyaltyCheckGuestResponse CheckGuestOperation(LoyaltyCheckGuestRequest loyaltyCheckGuestRequest)
        {
            // Only PHONE and CARD pass this check; any other type throws ArgumentException before
            // any API call, and a CARD identifier is still sent below as user_phone.
            if (loyaltyCheckGuestRequest.IdentifierType != IdentifierType.PHONE && loyaltyCheckGuestRequest.IdentifierType != IdentifierType.CARD)
                throw new ArgumentException($"Loyalty identifier type must be phone only!");
            _logger.Info("Trying to check in api..");

            // The token fetch blocks the calling thread; a null result and an unsuccessful reply
            // both end in code 2041, the latter with the message the helper produced.
            var tokenResponse = _apiClient
                .GetTokenAsync()
                .Result ?? throw new ExternalOperationException(2041, "Failed to obtain authorization token.");
            if (!_externalProcessorHelper.IsSuccessfulResponse(tokenResponse, out var msg))
            {
                throw new ExternalOperationException(2041, msg);
            }

            // The guest is looked up by identifier and the configured store department; a null
            // reply throws 2201 and an unsuccessful one 2041. The guest object itself is not used
            // further, so the check only confirms the lookup succeeds.
            var guest = _apiClient
                .GetAsync<GuestResponse>($"users/info/?token={tokenResponse.Token}&user_phone={loyaltyCheckGuestRequest.Identifier}&store_department_id={Settings.Default.StoreDepartmentId}")
                .Result ?? throw new ExternalOperationException(2201, $"No guests found by {loyaltyCheckGuestRequest.Identifier}.");

            if (!_externalProcessorHelper.IsSuccessfulResponse(guest, out msg))
            {
                throw new ExternalOperationException(2041, msg);
            }
            // Reached only when both the token and guest replies succeeded; verification is
            // reported as not required.
            return new LoyaltyCheckGuestResponse()
            {
                AuthRequiresVerification = false
            };
        }
        /// <summary>
        /// Дополнительная авторизация гостя по данным, которые пользователь вводит на киоске (например, телефон + пароль).
        /// </summary>
        /// <param name="loyaltyIdentifyGuestRequest">Запрос.</param>
        /// <returns>Ответ.</returns>
        public LoyaltyIdentifyGuestResponse IdentifyGuestOperation(LoyaltyIdentifyGuestRequest loyaltyIdentifyGuestRequest)
        {
            // Same identifier-type check as CheckGuestOperation, applied before the token is
            // requested.
            if (loyaltyIdentifyGuestRequest.IdentifierType != IdentifierType.PHONE && loyaltyIdentifyGuestRequest.IdentifierType != IdentifierType.CARD)
                throw new ArgumentException($"Loyalty identifier type must be phone only!");
            Guid orderId = loyaltyIdentifyGuestRequest.OrderId;
            string identifier = loyaltyIdentifyGuestRequest.Identifier;
            var tokenResponse = _apiClient
                .GetTokenAsync()
                .Result ?? throw new ExternalOperationException(2041, "Failed to obtain authorization token.");

            if (!_externalProcessorHelper.IsSuccessfulResponse(tokenResponse, out var msg))
            {
                throw new ExternalOperationException(2041, msg);
            }

            // Same lookup as in CheckGuestOperation; the identifier copied above is used only in
            // the not-found message.
            var guest = _apiClient
                .GetAsync<GuestResponse>($"users/info/?token={tokenResponse.Token}&user_phone={loyaltyIdentifyGuestRequest.Identifier}&store_department_id={Settings.Default.StoreDepartmentId}")
                .Result ?? throw new ExternalOperationException(2201, $"No guests found by {identifier}.");

            if (!_externalProcessorHelper.IsSuccessfulResponse(guest, out msg))
            {
                throw new ExternalOperationException(2041, msg);
            }
            // The whole guest reply is serialized onto the order under AddedGuestExternalDataKey;
            // the hold, apply and cancel operations deserialize it later instead of querying the
            // API again, so they see the points total as it was at this moment.
            var order = PluginContext.Operations.GetOrderById(orderId);
            PluginContext.Operations.AddOrderExternalData(SailPlayLoyaltyPlugin.AddedGuestExternalDataKey, JsonConvert.SerializeObject(guest), false, order, _credentials);
            
            // The wallet gets a new random id on every identification and its balance is the
            // points total; points are enabled only when the total is above zero, so a guest with
            // 0 points gets PointsEnabled false.
            return new LoyaltyIdentifyGuestResponse
            {
                CustomerId = guest.Id.ToString(),
                CustomerName = guest.FirstName,
                CustomerPhone = guest.Phone,
                CustomerEmail = guest.Email,
                WalletToReturn = new WalletToReturn
                {
                    Balance = guest.Points.Total,
                    Id = Guid.NewGuid(),
                    Name = guest.FirstName,
                    Type = "BONUS"
                },
                PointsEnabled = guest.Points.Total>0,
                LockCode = "",
                Verified = true,
                Messages = new List<Message>()
            };
        }
        /// <summary>
        /// Окончание сессии гостя на киоске с очисткой сессий от операций авторизации и сохранения учетных данных гостя.
        /// </summary>
        /// <param name="loyaltyCheckOutRequest">Запрос.</param>
        /// <returns>Ответ.</returns>
        public LoyaltyCheckOutResponse CheckoutGuestOperation(LoyaltyCheckOutRequest loyaltyCheckOutRequest)
        {
            // Any exception inside this block, including an ExternalOperationException raised
            // here, is logged and rethrown wrapped in a new ExternalOperationException with code
            // 2041.
            try
            {
                var order = PluginContext.Operations.GetOrderById(loyaltyCheckOutRequest.OrderId);
               
                
                // Removing the guest data first means later apply calls for this order find no
                // guest and return no discounts.
                PluginContext.Operations.DeleteOrderExternalData(SailPlayLoyaltyPlugin.AddedGuestExternalDataKey, order, _credentials);
                // The order is read again so the discount lookup runs on the order as it stands
                // after the deletion.
                order = PluginContext.Operations.GetOrderById(loyaltyCheckOutRequest.OrderId);
                // Only the first discount of the plugin's discount type is found and removed.
                var appliedDiscount = order.AppliedDiscounts.FirstOrDefault(d => d.Discount.DiscountType.Id.Equals(SailPlayLoyaltyPlugin.DiscountType.Id));
                if (appliedDiscount != null)
                {
                    PluginContext.Operations.DeleteDiscount(appliedDiscount.Discount, order, PluginContext.Operations.GetDefaultCredentials());
                }
                // The remote purchase is deleted only when HoldPaymentOperation stored the
                // created-purchase marker; without it no token is requested and no API call is
                // made.
                if (!string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, SailPlayLoyaltyPlugin.SuccessfulCreatedOrderExternalDataKey)))
                {
                    var tokenResponse = _apiClient
                        .GetTokenAsync()
                        .Result ?? throw new ExternalOperationException(2041, "Failed to obtain authorization token.");

                    if (!_externalProcessorHelper.IsSuccessfulResponse(tokenResponse, out string msg))
                    {
                        throw new ExternalOperationException(2041, msg);
                    }

                    // The purchase to delete is identified by the order id as text together with
                    // the configured store department.
                    PurchaseDeleteRequest purchaseDeleteRequest = new PurchaseDeleteRequest()
                    {
                        Token = tokenResponse.Token,
                        StoreDepartmentId = Settings.Default.StoreDepartmentId,
                        OrderNum = loyaltyCheckOutRequest.OrderId.ToString(),
                    };
                    var purchaseDeleteResponse = _apiClient.PostAsync<PurchaseDeleteRequest, PurchaseDeleteResponse>("purchases/delete/", purchaseDeleteRequest).Result ?? throw new ExternalOperationException(2041, "Failed to delete last created purchase in SailPlay.");
                    if (!_externalProcessorHelper.IsSuccessfulResponse(purchaseDeleteResponse, out msg))
                    {
                        throw new ExternalOperationException(2041, msg);
                    }
                    
                    // The marker is removed only after the remote delete succeeded, so a failed
                    // delete leaves it in place and a later cancel or checkout tries the delete
                    // again.
                    PluginContext.Operations.DeleteOrderExternalData(SailPlayLoyaltyPlugin.SuccessfulCreatedOrderExternalDataKey, order, PluginContext.Operations.GetDefaultCredentials());
                }

                return new LoyaltyCheckOutResponse
                {
                    Messages = new List<Message>()
                };
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                throw new ExternalOperationException(2041, ex);
            }
        }
        /// <summary>
        /// Операция предавторизации начисления/списания бонусов до момента фактической оплаты (документ HoldPayment).
        /// </summary>
        /// <param name="loyaltyHoldAuthRequest">Запрос.</param>
        /// <returns>Ответ.</returns>
        public LoyaltyHoldAuthResponse HoldAuthOperation(LoyaltyHoldAuthRequest loyaltyHoldAuthRequest)
        {
            // Exceptions here are logged and wrapped as in CheckoutGuestOperation; the request is
            // cast to HoldAuthRequest to reach OrderId.
            try
            {
                Guid orderId = ((HoldAuthRequest)loyaltyHoldAuthRequest).OrderId;
                // TryGetOrderById lets a missing order be reported as a 2041
                // ExternalOperationException that names the id.
                var order = PluginContext.Operations.TryGetOrderById(orderId) ?? throw new ExternalOperationException(2041, $"Cannot get order by id: {orderId}");

                // The guest must have been identified for this order; missing data is an error
                // here, unlike in the apply operation, which returns an empty result instead.
                var guestExternalData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, SailPlayLoyaltyPlugin.AddedGuestExternalDataKey);
                if (string.IsNullOrEmpty(guestExternalData))
                    throw new ExternalOperationException(2041, $"Order not contains identify external data!");
                var guest = JsonConvert.DeserializeObject<GuestResponse>(guestExternalData) ?? throw new ExternalOperationException(2041, $"Cannot deserialize order external data to type {nameof(GuestResponse)}");

                var tokenResponse = _apiClient
                        .GetTokenAsync()
                        .Result ?? throw new ExternalOperationException(2041, "Failed to obtain authorization token.");

                if (!_externalProcessorHelper.IsSuccessfulResponse(tokenResponse, out string msg))
                {
                    throw new ExternalOperationException(2041, msg);
                }

                // The light calculation is built from the current order and the phone stored with
                // the guest data.
                CalculateLightRequest calculateLightRequest = new CalculateLightRequest(tokenResponse.Token, order, guest.Phone);

                // This reply is not passed through the helper check, and its Cart is read directly
                // below.
                var calculateLightResponse = _apiClient.PostAsync<CalculateLightRequest, CalculateLightResponse>("marketing-actions/calc/light/", calculateLightRequest).Result;
                // Amounts sent back are the API values multiplied by 100: a
                // TotalDiscountPointsMaxForUser of 150 becomes a MaxSum of 15000, and a stored
                // points total of 80 becomes Points 8000. Points come from the guest data saved at
                // identification, not from a new lookup.
                var response = new LoyaltyHoldAuthResponse();
                ((HoldAuthResponse)response).PaymentTypeId = Guid.Parse(SailPlayLoyaltyPlugin.PaymentType.Id.ToString());
                ((HoldAuthResponse)response).ExtPaymentValidate = "";
                ((HoldAuthResponse)response).MaxSum = calculateLightResponse.Cart.TotalDiscountPointsMaxForUser * 100;
                ((HoldAuthResponse)response).Points = guest.Points.Total * 100;
                ((HoldAuthResponse)response).PointsEquiv = 0;
                ((HoldAuthResponse)response).Messages = new List<Message>();
                ((HoldAuthResponse)response).PaymentSystemKey = SailPlayLoyaltyPlugin.PaymentProcessor.PaymentSystemKey;
                return response;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                throw new ExternalOperationException(2041, ex);
            }
        }
        /// <summary>
        /// Расчет и применение скидок и подарков к текущей сессии гостя.
        /// </summary>
        /// <param name="loyaltyApplyDiscountsAndGiftedProductsRequest">Запрос.</param>
        /// <returns>Ответ.</returns>
        public LoyaltyApplyDiscountsAndGiftedProductsResponse ApplyDiscountsAndGiftedProductsOperation(LoyaltyApplyDiscountsAndGiftedProductsRequest loyaltyApplyDiscountsAndGiftedProductsRequest)
        {
            // Returns the empty result (null discounts and gifts) whenever nothing is applied;
            // exceptions are logged and wrapped, except EntityUsingException, which is retried.
            try
            {
                var result = new LoyaltyApplyDiscountsAndGiftedProductsResponse
                {
                    GiftedProducts = null,
                    Discounts = null,
                    Messages = new List<Message>()
                };

                Guid orderId = loyaltyApplyDiscountsAndGiftedProductsRequest.OrderId;
                // A missing order throws before any external data or API call is touched.
                var order = PluginContext.Operations.TryGetOrderById(orderId) ?? throw new ExternalOperationException(2041, $"Cannot get order by id: {orderId}");
               
                var guestExternalData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, SailPlayLoyaltyPlugin.AddedGuestExternalDataKey);
                // A missing identified guest is not an error here: the order simply gets no
                // loyalty discount.
                if (string.IsNullOrEmpty(guestExternalData))
                {
                    return result;
                }

                var guest = JsonConvert.DeserializeObject<GuestResponse>(guestExternalData) ?? throw new ExternalOperationException(2041, $"Cannot deserialize order external data to type {nameof(GuestResponse)}");

                var tokenResponse = _apiClient
                        .GetTokenAsync()
                        .Result ?? throw new ExternalOperationException(2041, "Failed to obtain authorization token.");

                if (!_externalProcessorHelper.IsSuccessfulResponse(tokenResponse, out string msg))
                {
                    throw new ExternalOperationException(2041, msg);
                }

                // Any loyalty discount already on the order is removed first so the calculation
                // runs on prices without it, and the order is re-read to reflect the removal.
                var existingDiscounts = order.AppliedDiscounts.FirstOrDefault(d => d.Discount.DiscountType.Id.Equals(SailPlayLoyaltyPlugin.DiscountType.Id));
                if (existingDiscounts != null)
                {
                    PluginContext.Operations.DeleteDiscount(existingDiscounts.Discount, order, PluginContext.Operations.GetDefaultCredentials());
                    _logger.Info($"AppliedDiscountItem \"{existingDiscounts.Discount.DiscountType.Name}\" deleted from order.");
                    order = PluginContext.Operations.GetOrderById(orderId);                  
                }
               
                // The calculation uses the order after the old discount was removed; its reply
                // must pass the helper check before any discount is applied.
                CalculateLightRequest calculateLightRequest = new CalculateLightRequest(tokenResponse.Token, order, guest.Phone);
               
                var calculateLightResponse = _apiClient.PostAsync<CalculateLightRequest, CalculateLightResponse>("marketing-actions/calc/light/", calculateLightRequest).Result;
                if (!_externalProcessorHelper.IsSuccessfulResponse(calculateLightResponse, out msg))
                {
                    throw new ExternalOperationException(2041, msg);
                }
                calculateLightResponse.Cart.Positions.ForEach(p =>
                {
                    // Prices come back with a dot as the decimal separator and are switched to a
                    // comma (the discount helper reads either); the same reply is also what gets
                    // stored on the order below.
                    p.Price = p.Price.Replace(".", ",");
                    p.NewPrice = p.NewPrice.Replace(".", ",");
                });
                
                // The helper receives the order and the reply with converted prices; a null result
                // leaves the response empty and stores no calculation data.
                var applyDiscountForOrderItemsResult = _discountHelper.ApplyDiscountForOrderItems(order, calculateLightResponse);
                // Re-read so the external-data checks below work on a freshly read order after the
                // helper's work.
                order = PluginContext.Operations.GetOrderById(orderId);
                if (applyDiscountForOrderItemsResult != null)
                {
                    // An earlier calculation result is deleted before the new one is added, so the
                    // key holds only the latest reply, which HoldPaymentOperation later builds the
                    // purchase from.
                    if (!string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, SailPlayLoyaltyPlugin.CalculateResultExternalDataKey)))
                    {
                        PluginContext.Operations.DeleteOrderExternalData(SailPlayLoyaltyPlugin.CalculateResultExternalDataKey, order, PluginContext.Operations.GetDefaultCredentials());
                        order = PluginContext.Operations.GetOrderById(orderId);
                    }
                    // ReferenceLoopHandling.Ignore makes Json.NET skip self-referencing members
                    // instead of throwing during serialization.
                    var serializedObject = JsonConvert.SerializeObject(calculateLightResponse, new JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
                    PluginContext.Operations.AddOrderExternalData(SailPlayLoyaltyPlugin.CalculateResultExternalDataKey, serializedObject, false, order, PluginContext.Operations.GetDefaultCredentials());

                    // Once a discount was applied, gifted products are an empty list rather than
                    // null, and the single discount from the helper is returned.
                    var successResult = new LoyaltyApplyDiscountsAndGiftedProductsResponse
                    {
                        GiftedProducts = new List<GiftedProduct>(),
                        Discounts = new List<Discount> { applyDiscountForOrderItemsResult },
                        Messages = new List<Message>()
                    };
                    return successResult;
                }
                return result;
            }
            catch (EntityUsingException ex)
            {
                // Retry limit: the counter starts at 0, attempts 1 to 5 each wait 2 seconds and
                // call the method again with the same request, and the next EntityUsingException
                // with the counter at 5 is logged, wrapped and thrown. Because the counter is
                // static, failures from earlier calls count toward the same limit.
                if (_retryAttempt >= 5)
                {
                    _logger.Error($"{ex}");
                    throw new ExternalOperationException(2041, ex);
                }

                _retryAttempt++;
                _logger.Error($"EntityUsingException: {ex.Message}");
                _logger.Warn($"Attempt: {_retryAttempt}");
                // Thread.Sleep blocks the calling thread for the full 2 seconds before the retry
                // starts.
                Thread.Sleep(2000);

                // Recursive call with the same request.
                return ApplyDiscountsAndGiftedProductsOperation(loyaltyApplyDiscountsAndGiftedProductsRequest);
            }
            catch (Exception ex)
            {
                // All other failures, including ExternalOperationExceptions thrown above, are
                // logged and wrapped with code 2041.
                PluginContext.Log.Error($"{ex}");
                throw new ExternalOperationException(2041, ex);
            }
        }
        /// <summary>
        /// Подтверждение холда на списание/начисление (документ HoldPayment).
        /// </summary>
        /// <param name="loyaltyHoldPaymentRequest">Запрос.</param>
        /// <returns>Ответ.</returns>
        public LoyaltyHoldPaymentResponse HoldPaymentOperation(LoyaltyHoldPaymentRequest loyaltyHoldPaymentRequest)
        {
            // This method has no try/catch, so exceptions from the API client or order operations
            // reach the caller as thrown.
            string paymentSystemKey = ((HoldPaymentRequest)loyaltyHoldPaymentRequest).PaymentSystemKey;
            var order = PluginContext.Operations.TryGetOrderById(((HoldPaymentRequest)loyaltyHoldPaymentRequest).OrderId) ?? throw new ExternalOperationException(2041, $"Cannot get order by id: {((HoldPaymentRequest)loyaltyHoldPaymentRequest).OrderId}");
            var guestExternalData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, SailPlayLoyaltyPlugin.AddedGuestExternalDataKey);
            // The request sum is divided by 100 and truncated to int: a PaymentSum of 12345 gives
            // 123.45 and then 123, and the approved sum returned at the end is 123 * 100 = 12300.
            int sum = (int) ((decimal)((HoldPaymentRequest)loyaltyHoldPaymentRequest).PaymentSum / (decimal)100);
            // A hold requires the guest data saved by IdentifyGuestOperation; without it the
            // method throws before recording anything.
            if (string.IsNullOrEmpty(guestExternalData))
            {
                throw new ExternalOperationException(2041, $"Order is not contains info about guest checkin in order!");
            }
            // The order id is recorded in ClosedOrders at this point, before the guest data is
            // parsed and before any API call.
            SailPlayLoyaltyPlugin.ClosedOrders.Add(order.Id);
            var guest = JsonConvert.DeserializeObject<GuestResponse>(guestExternalData) ?? throw new ExternalOperationException(2041, "Error reciving guest from order.");
            CalculateLightResponse calculateLightResponse = null;
            // When the loyalty discount is on the order, the stored calculation reply is required
            // and the purchase is built from it; otherwise the purchase is built from the order
            // itself. A discount without stored calculation data throws.
            if (order.AppliedDiscounts.Any(d => d.Discount.DiscountType.Id.Equals(SailPlayLoyaltyPlugin.DiscountType.Id)))
            {
                var calculateResultExternalData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, SailPlayLoyaltyPlugin.CalculateResultExternalDataKey);
                if (string.IsNullOrEmpty(calculateResultExternalData))
                {
                    throw new ExternalOperationException(2041, $"Order is not contains info about calculate result data!");
                }
                calculateLightResponse = JsonConvert.DeserializeObject<CalculateLightResponse>(calculateResultExternalData) ?? throw new ExternalOperationException(2041, "Error reciving calculate data from order.");
            }
            var tokenResponse = _apiClient.GetTokenAsync().Result ?? throw new ExternalOperationException(2041, "Error reciving token.");

            if (!_externalProcessorHelper.IsSuccessfulResponse(tokenResponse, out string msg))
            {
                throw new ExternalOperationException(2041, msg);
            }
            PurchaseNewRequest purchaseNewRequest;
            PurchaseNewResponse purchaseNewResponse;
            // An earlier purchase for this order is deleted first and its marker removed, so
            // repeating the hold for the same order deletes the earlier remote purchase before
            // creating a new one.
            if (!string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, SailPlayLoyaltyPlugin.SuccessfulCreatedOrderExternalDataKey)))
            {
                PurchaseDeleteRequest purchaseDeleteRequest = new PurchaseDeleteRequest()
                {
                    Token = tokenResponse.Token,
                    StoreDepartmentId = Settings.Default.StoreDepartmentId,
                    OrderNum = order.Id.ToString(),
                };
                var purchaseDeleteResponse = _apiClient.PostAsync<PurchaseDeleteRequest, PurchaseDeleteResponse>("purchases/delete/", purchaseDeleteRequest).Result;
                if (!_externalProcessorHelper.IsSuccessfulResponse(purchaseDeleteResponse, out msg))
                {
                    throw new ExternalOperationException(2041, "Error delete purchase from SailPlay: " + msg);
                }
                PluginContext.Operations.DeleteOrderExternalData(SailPlayLoyaltyPlugin.SuccessfulCreatedOrderExternalDataKey, order, PluginContext.Operations.GetDefaultCredentials());
                order = PluginContext.Operations.GetOrderById(order.Id);
            }
            // Both constructors get the token, the guest's phone and the truncated sum; the first
            // takes the order id together with the stored calculation, the second the whole order.
            purchaseNewRequest = calculateLightResponse != null
                    ? new PurchaseNewRequest(
                        tokenResponse.Token,
                        order.Id,
                        calculateLightResponse,
                        guest.Phone,
                        sum)
                    : new PurchaseNewRequest(
                        tokenResponse.Token,
                        order,
                        guest.Phone,
                        sum);
            purchaseNewResponse = _apiClient.PostAsync<PurchaseNewRequest, PurchaseNewResponse>("purchases/new/", purchaseNewRequest).Result ?? throw new ExternalOperationException(2041, "Failed create purchase to SailPlay.");

            // On failure an error message is added through AddErrorMessage besides the exception,
            // and no marker or payment item is added to the order.
            if (!_externalProcessorHelper.IsSuccessfulResponse(purchaseNewResponse, out msg))
            {
                PluginContext.Operations.AddErrorMessage(Resources.PurchaseCreateError, "SailPlayLoyaltyPlugin");
                throw new ExternalOperationException(2041, msg);
            }
            // The marker that a purchase was created is saved once the service accepted it; a later
            // cancel or checkout deletes the remote purchase by it.
            PluginContext.Operations.AddOrderExternalData(SailPlayLoyaltyPlugin.SuccessfulCreatedOrderExternalDataKey, $"{order.Id}", false, order, PluginContext.Operations.GetDefaultCredentials());
            order = PluginContext.Operations.GetOrderById(order.Id);

            
                
            _logger.Info($"Trying to add payment item with sum {sum} to order id: {order.Id} number: {order.Number}");
            // The payment item and the transaction data key holding the guest id are added in one
            // edit session and submitted together with the instance credentials.
            var editSession = PluginContext.Operations.CreateEditSession();
            order = PluginContext.Operations.GetOrderById(order.Id);
            // The payment amount is the truncated sum, not the scaled ApprovedSum returned to the
            // kiosk.
            editSession.AddExternalPaymentItem(sum, false, null, null, SailPlayLoyaltyPlugin.PaymentType, order, null);
            editSession.AddOrderExternalData(SailPlayLoyaltyPlugin.SuccessfulTransactionExternalDataKey, guest.Id.ToString(), false, order);
            PluginContext.Operations.SubmitChanges(editSession, _credentials);
       
            // PaymentSystemKey echoes the key from the request, and ApprovedSum rescales the
            // truncated sum by 100.
            return new LoyaltyHoldPaymentResponse()
            {
                PaymentSystemKey = paymentSystemKey,
                ApprovedSum = sum*100,
                Receipt = null,
                AdditionalInfo = new AdditionalInfo()
                {
                    OrderId = order.Id,
                },
                Messages = new List<Message>()
            };
        }
        /// <summary>
        /// Отмена холда на списание/начисление глобально (документ HoldPayment).
        /// </summary>
        /// <param name="loyaltyCancelPaymentRequest">Запрос.</param>
        /// <returns>Ответ.</returns>
        public LoyaltyCancelPaymentResponse CancelPaymentOperation(LoyaltyCancelPaymentRequest loyaltyCancelPaymentRequest)
        {
            // Like HoldPaymentOperation, this method has no try/catch, so failures reach the
            // caller unwrapped.
            Guid orderId = ((CancelPaymentRequest)loyaltyCancelPaymentRequest).OrderId;
            var order = PluginContext.Operations.TryGetOrderById(orderId) ?? throw new ExternalOperationException(2041, $"Cannot get order by id: {orderId}");

            // Cancelling requires identified-guest data on the order and throws without it, even
            // when there is no purchase or payment to undo.
            var loyaltyExternalData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, SailPlayLoyaltyPlugin.AddedGuestExternalDataKey);
            if (string.IsNullOrEmpty(loyaltyExternalData))
                throw new ExternalOperationException(2041, "Order is not contains info about guest checkin in order!");
            var loyaltyGuest = JsonConvert.DeserializeObject<GuestResponse>(loyaltyExternalData) ?? throw new ExternalOperationException(2041, "Error reciving guest from order.");


            var tokenResponse = _apiClient.GetTokenAsync().Result ?? throw new ExternalOperationException(2041, "Error reciving token.");

            if (!_externalProcessorHelper.IsSuccessfulResponse(tokenResponse, out string msg))
            {
                throw new ExternalOperationException(2041, msg);
            }

            // Same remote delete as in CheckoutGuestOperation, guarded by the created-purchase
            // marker; the marker is removed only after the delete succeeded.
            if (!string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, SailPlayLoyaltyPlugin.SuccessfulCreatedOrderExternalDataKey)))
            {
                PurchaseDeleteRequest purchaseDeleteRequest = new PurchaseDeleteRequest()
                {
                    Token = tokenResponse.Token,
                    StoreDepartmentId = Settings.Default.StoreDepartmentId,
                    OrderNum = order.Id.ToString(),
                };
                var purchaseDeleteResponse = _apiClient.PostAsync<PurchaseDeleteRequest, PurchaseDeleteResponse>("purchases/delete/", purchaseDeleteRequest).Result;
                if (!_externalProcessorHelper.IsSuccessfulResponse(purchaseDeleteResponse, out msg))
                {
                    throw new ExternalOperationException(2041, "Error delete purchase from SailPlay: " + msg);
                }
                PluginContext.Operations.DeleteOrderExternalData(SailPlayLoyaltyPlugin.SuccessfulCreatedOrderExternalDataKey, order, PluginContext.Operations.GetDefaultCredentials());
                order = PluginContext.Operations.GetOrderById(order.Id);
            }
            // Only the first payment item of the plugin's payment type is deleted, and only when
            // present, so an order without such a payment still cancels successfully.
            IPaymentItem loyaltyPaymentItem = order.Payments.FirstOrDefault(p => p.Type.Id == SailPlayLoyaltyPlugin.PaymentType.Id);
            if (loyaltyPaymentItem != null)
            {
                _logger.Info($"Trying deleting payment item from order id: {order.Id} number: {order.Number}");
                PluginContext.Operations.DeleteExternalPaymentItem(loyaltyPaymentItem, order, _credentials);
                order = PluginContext.Operations.GetOrderById(order.Id);
            }
            // Status is always OK when the method returns; the transaction id is taken straight
            // from the request's HoldPaymentResponse.
            var response = new LoyaltyCancelPaymentResponse();
            ((StatusResponse)response).Status = "OK";
            ((CancelPaymentResponse)response).Messages = new List<Message>();
            ((CancelPaymentResponse)response).TransactionId = loyaltyCancelPaymentRequest.HoldPaymentResponse;
            return response;
        }

        /// <summary>
        /// Добавление купона.
        /// </summary>
        /// <param name="loyaltyAddCouponRequest">Запрос.</param>
        /// <returns>Ответ.</returns>
        [MethodNotImplemented(null)]
        public LoyaltyAddCouponResponse AddCouponOperation(LoyaltyAddCouponRequest loyaltyAddCouponRequest)
        {
            // Always throws NotImplementedException, as do the other operations marked with
            // MethodNotImplemented below.
            throw new NotImplementedException();
        }
        /// <summary>
        /// Регистрация нового гостя.
        /// </summary>
        /// <param name="loyaltyRegisterGuestRequest">Запрос.</param>
        /// <returns>Ответ.</returns>
        [MethodNotImplemented(null)]
        public LoyaltyRegisterGuestResponse RegisterGuestOperation(LoyaltyRegisterGuestRequest loyaltyRegisterGuestRequest)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Запрос проверочного кода.
        /// </summary>
        /// <param name="loyaltyRequestCodeRequest">Запрос.</param>
        /// <returns>Ответ.</returns>
        [MethodNotImplemented(null)]
        public LoyaltyRequestCodeResponse RequestCodeOperation(LoyaltyRequestCodeRequest loyaltyRequestCodeRequest)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Верификация кода по отправленному с бэкофиса.
        /// </summary>
        /// <param name="loyaltyVerifyCodeRequest">Запрос.</param>
        /// <returns>Ответ.</returns>
        [MethodNotImplemented(null)]
        public LoyaltyVerifyCodeResponse VerifyCodeOperation(LoyaltyVerifyCodeRequest loyaltyVerifyCodeRequest)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Смена заказа.
        /// </summary>
        /// <param name="loyaltyOrderChangedRequest">Запрос.</param>
        /// <returns>Ответ.</returns>
        [MethodNotImplemented(null)]
        public LoyaltyOrderChangedResponse OrderChangedOperation(LoyaltyOrderChangedRequest loyaltyOrderChangedRequest)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Операция выполняет запрос на получение изображения необходимого размера.
        /// </summary>
        /// <param name="getImageRequest">Запрос с типом и размерами необходимого изображения.</param>
        /// <returns>Ответ.</returns>
        [MethodNotImplemented(null)]
        public GetImageResponse GetImageOperation(GetImageRequest getImageRequest)=> throw new NotImplementedException();
        /// <summary>
        /// Операция выполняет запрос на выбор предложений.
        /// </summary>
        /// <param name="selectOffersRequest">Запрос.</param>
        /// <returns>Объект содержащий ответ.</returns>
        [MethodNotImplemented(null)]
        public SelectOffersResponse SelectOffersOperation(SelectOffersRequest selectOffersRequest) => throw new NotImplementedException();
    }
}
