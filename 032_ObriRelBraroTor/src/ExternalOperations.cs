/*
 * Handles the SBP external operation calls for one plugin payment type. HoldAuthOperation creates
 * a QR code through Helpers.GetQr, which stores the service reply in the order's external data
 * under "BRAROTOR", and returns the QR image with the sum still due. HoldPaymentOperation and
 * OrderChangedOperation fail when that stored data is missing, so HoldAuthOperation has to run
 * first. HoldPaymentOperation checks the payment state and adds a payment item.
 * OrderChangedOperation moves the data and the paid sum to a new order. Sums go back to the caller
 * in minor units, multiplied by 100 and truncated.
 */
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.Component.KioskExternalOperations.Models.Sbp;
using Get.Component.KioskExternalOperations.Models.Sbp.Requests;
using Get.Component.KioskExternalOperations.Models.Sbp.Responses;
using ObriRel.BraroTor.DTOs;
using ObriRel.BraroTor.Handlers;
using ObriRel.BraroTor.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Extensions;
using System;
using System.Linq;

namespace ObriRel.BraroTor
{
    public class ExternalOperations : ISbpExternalOperationsProcessor
    {
        /// <summary>
        /// External data key under which the QR reply is stored on an order.
        /// </summary>
        public const string ExternalDataOrder = "BRAROTOR";

        public SbpHoldAuthResponse HoldAuthOperation(SbpHoldAuthRequest sbpHoldAuthRequest)
        {
            var guid = sbpHoldAuthRequest.OrderId;
            var order = PluginContext.Operations.TryGetOrderById(guid) ??
                throw new ExternalOperationException((short)ExternalOperationErrorCode.IncorrectRequestArgument, "Incorrect param \"orderId\".");
            // MaxSum is the unpaid remainder in minor units. Example: an order of 500.00 with
            // 200.00 already paid gives 30000, and the cast truncates 12.345 to 1234.
            return new SbpHoldAuthResponse
            {
                PaymentTypeId = BraroTorPlugin.PaymentType.Id,
                ExtPaymentValidate = "",
                Points = 0,
                PointsEquiv = 0,
                MaxSum = (int)(Helpers.GetOrderResultSum(order) * 100),
                PaymentSystemKey = sbpHoldAuthRequest.PaymentSystemKey,
                AdditionalInfo = new AdditionalInfoViewModel
                {
                    Operation = "Display",
                    Type = AdditionalInfoType.Popup,
                    DataType = AdditionalInfoDataType.Image,
                    Data = Helpers.GetQr(order),
                    Header = Settings.Default.QrHeader,
                    Footer = Settings.Default.QrFooter,
                    Timer = $"{Settings.Default.QrExpiryTime}m",
                }
            };
        }

        public SbpHoldPaymentResponse HoldPaymentOperation(SbpHoldPaymentRequest sbpHoldPaymentRequest)
        {
            var paymentKey = sbpHoldPaymentRequest.PaymentSystemKey;
            var guid = sbpHoldPaymentRequest.OrderId;
            var order = PluginContext.Operations.TryGetOrderById(guid) ??
                throw new ExternalOperationException((short)ExternalOperationErrorCode.IncorrectRequestArgument, "Incorrect param \"orderId\".");

            // Written by Helpers.GetQr during HoldAuthOperation.
            var data = PluginContext.Operations.TryGetOrderExternalDataByKey(order, ExternalDataOrder);

            if (string.IsNullOrEmpty(data))
            {
                throw new ExternalOperationException((short)ExternalOperationErrorCode.IncorrectRequestArgument, "Cannot get init order data.");
            }

            var qrResponse = JsonConvert.DeserializeObject<QrResponse>(data);

            // Stays 0 when the order already has a payment of the plugin type. A repeated call
            // then approves 0 and adds no second payment item.
            int amount = 0;
            if (!order.Payments.Any(x => x.Type.Id == BraroTorPlugin.PaymentType.Id))
            {
                decimal sum = Helpers.GetOrderResultSum(order);

                //Проверка статуса платежа
                if (!PaymentHandler.CheckState(qrResponse))
                {
                    throw new ExternalOperationException((short)ExternalOperationErrorCode.PaymentError, "Payment declined");
                }

                // In minor units: a sum of 99.90 approves 9990. A sum under one kopeck adds no
                // payment item.
                amount = (int)(sum * 100);

                if (amount > 0)
                {
                    // Reads the order again by Id just before the edit, so the item is added to
                    // its current state and not to the copy fetched at the start.
                    order = PluginContext.Operations.GetOrderById(order.Id);
                    PluginContext.Operations.AddExternalPaymentItem(sum, false, null, null, BraroTorPlugin.PaymentType, order, BraroTorPlugin.Credentials);
                }
            }

            return new SbpHoldPaymentResponse
            {
                PaymentSystemKey = paymentKey,
                ApprovedSum = amount,
                Receipt = null,
                AdditionalInfo = new AdditionalInfo
                {
                    OrderId = guid,
                    TransactionId = ""
                },
            };
        }

        /// <summary>
        /// Copies the stored QR reply and the plugin's paid sum from the old order to the new one,
        /// then deletes the data from the old order. Each step runs in this order only after both
        /// orders and the stored data are found.
        /// </summary>
        public SbpOrderChangedResponse OrderChangedOperation(SbpOrderChangedRequest sbpOrderChangedRequest)
        {
            var guid = sbpOrderChangedRequest.OrderId;
            var newGuid = sbpOrderChangedRequest.NewOrderId;
            var paymentKey = sbpOrderChangedRequest.PaymentSystemKey;

            var order = PluginContext.Operations.TryGetOrderById(guid) ??
                        throw new ExternalOperationException((short)ExternalOperationErrorCode.IncorrectRequestArgument, "Incorrect param \"orderId\".");

            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, ExternalDataOrder)))
            {
                throw new ExternalOperationException((short)ExternalOperationErrorCode.OrderExternalOperationCustomError, "Cannot get init order data.");
            }
            var newOrder = PluginContext.Operations.TryGetOrderById(newGuid) ??
                throw new ExternalOperationException((short)ExternalOperationErrorCode.IncorrectRequestArgument, "Incorrect param \"newOrderId\".");

            PluginContext.Operations.AddOrderExternalData(ExternalDataOrder, PluginContext.Operations.TryGetOrderExternalDataByKey(order, ExternalDataOrder), false, newOrder, BraroTorPlugin.Credentials);

            // Adds up only payments of the plugin type, for example two items of 100.00 and 50.00
            // give 150.00.
            var paymentItemSum = order.Payments.Where(x => x.Type.Id == BraroTorPlugin.PaymentType.Id).Sum(x => x.Sum);

            // A total below one unit, such as 0.50, is rejected before anything is added to the
            // new order.
            if (paymentItemSum < 1)
            {
                throw new ExternalOperationException((short)ExternalOperationErrorCode.IncorrectRequestArgument, $"Incorrect payments sum [{paymentItemSum}] for '{BraroTorPlugin.PaymentType.Name}'");
            }

            newOrder = PluginContext.Operations.GetOrderById(newOrder.Id);
            PluginContext.Operations.AddExternalPaymentItem(paymentItemSum, false, null, null, BraroTorPlugin.PaymentType, newOrder, BraroTorPlugin.Credentials);

            // Reads the old order again before deleting its external data and logging its number.
            order = PluginContext.Operations.TryGetOrderById(guid);
            PluginContext.Operations.DeleteOrderExternalData(ExternalDataOrder, order, BraroTorPlugin.Credentials);

            PluginContext.Log.Info($"Moved SBP external data from temporary order #{order.Number} to new order #{newOrder.Number}");

            return new SbpOrderChangedResponse
            {
                PaymentSystemKey = paymentKey,
                ApprovedSum = (int)(paymentItemSum * 100),
                AdditionalInfo = new AdditionalInfo
                {
                    OrderId = guid
                },
                Receipt = null,
            };
        }

        public SbpCancelPaymentResponse CancelPaymentOperation(SbpCancelPaymentRequest sbpCancelPaymentRequest)
        {
            var guid = sbpCancelPaymentRequest.OrderId;
            var order = PluginContext.Operations.TryGetOrderById(guid) ??
                throw new ExternalOperationException((short)ExternalOperationErrorCode.IncorrectRequestArgument, "Incorrect param \"orderId\".");

            // The cancel logic lives in PaymentHandler; a false result becomes a payment error
            // here.
            bool canceled = PaymentHandler.CancelPayment(order);

            if (!canceled)
            {
                throw new ExternalOperationException((short)ExternalOperationErrorCode.PaymentExternalOperationCustomError, "Could not cancel external payment");
            }

            return new SbpCancelPaymentResponse
            {
                Status = "OK"
            };
        }
    }
}
