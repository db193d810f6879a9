/*
 * Implements the front-office payment processor for kiosk orders. Paying charges nothing itself;
 * it looks up the order's cached kiosk data and attaches it to the payment. Both Pay overloads
 * share a private Pay that serializes the cache entry into the payment's custom and rollback data
 * and reports card details. Returning a payment instead notifies, over the WebSocket connection
 * manager, the kiosk terminal that took the order, using the refund code from the same cache, and
 * then ends by throwing, so the return is not completed here. Most other hooks either do nothing
 * or refuse the action.
 */
using Get.KioskData.DTOs;
using Get.KioskData.Enums;
using Get.Common.Cache;
using ObriRel.Front.Kiosk.Transport.Models;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using System;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.UI;
using ObriRel.Front.Kiosk.Services.Server;

namespace ObriRel.Front.Kiosk.iiko
{
    internal class KioskPaymentProcessor : IPaymentProcessor
    {
        /// <summary>
        /// Maps order id to kiosk data. Pay reads it, and ReturnPayment reads it and deletes
        /// entries when no notification is due.
        /// </summary>
        private readonly SerializableCache<Guid, KioskOrderCache> _kioskOrderCache;
        private readonly SerializableCache<Guid, KioskOrderPaymentsData> _kioskOrderPaymentsCache;

        public string PaymentSystemKey => "FenvoDex Payment";
        public string PaymentSystemName => "FenvoDex Api";

        public KioskPaymentProcessor(ref SerializableCache<Guid, KioskOrderCache> kioskOrderCache, ref SerializableCache<Guid, KioskOrderPaymentsData> kioskOrderPaymentsCache)
        {
            PluginContext.Log.Info("Initializing Payment Processor");
            _kioskOrderCache = kioskOrderCache;
            _kioskOrderPaymentsCache = kioskOrderPaymentsCache;
            PluginContext.Log.Info("Payment Processor is initialized");
        }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            // Silent payment is allowed for any sum, order and payment type; the silent path then
            // only logs when cache data is missing.
            return true;
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer,
            IPaymentDataContext context)
        {
            // A cache miss here is only logged, so a silent payment goes on without kiosk data,
            // while the interactive Pay below throws instead.
            if (!Pay(order, context, true))
            {
                PluginContext.Log.Info($"Cannot find order №{order.Number} cache data");
            }
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context)
        {
            if (!Pay(order, context, false))
            {
                throw new PaymentActionFailedException($"Cannot find Kiosk data for order №{order.Number}.");
            }
        }

        private bool Pay(IOrder order, IPaymentDataContext context, bool isSilently)
        {
            PluginContext.Log.Info($"Paying{(isSilently ? " silently" : string.Empty)} order №{order.Number}");

            if (_kioskOrderCache.TryGetById(order.Id, out var kioskOrderCache))
            {
                // The same JSON of the whole cache entry is set as both custom data and rollback
                // data, so later steps can read the kiosk state back.
                var kioskOrderCacheJson = JsonConvert.SerializeObject(kioskOrderCache);
                PluginContext.Log.Info($"Order №{order.Number} has cache data {kioskOrderCacheJson}");

                context.SetCustomData(kioskOrderCacheJson);
                context.SetRollbackData(kioskOrderCacheJson);

                // Missing keys leave the values null, and the report then gets empty strings for
                // card number and card scheme.
                kioskOrderCache.KioskRefundData.TransactionData.TryGetValue("CardScheme", out var cardScheme);
                kioskOrderCache.KioskRefundData.TransactionData.TryGetValue("PrimaryAccountNumber", out var pan);
                context.SetInfoForReports(pan != null ? pan.ToString() : "", cardScheme != null ? cardScheme.ToString() : "");

                return true;
            }

            return false;
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            PluginContext.Log.Info($"Try return payment not silently for order {orderId}");

            // The checks run in order. A disabled config switch or a sum of zero or less returns
            // quietly, and a missing order id or cache entry throws a refund error.
            if (!FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.SendReturnPaymentNotification))
            {
                PluginContext.Log.Info($"Notification will not be sent - \"SendReturnPaymentNotification\" from plugin config is false");
                return;
            }

            if (sum <= 0)
            {
                PluginContext.Log.Info($"Notification will not be sent - sum is {sum}");
                return;
            }

            if (!orderId.HasValue)
            {
                throw new PaymentActionFailedException($"{Properties.Resources.RefundError}");
            }

            if (!_kioskOrderCache.TryGetById(orderId.Value, out var kioskOrderCache))
            {
                throw new PaymentActionFailedException($"{Properties.Resources.RefundError} - {Properties.Resources.RefundDataNull}");
            }

            // An order marked for re-creation, or already flagged for refund notification, has its
            // cache entry dropped and returns without notifying, so a second return of the same
            // order finds no entry and throws.
            if (kioskOrderCache.IsNeedRecreateOrder)
            {
                PluginContext.Log.Info($"Notification will not be sent - \"IsNeedRecreateOrder\" from order cache is true");
                _kioskOrderCache.Delete(orderId.Value);
                return;
            }

            if (kioskOrderCache.NotifyForRefund)
            {
                PluginContext.Log.Info($"Notification will not be sent - \"NotifyForRefund\" from order cache is true");
                _kioskOrderCache.Delete(orderId.Value);
                return;
            }

            var currentClients = WsHandler.ConnectedClientsCache.GetAllItemsAsReadonly();
            var targetClientGuid = Guid.Empty;
            // Takes the first client whose terminal id equals the cached Tid and skips clients
            // with no terminal id; e.g. with client A having no terminal and client B having the
            // matching one, B is chosen.
            foreach (var client in currentClients)
            {
                if (!client.Value.TerminalId.HasValue)
                {
                    continue;
                }

                if (client.Value.TerminalId.Value.Equals(kioskOrderCache.Tid))
                {
                    targetClientGuid = client.Key;
                    break;
                }
            }

            // If no connected kiosk has that terminal, no one can process the refund, so the
            // return fails.
            if (targetClientGuid.Equals(Guid.Empty))
            {
                throw new PaymentActionFailedException($"{Properties.Resources.RefundError}");
            }

            PluginContext.Log.Info($"Notification will be sent to connection id: {targetClientGuid}");
            FenvoDexPlugin.WebSocketConnectionManager.NotifyClient(targetClientGuid, "ReturnPayment", new KioskRefundNotificationData(kioskOrderCache.KioskRefundData.Code, kioskOrderCache.KioskRefundData.UserSession));

            // Even after a successful notification, the return ends with an exception whose
            // message is the sent-notice text followed by the refund code, so the host does not
            // complete the return itself.
            throw new PaymentActionFailedException($"{Properties.Resources.RefundMessageSent + kioskOrderCache.KioskRefundData.Code}");
        }

        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            PluginContext.Log.Info($"Try return payment silently for order {orderId}");

            // ReturnPayment does not read the view manager, so null is passed for it.
            ReturnPayment(sum, orderId, paymentTypeId, transactionId, pointOfSale, cashier, printer, null, context);
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Editing an existing payment is allowed only in print-ticket close mode; any other
            // mode refuses it.
            if (FenvoDexPlugin.CloseOrderMode.Equals(CloseOrderMode.PrintTicket))
            {
                return true;
            }

            throw new PaymentActionFailedException();
        }

        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
            // Always cancels, so no data is collected interactively for this payment type.
            throw new PaymentActionCancelledException();
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operations,
            IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
        }
    }
}
