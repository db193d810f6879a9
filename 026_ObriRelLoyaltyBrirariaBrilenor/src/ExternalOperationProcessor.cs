/*
 * Implements the kiosk loyalty operations against a remote loyalty API and keeps guest and
 * transaction state on the order as JSON external data. IdentifyGuestOperation looks up the card
 * and stores the client info under AddedGuestExternalData. HoldAuthOperation and
 * HoldPaymentOperation read that record to check or add a purchase, and HoldPaymentOperation then
 * adds an external payment item and stores a SuccessfulTransactionExternalData record.
 * CancelPaymentOperation reads that record to refund and remove the payment, and
 * CheckoutGuestOperation deletes the guest record. Calls through the API client block on their
 * tasks' Result.
 */
using System;
using System.Linq;
using System.Reflection;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Attributes;
using Get.Component.KioskExternalOperations.Models;
using Get.Component.KioskExternalOperations.Models.Common;
using Get.Component.KioskExternalOperations.Models.Common.Requests;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using Get.Component.KioskExternalOperations.Models.Loyalty;
using Get.Component.KioskExternalOperations.Models.Loyalty.DTOs;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using ObriRel.Loyalty.Briraria.Brilenor.ApiClient;
using ObriRel.Loyalty.Briraria.Brilenor.ApiClient.Dtos;
using ObriRel.Loyalty.Briraria.Brilenor.Core;
using ObriRel.Loyalty.Briraria.Brilenor.Models;
using ObriRel.Loyalty.Briraria.Brilenor.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Extensions;

namespace ObriRel.Loyalty.Briraria.Brilenor
{
    public class ExternalOperationProcessor : ILoyaltyExternalOperationsProcessor
    {
        private readonly IPluginLogger _logger;
        private readonly IApiClient _apiClient;
        private readonly IExternalProcessorHelper _externalProcessorHelper;

        /// <summary>
        /// Taken from the plugin context when the instance is created; since the processor is a
        /// singleton, these credentials are reused for every order change made here.
        /// </summary>
        private readonly ICredentials _credentials = PluginContext.Operations.GetDefaultCredentials();

        public ExternalOperationProcessor(IPluginLogger logger, IApiClient apiClient, IExternalProcessorHelper externalProcessorHelper)
        {
            _logger = logger;
            _apiClient = apiClient;
            _externalProcessorHelper = externalProcessorHelper;
        }

        /// <summary>
        /// Static and set by InitializeExternalPluginOperation; it stays null until that operation
        /// has run.
        /// </summary>
        public static IPaymentType PaymentTypeKiosk { get; private set; }

        public LoyaltyIdentifyGuestResponse IdentifyGuestOperation(LoyaltyIdentifyGuestRequest loyaltyIdentifyGuestRequest)
        {
            // Only card identifiers are accepted, and any other type fails before a remote call is
            // made.
            if (loyaltyIdentifyGuestRequest.IdentifierType != Get.Component.KioskExternalOperations.Enums.IdentifierType.CARD)
                throw new ArgumentException("Loyalty identifier type must be card only!");

            var orderId = loyaltyIdentifyGuestRequest.OrderId;
            var identifier = loyaltyIdentifyGuestRequest.Identifier;

            // Blocks on the async GET; a null result means no guest and becomes error 2201.
            var responce = _apiClient
                .GetAsync<ClientInfoResponse>($"cashdesk/client/info?ClientGUID={loyaltyIdentifyGuestRequest.Identifier}&ShopGUID={Settings.Default.ShopId}")
                .Result ?? throw new ExternalOperationException(2201, $"No guests found by {identifier}.");

            var order = PluginContext.Operations.GetOrderById(orderId);
            // The whole response is stored as JSON under this key; HoldAuthOperation and
            // HoldPaymentOperation deserialize it back into ClientInfoResponse, and
            // CheckoutGuestOperation removes it.
            PluginContext.Operations.AddOrderExternalData("AddedGuestExternalData",
               JsonConvert.SerializeObject(responce), false,
               order,
               _credentials);

            // The wallet Id is a fresh Guid on every call, and points count as enabled only when
            // the balance is above zero, e.g. Points 0 gives PointsEnabled false.
            return new LoyaltyIdentifyGuestResponse
            {
                CustomerId = responce.ClientGUID.ToString(),
                CustomerName = responce.Name,
                WalletToReturn = new WalletToReturn
                {
                    Balance = responce.Points,
                    Id = Guid.NewGuid(),
                    Name = responce.Name,
                    Type = "BONUS"
                },
                PointsEnabled = responce.Points > 0,
                LockCode = "",
                Verified = true,
            };
        }

        public InitializeExternalPluginResponse InitializeExternalPluginOperation(InitializeExternalPluginRequest initializeExternalPluginRequest)
        {
            // The version reported back comes from the assembly that contains Tseh85LoyaltyPlugin.
            var pluginVersion = Assembly.GetAssembly(typeof(Tseh85LoyaltyPlugin)).GetName();
            var isSupportedPluginVersion = initializeExternalPluginRequest.KioskPluginVersion >= initializeExternalPluginRequest.MinimalSupportedKioskPluginVersion;
            // On an unsupported version the plugin is asked to shut down, but the method still
            // continues, sets the payment type and returns Compatible false.
            if (!isSupportedPluginVersion)
                PluginContext.Shutdown(string.Format("Unsupported kiosk plugin version. Current version: {0}, min version: {1}", initializeExternalPluginRequest.KioskPluginVersion, initializeExternalPluginRequest.MinimalSupportedKioskPluginVersion));

            // Stores the kiosk payment type in the static property so it can be read through
            // PaymentTypeKiosk.
            PaymentTypeKiosk = PluginContext.Operations.GetPaymentTypeById(initializeExternalPluginRequest.KioskPaymentTypeId);

            PluginContext.Log.Info($"[InitializeExternalPluginOperation] PaymentTypeKiosk {initializeExternalPluginRequest.KioskPaymentTypeId}");
            // Sets the helper's IsSecondBlockReady flag only after the payment type has been
            // loaded.
            _externalProcessorHelper.IsSecondBlockReady = true;

            return new InitializeExternalPluginResponse
            {
                Compatible = isSupportedPluginVersion,
                ExternalPluginVersion = $@"{pluginVersion.Version}"
            };
        }

        public LoyaltyHoldAuthResponse HoldAuthOperation(LoyaltyHoldAuthRequest loyaltyHoldAuthRequest)
        {
            var orderId = loyaltyHoldAuthRequest.OrderId;
            // A missing order becomes error 2041 here instead of a null reference later.
            var order = PluginContext.Operations.TryGetOrderById(orderId) ??
                        throw new ExternalOperationException(2041,
                            $"Cannot get order by id: {orderId}");

            // The guest record written by IdentifyGuestOperation must exist; without it the hold
            // is refused before the availability check or any remote call.
            var externalData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "AddedGuestExternalData");

            if (string.IsNullOrEmpty(externalData))
                throw new ExternalOperationException(2041,
                    "Order not contains identify external data!");

            // When bonus payment is unavailable the method does not throw: it returns zero MaxSum
            // and Points with an error message and echoes the request's PaymentSystemKey.
            if (!_externalProcessorHelper.IsBonusPaymentAvailable())
            {
                return new LoyaltyHoldAuthResponse
                {
                    PaymentTypeId = Tseh85LoyaltyPlugin.Tseh85LoyaltyPaymentType.Id,
                    ExtPaymentValidate = "",
                    MaxSum = 0,
                    Points = 0,
                    PointsEquiv = 0,
                    PaymentSystemKey = loyaltyHoldAuthRequest.PaymentSystemKey,
                    Messages = new System.Collections.Generic.List<Message>
                    {
                        new Message
                        {
                            Level = MessageLevel.Error,
                            Text = Resources.BonusPaymentUnavailable
                        }
                    }
                };
            }

            var clientInfo = JsonConvert.DeserializeObject<ClientInfoResponse>(externalData);

            if (clientInfo == null)
            {
                throw new ExternalOperationException(2041,
                    "Cannot deserialize order external data to type ClientInfoResponse");
            }

            var points = clientInfo.Points;
            // Starts from the balance cached at identification time, not from a freshly fetched
            // balance.
            var basePurchaseRequest = new BasePurchaseRequest(clientInfo.ClientGUID, order, points);
            var response = _apiClient.PostAsync<BasePurchaseRequest, BasePurchaseResponse>
                    ("cashdesk/purchase/check", basePurchaseRequest).Result;

            string errorMessage;
            // A failed response is tolerated when the helper can parse an available bonus amount
            // out of the error message, and that parsed value then replaces points. On success,
            // short-circuiting skips the parse and points keeps the cached balance.
            if (!_externalProcessorHelper.IsSuccessfulResponse(response, out errorMessage) &&
                !_externalProcessorHelper.ParseAvailableBonusesFromErrorMessage(errorMessage, out points))
            {
                // Reports the response's own ErrorMessage through the plugin operations, then
                // throws with the helper's message, which may differ from it.
                PluginContext.Operations.AddErrorMessage(response?.ErrorMessage, nameof(Tseh85LoyaltyPlugin), null);
                throw new ExternalOperationException(2041, errorMessage);
            }

            // Points are scaled by 100 for the kiosk, e.g. 15 points gives MaxSum and Points of
            // 1500; HoldPaymentOperation divides by 100 again.
            return new LoyaltyHoldAuthResponse
            {
                PaymentTypeId = Tseh85LoyaltyPlugin.Tseh85LoyaltyPaymentType.Id,
                ExtPaymentValidate = "",
                MaxSum = points * 100,
                Points = points * 100,
                PointsEquiv = 0
            };
        }

        public LoyaltyHoldPaymentResponse HoldPaymentOperation(LoyaltyHoldPaymentRequest loyaltyHoldPaymentRequest)
        {
            var paymentSystemKey = loyaltyHoldPaymentRequest.PaymentSystemKey;
            var paymentSum = loyaltyHoldPaymentRequest.PaymentSum;

            var order = PluginContext.Operations.TryGetOrderById(loyaltyHoldPaymentRequest.OrderId);
            // Reverses the scaling from HoldAuthOperation, e.g. a PaymentSum of 1550 gives sum
            // 15.5.
            decimal sum = decimal.Parse(paymentSum.ToString()) / 100;

            var externalData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "AddedGuestExternalData");
            if (string.IsNullOrEmpty(externalData))
            {
                throw new ExternalOperationException(2041, "Order is not contains info about guest checkin in order!");
            }

            var clientInfo = JsonConvert.DeserializeObject<ClientInfoResponse>(externalData);
            // The API receives only the whole-number part: for sum 15.5, (int)sum is 15, while the
            // payment item below is added with 15.5.
            var basePurchaseRequest = new BasePurchaseRequest(clientInfo.ClientGUID, order, (int)sum);
            var response = _apiClient.PostAsync<BasePurchaseRequest, BasePurchaseResponse>
                ("cashdesk/purchase/add", basePurchaseRequest).Result;

            string errorMessage;
            // Unlike HoldAuthOperation there is no fallback parse here; any unsuccessful response
            // reports the API error and throws before the order is changed.
            if (!_externalProcessorHelper.IsSuccessfulResponse(response, out errorMessage))
            {
                PluginContext.Operations.AddErrorMessage(response?.ErrorMessage, nameof(Tseh85LoyaltyPlugin), null);
                throw new ExternalOperationException(2041, errorMessage);
            }

            _logger.Info($"Trying to add payment item with sum {sum} to order id: {order.Id} number: {order.Number}");

            // The payment item and the transaction record go into one edit session and are
            // submitted together with the stored credentials.
            IEditSession session = PluginContext.Operations.CreateEditSession();
            // Re-reads the order after the remote call so the session edits its current state.
            order = PluginContext.Operations.GetOrderById(order.Id);
            session.AddExternalPaymentItem(sum, false, null, null, Tseh85LoyaltyPlugin.Tseh85LoyaltyPaymentType,
                order);

            // CancelPaymentOperation later reads this record to find the client to refund.
            session.AddOrderExternalData("SuccessfulTransactionExternalData",
                JsonConvert.SerializeObject(new SuccessfulTransaction(clientInfo.ClientGUID, (int)sum)), false, order);

            PluginContext.Operations.SubmitChanges(session, _credentials);

            // ApprovedSum echoes the requested PaymentSum, still in the scaled units.
            return new LoyaltyHoldPaymentResponse
            {
                PaymentSystemKey = paymentSystemKey,
                ApprovedSum = paymentSum,
                Receipt = null,
                AdditionalInfo = new AdditionalInfo
                {
                    OrderId = order.Id
                },
                TransactionData = new TransactionData()
            };
        }

        public LoyaltyCheckGuestResponse CheckGuestOperation(LoyaltyCheckGuestRequest loyaltyCheckGuestRequest)
        {
            // Same card-only rule as IdentifyGuestOperation.
            if (loyaltyCheckGuestRequest.IdentifierType != Get.Component.KioskExternalOperations.Enums.IdentifierType.CARD)
                throw new ArgumentException("Loyalty identifier type must be card only!");

            _logger.Info("Trying to check in api..");
            // Same lookup as identification, but nothing is written to the order; a null result
            // gives 2201 and an unsuccessful one gives 2041.
            var response = _apiClient
                .GetAsync<ClientInfoResponse>($"cashdesk/client/info?ClientGUID={loyaltyCheckGuestRequest.Identifier}&ShopGUID={Settings.Default.ShopId}")
                .Result ?? throw new ExternalOperationException(2201, $"No guests found by {loyaltyCheckGuestRequest.Identifier}.");

            string errorMessage;
            if (!_externalProcessorHelper.IsSuccessfulResponse(response, out errorMessage))
            {
                throw new ExternalOperationException(2041, errorMessage);
            }

            // Verification is never requested for a guest that was found.
            return new LoyaltyCheckGuestResponse { AuthRequiresVerification = false };
        }

        public LoyaltyCheckOutResponse CheckoutGuestOperation(LoyaltyCheckOutRequest loyaltyCheckOutRequest)
        {
            // Removes only the guest record; a SuccessfulTransactionExternalData record, if
            // present, is left on the order.
            var order = PluginContext.Operations.GetOrderById(loyaltyCheckOutRequest.OrderId);
            PluginContext.Operations.DeleteOrderExternalData("AddedGuestExternalData", order, _credentials);
            return new LoyaltyCheckOutResponse();
        }

        public LoyaltyCancelPaymentResponse CancelPaymentOperation(LoyaltyCancelPaymentRequest loyaltyCancelPaymentRequest)
        {
            var order = PluginContext.Operations.GetOrderById(loyaltyCancelPaymentRequest.OrderId);
            // Requires the record written by HoldPaymentOperation; without it nothing is refunded.
            var externalData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "SuccessfulTransactionExternalData");
            if (string.IsNullOrEmpty(externalData))
            {
                throw new ExternalOperationException(2041, "Order is not contains info about successful transaction in order!");
            }

            var transaction = JsonConvert.DeserializeObject<SuccessfulTransaction>(externalData);
            // The refund is requested by client id before the payment item is looked up, so it has
            // already been sent if the checks below throw.
            var response = _externalProcessorHelper.RefundOrder(transaction.ClientId);

            if (!_externalProcessorHelper.IsSuccessfulResponse(response, out string errorMessage))
            {
                throw new ExternalOperationException(2041, errorMessage);
            }

            // Takes the first external payment of the plugin's own payment type and ignores all
            // other payments.
            var paymentItem = order.Payments.FirstOrDefault(p =>
                p.IsExternal && p.Type.Id == Tseh85LoyaltyPlugin.Tseh85LoyaltyPaymentType.Id);
            if (paymentItem == null)
            {
                _logger.Info($"Order {order.Id} does not contain external payment item to delete.");
                // With no matching payment item, the transaction record is still removed, outside
                // an edit session, before the error is raised.
                PluginContext.Operations.DeleteOrderExternalData("SuccessfulTransactionExternalData", order, _credentials);
                throw new ExternalOperationException(2041,
                    $"Order {order.Id} does not contain external payment item to delete.");
            }

            // The payment item and the transaction record are deleted in one session, so they are
            // removed together.
            IEditSession editSession = PluginContext.Operations.CreateEditSession();
            order = PluginContext.Operations.GetOrderById(order.Id);
            editSession.DeleteExternalPaymentItem(paymentItem, order);
            editSession.DeleteOrderExternalData("SuccessfulTransactionExternalData", order);
            PluginContext.Operations.SubmitChanges(editSession, _credentials);

            return new LoyaltyCancelPaymentResponse();
        }

        public LoyaltyRegisterGuestResponse RegisterGuestOperation(LoyaltyRegisterGuestRequest loyaltyRegisterGuestRequest)
        {
            throw new NotImplementedException();
        }

        [MethodNotImplemented]
        public LoyaltyRequestCodeResponse RequestCodeOperation(LoyaltyRequestCodeRequest loyaltyRequestCodeRequest)
        {
            throw new NotImplementedException();
        }

        [MethodNotImplemented]
        public LoyaltyVerifyCodeResponse VerifyCodeOperation(LoyaltyVerifyCodeRequest loyaltyVerifyCodeRequest)
        {
            throw new NotImplementedException();
        }

        [MethodNotImplemented]
        public LoyaltyAddCouponResponse AddCouponOperation(LoyaltyAddCouponRequest loyaltyAddCouponRequest)
        {
            throw new NotImplementedException();
        }

        [MethodNotImplemented]
        public LoyaltyOrderChangedResponse OrderChangedOperation(LoyaltyOrderChangedRequest loyaltyOrderChangedRequest)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns an empty response instead of throwing, so this operation succeeds without
        /// applying anything.
        /// </summary>
        [MethodNotImplemented]
        public LoyaltyApplyDiscountsAndGiftedProductsResponse ApplyDiscountsAndGiftedProductsOperation(LoyaltyApplyDiscountsAndGiftedProductsRequest loyaltyApplyDiscountsAndGiftedProductsRequest)
        {
            return new LoyaltyApplyDiscountsAndGiftedProductsResponse();
        }

        [MethodNotImplemented]
        public GetImageResponse GetImageOperation(GetImageRequest getImageRequest)
        {
            throw new NotImplementedException();
        }

        [MethodNotImplemented]
        public SelectOffersResponse SelectOffersOperation(SelectOffersRequest selectOffersRequest)
        {
            throw new NotImplementedException();
        }
    }
}
