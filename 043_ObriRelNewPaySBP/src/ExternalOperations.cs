/*
 * Handles the kiosk's SBP calls for an order through ISbpExternalOperationsProcessor.
 * HoldAuthOperation builds the payable cap and a QR image. HoldPaymentOperation checks the payment
 * state using the sale token stored with the order, then adds an external payment.
 * OrderChangedOperation moves the stored QR data and the SBP payment total onto a replacement
 * order, and CancelPaymentOperation cancels through PaymentHandler. The stored CustomDataOrder
 * with its QrInfo JSON is the shared state: HoldPaymentOperation and OrderChangedOperation fail
 * with code 2041 without it.
 */
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.Component.KioskExternalOperations.Models.Sbp.Requests;
using Get.Component.KioskExternalOperations.Models.Sbp.Responses;
using Get.Component.KioskExternalOperations.Models.Sbp;
using ObriRel.NewPaySBP.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Extensions;
using System.Linq;
using ObriRel.NewPaySBP.CustomData;
using ObriRel.NewPaySBP.DTOs;
using ObriRel.NewPaySBP.Handlers;
using System;
using ObriRel.NewPaySBP.Helpers;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.ExternalOperations.Exeptions;
using ObriRel.NewPaySBP.Exceptions;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.NewPaySBP
{
    public class ExternalOperations : ISbpExternalOperationsProcessor
    {
        /// <summary>
        /// Вызываемый кассой метод получения данных для оплаты заказа: максимальной суммы и QR-кода для отображения.
        /// </summary>
        /// <param name="sbpHoldAuthRequest"> Запрос с идентификатором заказа.</param>
        /// <returns>Данные для оплаты с QR-кодом.</returns>
        public SbpHoldAuthResponse HoldAuthOperation(SbpHoldAuthRequest sbpHoldAuthRequest)
        {
            // The client points at the base API address and is passed into QrHelper.GetQr; it is
            // disposed only after the response object has been built.
            var newPayApiClient = new ApiClient(Settings.Default.BaseUrl);
            var orderId = sbpHoldAuthRequest.OrderId;
            // TryGetOrderById yields null for an unknown id, which is turned into external error
            // 2041 instead of a null dereference further down.
            var order = PluginContext.Operations.TryGetOrderById(orderId) ?? throw new ExternalOperationException(2041, "Incorrect param \"orderId\".");
            // MaxSum is the order result sum in hundredths, truncated by the int cast: a total of
            // 123.456 gives 12345. The Timer string appends "m" to the configured expiry, so 15
            // becomes "15m".
            var sbpHoldAuthResponse = new SbpHoldAuthResponse()
            {
                PaymentTypeId = NewPaySBPPlugin.PaymentType.Id,
                ExtPaymentValidate = "",
                Points = 0,
                PointsEquiv = 0,

                MaxSum = (int)(PaymentHandler.GetOrderResultSum(order) * 100),
                AdditionalInfo = new AdditionalInfoViewModel()
                {
                    Operation = "Display",
                    Type = AdditionalInfoType.Popup,
                    DataType = AdditionalInfoDataType.Image,
                    Data = QrHelper.GetQr(order, newPayApiClient),
                    Footer = Settings.Default.QrFooter,
                    Header = Settings.Default.QrHeader,
                    Timer = $"{Settings.Default.QrExpiryTime}m"
                }
            };
            newPayApiClient?.Dispose();
            // The whole response, including the QR data, is written to the log as JSON.
            PluginContext.Log.Info($" <- <- Response to ext plugin:\n{JsonConvert.SerializeObject(sbpHoldAuthResponse)}");
            return (sbpHoldAuthResponse);
        }

        /// <summary>
        /// Вызываемый кассой метод подтверждения оплаты заказа: проверяет состояние платежа и добавляет в заказ внешнюю оплату.
        /// </summary>
        /// <param name="sbpHoldPaymentRequest"> Запрос с заказом, по которому нужно подтвердить платеж.</param>
        /// <returns>Подтвержденная сумма оплаты.</returns>
        public SbpHoldPaymentResponse HoldPaymentOperation(SbpHoldPaymentRequest sbpHoldPaymentRequest)
        {
            var orderId = sbpHoldPaymentRequest.OrderId;
            // The key is echoed back unchanged in the response.
            var systemKey = sbpHoldPaymentRequest.PaymentSystemKey;
            try
            {
                // The state check uses its own configured address, separate from the base API
                // client.
                var checkPayUrlApiClient = new ApiClient(Settings.Default.CheckPayUrl);
                var newPayApiClient = new ApiClient(Settings.Default.BaseUrl);
                var order = PluginContext.Operations.TryGetOrderById(orderId) ?? throw new ExternalOperationException(2041, "Incorrect param \"orderId\".");
                // The sale token needed for the state check exists only in the stored QrInfo JSON,
                // so missing or empty data ends the call with 2041.
                if (!CustomDataDb.TryGet(order.Id, out CustomDataOrder orderData) || string.IsNullOrEmpty(orderData.QrInfo))
                {
                    throw new ExternalOperationException(2041, $"Cannot get init order data.");
                }
                // The returned amount is used both for the external payment and for ApprovedSum.
                // If a TokenException, UrlException or TimeoutExceededException escapes this
                // block, the catch below runs.
                var sum = PaymentHandler.CheckState(
                    JsonConvert.DeserializeObject<QrResponse>(orderData.QrInfo).SaleToken, checkPayUrlApiClient);
                // A fresh read of the order, taken after the state check returned, is what the
                // external payment is added to.
                order = PluginContext.Operations.GetOrderById(order.Id);
                PluginContext.Operations.AddExternalPaymentItem(sum, false, null, null,
                    NewPaySBPPlugin.PaymentType, order, NewPaySBPPlugin.Credentials);

                // ApprovedSum uses the same hundredths conversion as MaxSum, so 250.00 becomes
                // 25000.
                var response = new SbpHoldPaymentResponse()
                {
                    PaymentSystemKey = systemKey,
                    ApprovedSum = (int)(sum * 100),
                    Receipt = null,
                    AdditionalInfo = new AdditionalInfo() { OrderId = order.Id }
                };
                checkPayUrlApiClient?.Dispose();
                return (response);
            }
            catch (Exception ex) when (ex is TokenException || ex is UrlException || ex is TimeoutExceededException)
            {
                // Only the three exception types above lead here; any other exception leaves
                // without cleanup. The order is looked up again because the try block's variable
                // is out of scope, and it may be null, hence the null-conditional logging.
                var order = PluginContext.Operations.TryGetOrderById(sbpHoldPaymentRequest.OrderId);
                var newPayApiClient = new ApiClient(Settings.Default.BaseUrl);
                if (CustomDataDb.TryGet(sbpHoldPaymentRequest.OrderId, out CustomDataOrder orderData) && !string.IsNullOrEmpty(orderData.QrInfo))
                {
                    var token = JsonConvert.DeserializeObject<QrResponse>(orderData.QrInfo).SaleToken;
                    // Any status other than NotPaid means money may have moved, so a refund is
                    // issued before the cancellation below.
                    if (newPayApiClient.GetState(token).Status != PaymentStatusTypes.NotPaid)
                    {
                        PluginContext.Log.Info($"Refund payment for Order #{order?.Number}[{order?.Id}] after handling exception.");
                        PaymentHandler.ReturnPayment(order, "HoldPaymentOperation", newPayApiClient);
                    }
                }
                PluginContext.Log.Info($"Canceling payment for Order #{order?.Number}[{order?.Id}] after handling exception.");
                // Cancellation runs whether or not a refund was made.
                PaymentHandler.CancelPayment(order, "HoldPaymentOperation", newPayApiClient);
                // Rethrows the original exception with its stack trace so the kiosk still sees the
                // failure.
                throw;
            }
        }

        /// <summary>
        /// Вызываемый кассой метод при замене заказа новым: переносит данные СБП и оплату на новый заказ.
        /// </summary>
        /// <param name="sbpOrderChangedRequest"> Запрос с исходным и новым заказом.</param>
        /// <returns>Данные оплаты в новом заказе.</returns>
        public SbpOrderChangedResponse OrderChangedOperation(SbpOrderChangedRequest sbpOrderChangedRequest)
        {
            var orderId = sbpOrderChangedRequest.OrderId;
            var newOrderId = sbpOrderChangedRequest.NewOrderId;
            var systemKey = sbpOrderChangedRequest.PaymentSystemKey;

            // Checking ToString as well as null also rejects a key whose text is empty.
            if (systemKey == null || string.IsNullOrEmpty(systemKey.ToString()))
            {
                throw new ExternalOperationException(3001, "Parameter \"paymentSystemKey\" don't has value.");
            }

            var order = PluginContext.Operations.TryGetOrderById(orderId) ?? throw new ExternalOperationException(2041, "Incorrect param \"orderId\".");
            if (!CustomDataDb.TryGet(order.Id, out CustomDataOrder orderData) || string.IsNullOrEmpty(orderData.QrInfo))
            {
                throw new ExternalOperationException(2041, $"Cannot get init order data.");
            }

            var view = orderData.QrInfo;
            var newOrder = PluginContext.Operations.TryGetOrderById(newOrderId) ?? throw new ExternalOperationException(2041, "Incorrect param \"newOrderId\".");
            // The QR data is registered under the new order id, and the old record is removed only
            // at the end.
            CustomDataDb.AddOrUpdate(new CustomDataOrder(newOrder.Id, view));

            // Only payments of the plugin's own payment type are summed: SBP payments of 100 and
            // 50 give 150, while a cash line is ignored.
            var sum = order.Payments.Where(x => x.Type.Id == NewPaySBPPlugin.PaymentType.Id).Sum(x => x.Sum);

            // A total under 1 is rejected, including zero when the old order has no SBP payment.
            if (sum < decimal.One)
                throw new ExternalOperationException(2041, $"Incorrect payments sum [{sum}] for '{NewPaySBPPlugin.PaymentType.Name}'");

            // A fresh read of the new order is passed to AddExternalPaymentItem.
            newOrder = PluginContext.Operations.GetOrderById(newOrder.Id);
            PluginContext.Operations.AddExternalPaymentItem(sum, false, null, null,
                NewPaySBPPlugin.PaymentType, newOrder, NewPaySBPPlugin.Credentials);

            order = PluginContext.Operations.TryGetOrderById(orderId);
            // Removing the old record stops later calls on the old order id from finding the SBP
            // data.
            CustomDataDb.Remove(order.Id);
            PluginContext.Log.Info($"Moved SBP external data from temporary order #{order.Number} to new order #{newOrder.Number}");

            var response = new SbpOrderChangedResponse()
            {
                PaymentSystemKey = systemKey,
                ApprovedSum = (int)(sum * 100),
                Receipt = null,
                AdditionalInfo = new AdditionalInfo() { OrderId = newOrder.Id }
            };
            return response;
        }

        /// <summary>
        /// Вызываемый кассой метод отмены оплаты по заказу.
        /// </summary>
        /// <param name="sbpCancelPaymentRequest"> Запрос с заказом, по которому отменяется оплата.</param>
        /// <returns>Статус выполнения операции.</returns>
        public SbpCancelPaymentResponse CancelPaymentOperation(SbpCancelPaymentRequest sbpCancelPaymentRequest)
        {
            var newPayApiClient = new ApiClient(Settings.Default.BaseUrl);
            var orderId = sbpCancelPaymentRequest.OrderId;

            PaymentHandler.CancelPayment(PluginContext.Operations.TryGetOrderById(orderId) ?? throw new ExternalOperationException(2041, "Incorrect param \"orderId\"."), "CancelPaymentOperation", newPayApiClient);

            var response = new SbpCancelPaymentResponse()
            {
                Status = "OK"
            };
            newPayApiClient?.Dispose();
            PluginContext.Log.Info($" <- <- Response to ext plugin:\n{JsonConvert.SerializeObject(response)}");
            return (response);
        }
    }
}
