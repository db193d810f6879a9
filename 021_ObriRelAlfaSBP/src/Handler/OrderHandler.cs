/*
 * Cancels an Alfa SBP QR payment when its order is returned or deleted. Both event handlers pass
 * the order to CancelPayment and log any exception instead of rethrowing it. CancelPayment loads
 * the external payment data stored for the order and does nothing if no QR was created. It also
 * skips orders already refunded by this instance, either directly or through the order they storn.
 * Otherwise it queries the bank for the QR payment status and starts a refund only when the status
 * is "ACWP". Successfully refunded order ids are kept in an in-memory list.
 */
using System;
using System.Linq;
using ObriRel.AlfaSBP.ApiClient.Dtos.Requests;
using ObriRel.AlfaSBP.ApiClient.Interfaces;
using ObriRel.AlfaSBP.Configuration;
using ObriRel.AlfaSBP.Interfaces;
using ObriRel.AlfaSBP.ApiClient.Models;
using ObriRel.AlfaSBP.ApiClient.Enums;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Payments;

namespace ObriRel.AlfaSBP.Handler
{
    public class OrderHandler : IOrderHandler
    {
        private readonly ILog _logger;
        private readonly IOrderExternalDataService _orderExternalDataService;
        private readonly IQrReversalService _qrReversalService;
        private readonly IApiClient _apiClient;
        /// <summary>
        /// Lives only as long as this handler instance. Only successful refunds are added, so an
        /// order whose refund failed can be attempted again on a later event.
        /// </summary>
        private System.Collections.Generic.List<Guid> _refundedOrders = new System.Collections.Generic.List<Guid>();

        public OrderHandler(
            ILog logger,
            IOrderExternalDataService orderExternalDataService,
            IApiClient apiClient,
            IQrReversalService qrReversalService)
        {
            _logger = logger;
            _orderExternalDataService = orderExternalDataService;
            _apiClient = apiClient;
            _qrReversalService = qrReversalService;
        }

        public void OnReturnOrder((Resto.Front.Api.Data.Orders.IOrder Order, Guid ReturnOrderId, Resto.Front.Api.Data.Security.IUser User) tuple)
        {
            try
            {
                // The source string only labels the log lines, so they show which event triggered
                // the cancellation.
                CancelPayment(tuple.Order, "OnReturnOrder");
            }
            catch (Exception ex)
            {
                _logger.Error($"{string.Format(ObriRel.AlfaSBP.Properties.Resources.ErrorInMethod, nameof(OnReturnOrder))} \n{ex}");
            }
        }

        public QrRefundResult CancelPayment(Resto.Front.Api.Data.Orders.IOrder order, string source)
        {
            // Without a stored CreateQrCodeResponse there is no QR identifier to query or refund,
            // so such orders are reported as Success.
            var externalData = _orderExternalDataService.TryGetExternalData(order.Id);
            if (externalData == null || externalData.CreateQrCodeResponse == null)
            {
                // Если данных об оплате по Альфа-СБП нет, нет и необходимости выполнять операцию отмены
                return new QrRefundResult { Result = QrRefundResultType.Success };
            }
            // Also checks the order this one storns. For example, if order O was refunded and a
            // return order R has StornedOrderId equal to O, then R is skipped.
            if (_refundedOrders.Contains(order.Id) || (order.StornedOrderId.HasValue && _refundedOrders.Contains(order.StornedOrderId.Value)))
            {
                _logger.Warn($"CancelPayment skipped: Order #{order.Number}[{order.Id}] is already refunded or has a refunded related order. Source: {source}");
                return new QrRefundResult { Result = QrRefundResultType.Success };
            }

            // The terminal number comes from the current settings, while the QR id, Payrrn and
            // MessageID come from the stored create-QR response.
            var qrPaymentStatusRequest = new QrPaymentStatusRequest(
                TermNo: PluginSettingsHelper.TermNo,
                QrcId: externalData.CreateQrCodeResponse.QrcId,
                Payrrn: externalData.CreateQrCodeResponse.Payrrn,
                MessageID: externalData.CreateQrCodeResponse.MessageID,
                Command: "GetQRCstatus"
            );

            // Blocks the calling thread until the status request completes.
            // GetAwaiter().GetResult() rethrows the original exception, which reaches the
            // try/catch of the calling event handler.
            var paymentStatus = _apiClient.CheckQrPaymentStatusAsync(qrPaymentStatusRequest).GetAwaiter().GetResult();
            // A null response or any status other than "ACWP" returns Success without a refund, so
            // callers cannot tell a skipped cancellation from a completed one.
            if (paymentStatus == null || paymentStatus.Status != "ACWP")
            {
                _logger.Warn($"CancelPayment skipped: Order #{order.Number}[{order.Id}] has payment status '{paymentStatus?.Status ?? "null"}'. Source: {source}");
                return new QrRefundResult { Result = QrRefundResultType.Success };
            }

            _logger.Info($"CancelPayment operation started for Order #{order.Number}[{order.Id}]. Source: {source}");

            var baseOrderId = order.StornedOrderId.HasValue ? order.StornedOrderId.Value : order.Id;

            // Also waits synchronously. The refund service receives the whole stored external data
            // record.
            var result = _qrReversalService.ProcessRefundAsync(externalData).GetAwaiter().GetResult();

            if (result.Result == QrRefundResultType.Success)
            {
                PluginContext.Log.Info($"Order number {order.Number}[{order.Id}] successfully returned and sent to the Alfa server.");
                // Only the id of the order being processed is recorded, which is what the
                // duplicate check at the top matches against.
                _refundedOrders.Add(order.Id);
                return result;
            }
            else
            {
                _logger.Error($"Error returned order number {order.Number}[{order.Id}].");
                return result;
            }
        }

        public void OrderDeleted((Resto.Front.Api.Data.Orders.IOrder Order, Resto.Front.Api.Data.Security.IUser User, Resto.Front.Api.UI.IViewManager ViewManager) tuple)
        {
            try
            {
                CancelPayment(tuple.Order, "OrderDeleted");
            }
            catch (Exception ex)
            {
                _logger.Error($"{string.Format(ObriRel.AlfaSBP.Properties.Resources.ErrorInMethod, nameof(OrderDeleted))} \n{ex}");
            }
        }
    }
}
