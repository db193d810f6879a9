/*
 * Handles the kiosk's SBP external operations for one order: creating a QR code, waiting for its
 * payment, moving the payment to a new order, and cancelling. HoldAuthOperation asks the bank API
 * for a QR code for the order's unpaid remainder and stores the response as order external data.
 * HoldPaymentOperation needs that stored data: it blocks until the QR status service reports a
 * result and adds an external payment item only when the result is Paid. OrderChangedOperation
 * copies the data and the SBP payment total from a temporary order to the new one.
 * CancelPaymentOperation delegates the refund to the order handler. Every failure is reported to
 * the caller as an ExternalOperationException.
 */
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Models.Sbp;
using Get.Component.KioskExternalOperations.Models.Sbp.Requests;
using Get.Component.KioskExternalOperations.Models.Sbp.Responses;
using ObriRel.AlfaSBP.ApiClient.Dtos.Requests;
using ObriRel.AlfaSBP.ApiClient.Dtos.Responses;
using ObriRel.AlfaSBP.ApiClient.Interfaces;
using ObriRel.AlfaSBP.ApiClient.Models;
using ObriRel.AlfaSBP.ApiClient.Enums;
using ObriRel.AlfaSBP.Configuration;
using ObriRel.AlfaSBP.Interfaces;
using ObriRel.AlfaSBP.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;
using System;
using System.Linq;

namespace ObriRel.AlfaSBP.Processors
{
    public class ExternalOperationProcessor : ISbpExternalOperationsProcessor
    {
        private ILog _logger;
        private IOrderExternalDataService _orderExternalDataService;
        private IApiClient _apiClient;
        private IQrStatusService _qrStatusService;
        private readonly IOrderHandler _orderHandler;
        /// <summary>
        /// Read once when the instance is created; used as the credentials for every
        /// AddExternalPaymentItem call below.
        /// </summary>
        private readonly ICredentials _credentials = PluginContext.Operations.GetDefaultCredentials();

        /// <summary>
        /// Leaves the injected services unset; only _credentials gets a value.
        /// </summary>
        public ExternalOperationProcessor() { }

        public ExternalOperationProcessor(ILog logger, IOrderExternalDataService orderExternalDataService, IApiClient apiClient, 
            IQrStatusService qrStatusService, IOrderHandler orderHandler)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _orderExternalDataService = orderExternalDataService ?? throw new ArgumentNullException(nameof(orderExternalDataService));
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _qrStatusService = qrStatusService ?? throw new ArgumentNullException(nameof(qrStatusService));
            _orderHandler = orderHandler ?? throw new ArgumentNullException(nameof(orderHandler));
        }

        public SbpHoldAuthResponse HoldAuthOperation(SbpHoldAuthRequest sbpHoldAuthRequest)
        {
            var orderId = sbpHoldAuthRequest.OrderId;
            var order = PluginContext.Operations.TryGetOrderById(orderId) ?? throw new ExternalOperationException(ExternalOperationResult.FunctionalParameterError, "Incorrect param \"orderId\".");

            if (!PluginSettingsHelper.IsConfigValid)
            {
                throw new ExternalOperationException(ExternalOperationResult.FunctionalParameterError, "Incorrect configuration file.");
            }

            // The QR amount covers only what is still unpaid: with ResultSum 500 and an existing
            // 200 cash payment, the remainder is 300.
            var paymentSumWithoutOthers = GetPaymentSumExcludedOtherPaymentsSum(order);

            var createQrCodeRequest = new CreateQrCodeRequest(
                TermNo: PluginSettingsHelper.TermNo, 
                QrTtl: PluginSettingsHelper.QrExpiryTime.ToString(),
                Amount: (long)(paymentSumWithoutOthers * 100), 
                OrderNumber: order.Number.ToString(),
                PaymentPurpose: $"Оплата по заказу {order.Number}",
                MessageID: order.Id.ToString(),
                Command: "GetQRCd",
                Currency: "RUB",
                QrcType: "02"
            );

            // Blocks the calling thread until the asynchronous API call completes.
            var response = _apiClient.CreateQrCodeAsync(createQrCodeRequest).GetAwaiter().GetResult();

            if (response == null)
            {
                _logger.Error("Alfa SBP Get QR Code Error");
                throw new ExternalOperationException(ExternalOperationResult.FunctionalParameterError, "Error getting QR code from Alfa SBP.");
            }

            // A non-zero error code is treated exactly like a missing response: both are logged
            // and raise the same exception.
            if (response.ErrorCode != 0)
            {
                _logger.Error($"Alfa SBP Get QR Code Error: {response.Message} (Code: {response.ErrorCode})");
                throw new ExternalOperationException(ExternalOperationResult.FunctionalParameterError, "Error getting QR code from Alfa SBP.");
            }

            var externalData = new OrderExternalData
            {
                CreateQrCodeResponse = response
            };

            // Stored under the order id so HoldPaymentOperation and OrderChangedOperation can find
            // it later; the returned result is not checked.
            _orderExternalDataService.TrySaveExternalData(externalData, order.Id);

            var sbpHoldAuthResponse = new SbpHoldAuthResponse()
            {
                PaymentTypeId = AlfaSBPPlugin.PaymentType.Id,
                ExtPaymentValidate = "",
                Points = 0,
                PointsEquiv = 0,
                MaxSum = (int)(paymentSumWithoutOthers * 100),
                PaymentSystemKey = sbpHoldAuthRequest.PaymentSystemKey,
                AdditionalInfo = new Get.Component.KioskExternalOperations.Models.Common.DTOs.AdditionalInfoViewModel
                {
                    Operation = "Display",
                    Type = Get.Component.KioskExternalOperations.Enums.AdditionalInfoType.Popup,
                    DataType = Get.Component.KioskExternalOperations.Enums.AdditionalInfoDataType.Image,
                    Data = response.Image,
                    Header = PluginSettingsHelper.QrHeader,
                    Footer = PluginSettingsHelper.QrFooter,
                    Timer = $"{PluginSettingsHelper.QrExpiryTime}"
                }
            };
            
            return sbpHoldAuthResponse;
        }

        public SbpHoldPaymentResponse HoldPaymentOperation(SbpHoldPaymentRequest sbpHoldPaymentRequest)
        {
            var sbpHoldPaymentResponse = new SbpHoldPaymentResponse();
            var paymentSystemKey = sbpHoldPaymentRequest.PaymentSystemKey;
            var currentOrderId = sbpHoldPaymentRequest.OrderId;
            var order = PluginContext.Operations.TryGetOrderById(currentOrderId) ?? throw new ExternalOperationException(ExternalOperationResult.FunctionalParameterError, "Incorrect param \"orderId\".");

            // External data exists only after HoldAuthOperation has saved it for this order;
            // without it the operation fails before any waiting.
            var externalData = _orderExternalDataService.TryGetExternalData(order.Id) ?? throw new ExternalOperationException(ExternalOperationResult.FunctionalParameterError, "No external data found for the order.");
            if (!PluginSettingsHelper.IsConfigValid)
            {
                throw new ExternalOperationException(ExternalOperationResult.FunctionalParameterError, "Incorrect configuration file.");
            }

            // The remainder is computed before the wait, so the payment item added later uses the
            // amount as it stood at call time.
            var paymentSumWithoutOthers = GetPaymentSumExcludedOtherPaymentsSum(order);

            // Blocks until the status service returns a result for the stored QR response.
            var result = _qrStatusService.WaitForQrPaymentResultAsync(externalData).GetAwaiter().GetResult();

            if (result.Result == QrWaitResult.Paid)
            {
                // Re-reads the order by id after the wait so the payment item is added to the
                // current order rather than the one read before waiting.
                order = PluginContext.Operations.GetOrderById(order.Id);
                PluginContext.Operations.AddExternalPaymentItem(paymentSumWithoutOthers, false, null, null, AlfaSBPPlugin.PaymentType, order, _credentials);

                // Keeps the last status response alongside the QR data for later operations.
                externalData.QrPaymentStatusResponse = result.LastResponse;
                _orderExternalDataService.TrySaveExternalData(externalData, order.Id);

                return new SbpHoldPaymentResponse
                {
                    PaymentSystemKey = paymentSystemKey,
                    ApprovedSum = (int)(paymentSumWithoutOthers * 100),
                    Receipt = null,
                    AdditionalInfo = new Get.Component.KioskExternalOperations.Models.Common.DTOs.AdditionalInfo
                    {
                        OrderId = currentOrderId,
                        TransactionId = result.TrxId
                    },
                    TransactionData = new Get.Component.KioskExternalOperations.Models.Common.DTOs.TransactionData
                    {
                        Rrn = result.TrxId
                    }
                };
            }

            // Every result other than Paid ends here and is reported as AccessDenied.
            _logger.Error($"Alfa SBP QR Payment Error: {result.ErrorMessage}. Status {result.Result}");

            throw new ExternalOperationException(ExternalOperationResult.AccessDenied, "Payment declined");
        }

        public SbpOrderChangedResponse OrderChangedOperation(SbpOrderChangedRequest sbpOrderChangedRequest)
        {
            var sbpOrderChangedResponse = new SbpOrderChangedResponse();

            var orderId = sbpOrderChangedRequest.OrderId;
            var orderNewId = sbpOrderChangedRequest.NewOrderId;
            var paymentSystemKey = sbpOrderChangedRequest.PaymentSystemKey;

            // Temporary order
            var order = PluginContext.Operations.TryGetOrderById(orderId) ?? throw new ExternalOperationException(ExternalOperationResult.FunctionalParameterError, "Incorrect param \"orderId\".");
            // The data is looked up on the temporary order, then saved to the new one.
            var externalData = _orderExternalDataService.TryGetExternalData(order.Id) ?? throw new ExternalOperationException(ExternalOperationResult.FunctionalParameterError, "No external data found for the order.");

            // New order
            var orderNew = PluginContext.Operations.TryGetOrderById(orderNewId) ?? throw new ExternalOperationException(ExternalOperationResult.FunctionalParameterError, "Incorrect param \"newOrderId\".");
            // Saved before the payment sum is checked, so if the check below fails the data stays
            // on both orders.
            _orderExternalDataService.TrySaveExternalData(externalData, orderNew.Id);

            // Only payments of the plugin's payment type on the temporary order are moved; other
            // payment types are ignored.
            var paymentSum = order.Payments
                .Where(x => x.Type.Id == AlfaSBPPlugin.PaymentType.Id)
                .Sum(x => x.Sum);

            // Totals below one currency unit are rejected; for example 0.50 raises
            // FunctionalParameterError.
            if (paymentSum < 1)
            {
                throw new ExternalOperationException(ExternalOperationResult.FunctionalParameterError,
                    $"Incorrect payments sum [{paymentSum}] for '{AlfaSBPPlugin.PaymentType.Name}'");
            }

            orderNew = PluginContext.Operations.GetOrderById(orderNew.Id);
            PluginContext.Operations.AddExternalPaymentItem(paymentSum, false, null, null, AlfaSBPPlugin.PaymentType, orderNew, _credentials);
            // The temporary order's data is deleted only after the payment item has been added to
            // the new order.
            _orderExternalDataService.TryDeleteExternalData(order.Id);

            PluginContext.Log.Info($"Moved SBP external data from temporary order #{order.Number} to new order #{orderNew.Number}");

            sbpOrderChangedResponse = new SbpOrderChangedResponse
            {
                PaymentSystemKey = paymentSystemKey,
                ApprovedSum = (int)(paymentSum * 100),
                AdditionalInfo = new Get.Component.KioskExternalOperations.Models.Common.DTOs.AdditionalInfo
                {
                    OrderId = orderId
                },
                Receipt = null
            };

            return sbpOrderChangedResponse;
        }

        public SbpCancelPaymentResponse CancelPaymentOperation(SbpCancelPaymentRequest sbpCancelPaymentRequest)
        {

            var orderId = sbpCancelPaymentRequest.OrderId;
            var order = PluginContext.Operations.TryGetOrderById(orderId) ?? throw new ExternalOperationException(ExternalOperationResult.FunctionalParameterError, "Incorrect param \"orderId\".");

            var externalData = _orderExternalDataService.TryGetExternalData(order.Id);
            if (externalData == null)
            {
                throw new ExternalOperationException(ExternalOperationResult.FunctionalParameterError, "No external data found for the order.");
            }

            // The method name is passed as the source tag for the handler's refund.
            QrRefundResult refundResult = _orderHandler.CancelPayment(order, nameof(CancelPaymentOperation));

            // A missing result and any non-success result both become OperationFailed.
            if (refundResult == null || refundResult.Result != QrRefundResultType.Success)
            {
                throw new ExternalOperationException(ExternalOperationResult.OperationFailed, $"Could not cancel external payment");
            }

            var sbpCancelPaymentResponse = new SbpCancelPaymentResponse
            {
                Status = "OK",
                TransactionId = refundResult.TrxId
            };

            return sbpCancelPaymentResponse;
        }

        private decimal GetPaymentSumExcludedOtherPaymentsSum(Resto.Front.Api.Data.Orders.IOrder order)
        {
            // The order's total minus every payment already on it, whatever its type; the result
            // can be zero or negative if the order is already covered.
            return order.ResultSum - order.Payments.Sum(i => i.Sum);
        }
    }
}
