/*
 * Implements a payment type that works only silently. CanPaySilently accepts any call whose order
 * id resolves to an existing order, and PaySilently confirms the order's earlier SailPlay purchase
 * so that its bonuses are written off. PaySilently needs guest data and a successful purchase
 * marker to be stored in the order's external data already; it then gets a token and posts a
 * purchase confirmation. Interactive payment, data collection and the UI return, cancel and
 * no-order return methods reject with a fixed message, while the silent return and cancel and the
 * add and delete hooks do nothing.
 */
using System;
using ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs;
using ObriRel.Loyalty.Briraria.SailPlay.Interfaces;
using ObriRel.Loyalty.Briraria.SailPlay.Properties;
using ObriRel.Loyalty.Briraria.SailPlay.Statics;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace ObriRel.Loyalty.Briraria.SailPlay.Processors
{
    public class PaymentProcessor : IPaymentProcessor
    {
        /// <summary>
        /// Message carried by every interactive entry point, all of which this type refuses.
        /// </summary>
        private const string OnlySilentPaymentMessage = "This payment type support only silent payment";

        /// <summary>
        /// Key by which the front identifies this payment system.
        /// </summary>
        public string PaymentSystemKey => "SailPlay Briraria";

        public string PaymentSystemName => "SailPlay Briraria Api";

        /// <summary>
        /// Returns false only when the order id is missing or no order has that id; the sum and
        /// payment type are not checked.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            if (!orderId.HasValue)
            {
                PluginContext.Log.Warn("[CanPaySilently] OrderId is null. Returned false.");
                return false;
            }

            if (PluginContext.Operations.TryGetOrderById(orderId.Value) is null)
            {
                PluginContext.Log.Warn("[CanPaySilently] Order is null. Returned false.");
                return false;
            }

            return true;
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            try
            {
                // Both services come from the static container, so
                // DependencyInjectionContainer.Initialize must have run; otherwise GetService
                // throws and the catch below rethrows that as a payment failure.
                var apiClient = DependencyInjectionContainer.GetService<IApiClient>();
                var processorHelper = DependencyInjectionContainer.GetService<IExternalProcessorHelper>();

                // Guest data is JSON stored under AddedGuestExternalDataKey; if it is missing or
                // empty, no guest was identified for the order.
                var guestData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, SailPlayLoyaltyPlugin.AddedGuestExternalDataKey);

                if (string.IsNullOrEmpty(guestData))
                {
                    throw new PaymentActionFailedException($"Order №{order.Number} not contains identify external data!", false);
                }

                // .Result blocks the calling thread until the token request ends; a null response
                // becomes a failure, and a faulted task surfaces as an AggregateException that is
                // caught below.
                var tokenResponse = apiClient.GetTokenAsync().Result
                    ?? throw new PaymentActionFailedException($"Failed to obtain authorization token to write off bonuses in order №{order.Number}.", false);

                if (!processorHelper.IsSuccessfulResponse(tokenResponse, out var errorMessage))
                {
                    throw new PaymentActionFailedException(errorMessage, false);
                }

                // Deserializing acts only as a validity check; JSON text that reads "null"
                // deserializes to null and fails here.
                if (JsonConvert.DeserializeObject<GuestResponse>(guestData) is null)
                {
                    throw new PaymentActionFailedException($"Cannot deserialize order external data to type {nameof(GuestResponse)} for order №{order.Number}.", false);
                }

                // Requires the successful-transaction marker, so confirmation runs only after a
                // purchase was recorded; the marker's content is not read.
                if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, SailPlayLoyaltyPlugin.SuccessfulTransactionExternalDataKey)))
                {
                    throw new PaymentActionFailedException($"Order №{order.Number} not contains SailPlay purchase external data!", false);
                }

                // The order's Guid, not its display number, is sent as OrderNum.
                var confirmRequest = new PurchaseConfirmRequest()
                {
                    StoreDepartmentId = Settings.Default.StoreDepartmentId,
                    OrderNum = order.Id.ToString(),
                    Token = tokenResponse.Token,
                };

                // The request is posted to purchases/confirm/, relative to the HTTP client's base
                // address.
                var confirmResponse = apiClient.PostAsync<PurchaseConfirmRequest, PurchaseConfirmResponse>("purchases/confirm/", confirmRequest, false).Result
                    ?? throw new PaymentActionFailedException($"Failed confirm purchase and write off bonuses to SailPlay for order №{order.Number}.", false);

                if (!processorHelper.IsSuccessfulResponse(confirmResponse, out errorMessage))
                {
                    throw new PaymentActionFailedException(errorMessage, false);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Error PaySilently for order #{order.Number} ({order.Id}):\n{ex}");
                // Every exception, including the PaymentActionFailedException thrown above, is
                // logged with its stack trace and replaced by a new one that carries only its
                // message.
                throw new PaymentActionFailedException(ex.Message, false);
            }
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            throw new PaymentActionFailedException(OnlySilentPaymentMessage, false);
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            throw new PaymentActionFailedException(OnlySilentPaymentMessage, false);
        }

        /// <summary>
        /// Empty: returning the payment makes no call to the loyalty service.
        /// </summary>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Empty: adding the payment needs no extra action.
        /// </summary>
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Empty: a silent emergency cancel completes without any external call.
        /// </summary>
        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Empty: a silent return completes without any external call.
        /// </summary>
        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            throw new PaymentActionFailedException(OnlySilentPaymentMessage, false);
        }

        /// <summary>
        /// Empty: deleting the payment triggers no action.
        /// </summary>
        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Returning false declines preliminary editing of this payment.
        /// </summary>
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            return false;
        }

        /// <summary>
        /// Returns without an order are refused like the other interactive paths.
        /// </summary>
        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            throw new PaymentActionFailedException(OnlySilentPaymentMessage, false);
        }
    }
}
