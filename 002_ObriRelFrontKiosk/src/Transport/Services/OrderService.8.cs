/*
 * Handles kiosk JSON-RPC calls that add payments to an order and record refund outcomes, together
 * with helpers for fiscal data, short external order numbers and cached payment records.
 * AddPayment resolves the caller's session, authorization and kiosk configuration, then adds an
 * external payment item inside a retry loop that repeats while another terminal holds the order.
 * It writes the resulting payment and order snapshots into the plugin caches. PaymentReturned only
 * updates the refund flag on an order already in the order cache. The methods share
 * UserSessionDictionary, _processingPaymentOrders, RandomExternalOrderNumbers and the
 * FenvoDexPlugin caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using Get.KioskData.DTOs.Loyalty;
using Get.KioskData.DTOs.Toilet;
using Get.KioskData.Menu;
using Get.KioskData.Models;
using ObriRel.Front.Kiosk.DTO;
using ObriRel.Front.Kiosk.iiko;
using ObriRel.Front.Kiosk.Properties;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Socket;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.Json;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    public partial class OrderService : JsonRpcService, IOrderService
    {
        /// <summary>
        /// Keys looked up in the per-session data dictionary: CustomerId and OrderId hold values,
        /// while IsNeedRecreateOrder and Recreate are tested only for presence.
        /// </summary>
        private const string CustomerId = "customerId";
        private const string OrderId = "orderId";
        public const string IsNeedRecreateOrder = "isNeedRecreate";
        private const string Recreate = "recreateToDelivery";
        private const string HoldAuthKey = "holdAuth_";
        private const string OrderChangedKey = "orderChanged_";

        /// <summary>
        /// Payment.Amount is an integer in hundredths and is divided by 100 before use. The checks
        /// run in a fixed order: session, authorization, configuration, then a null payment. Each
        /// one fails with a JsonRpcException. On success the method returns "OK".
        /// </summary>
        [JsonRpcMethod("addPayment")]
        public string AddPayment(Payment payment,
            Dictionary<string, object> transactionData,
            string userSession)
        {
            try
            {
                // The context value is cast to a Guid connection id, which is used for the
                // authorization lookup. A non-Guid value throws an InvalidCastException, which the
                // outer handler turns into an internal error.
                var id = (Guid)JsonRpcContext.Current().Value;
                if (!UserSessionDictionary.TryGetValue(userSession, out var sessionData))
                {
                    throw new JsonRpcException((int)eErrorCode.ERROR_ADD_PAYMENT, "Add Payment Exception.", "Failed to get order cache.");
                }

                if (!WebSocketServer.TryGetAuthorizationById(id, out var guid))
                {
                    throw new JsonRpcException((int)eErrorCode.ERROR_UNAUTHORIZED, "Unauthorized Exception.", "Authorize first!");
                }

                if (!ConfigStorage.TryGetConfigurationById(guid, out var config))
                {
                    throw new JsonRpcException((int)eErrorCode.ERROR_CONFIGURATION, "Configuration Exception.", "Not found Kiosk Configuration.");
                }

                if (payment == null)
                {
                    throw new JsonRpcException((int)eErrorCode.ERROR_ADD_PAYMENT, "Add Payment Exception.", "Payment info in request is null.");
                }

                // Putting the order id into _processingPaymentOrders keeps the do-while loop below
                // running. Only a successful pass or an unexpected exception removes it. An in-use
                // conflict leaves it in place, so the loop retries.
                var order = PluginContext.Operations.GetOrderById(Guid.Parse(sessionData[OrderId].ToString()));
                _processingPaymentOrders.Add(order.Id);

                PluginContext.Log.Info("UserSessionDictionary [AddPayment] = " + JsonConvert.SerializeObject(sessionData));
                var isNeedRecreateOldVersion = sessionData.ContainsKey(IsNeedRecreateOrder);
                // The payment is also kept in the session info only for the older recreate flow.
                // That flow applies when the isNeedRecreate key is present, the recreateToDelivery
                // key is absent and the session info exists.
                if (!sessionData.ContainsKey(Recreate) && isNeedRecreateOldVersion && FenvoDexPlugin.UserSessionsDataInfos.TryGetValue(userSession, out var userSessionDataInfo))
                {
                    userSessionDataInfo.PaymentsInfo ??= new ();
                    userSessionDataInfo.PaymentsInfo.Add((payment, transactionData));
                    PluginContext.Log.Info("UserSessionsDataInfos [AddPayment] = " + JsonConvert.SerializeObject(userSessionDataInfo));
                }

                // we will try to pay several times because
                // the order may be busy at other terminals that are currently working in it
                do
                {
                    try
                    {
                        // we update the order before each payment, because each subsequent payment can
                        // change the state of the order and break the next one (change source to "delivery Operator")
                        order = PluginContext.Operations.GetOrderById(Guid.Parse(sessionData[OrderId].ToString()));
                        PluginContext.Log.Info($"Adding payments for order #{order.Number} with id '{order.Id}'");


                        var kioskPaymentInfo = new KioskPaymentInfo()
                        {
                            SSTCode = config.Code,
                            ReceiptDeliveryMethod = string.Empty,
                            TransactionData = transactionData,
                            GuestId = sessionData.TryGetValue(CustomerId, out var customerId) ? customerId.ToString() : string.Empty
                        };
                        var externalPaymentItemAdditionalData = new ExternalPaymentItemAdditionalData()
                        {
                            CustomData = JsonConvert.SerializeObject(kioskPaymentInfo)
                        };
                        var paymentsForCurrentOrder = new Dictionary<string, int>();
                        // With an amount of zero or less, no payment item is added. The order data
                        // is still regenerated, but with an empty payment dictionary.
                        if (payment != null && payment.Amount > 0)
                        {
                            paymentsForCurrentOrder.Add(payment.Key, payment.Amount);
                            // Update the order before adding the payment item, because it can change
                            // the order state (add delivery payment)
                            order = PluginContext.Operations.GetOrderById(order.Id);
                            // Example: an amount of 12345 becomes 123.45.
                            var paymentValue = Convert.ToDecimal(payment.Amount) / 100;
                            // The item is added with FenvoDexPlugin.DefaultPayment as its payment
                            // type. Kiosk details such as the SST code, the transaction data and
                            // the guest id travel as serialized custom data.
                            var paymentItem = PluginContext.Operations.AddExternalPaymentItem(paymentValue, false, externalPaymentItemAdditionalData, null,
                            FenvoDexPlugin.DefaultPayment, order, OperationServiceExtensions.GetCredentials(PluginContext.Operations));

                            // The helper always returns true, so every added item updates the
                            // payments cache, keyed by order id.
                            if (TryGenerateOrderPaymentsData(order.Number, paymentValue, kioskPaymentInfo, paymentItem.Id, out var kioskOrderPaymentsData))
                            {
                                FenvoDexPlugin.KioskOrderPaymentsCache.AddOrUpdate(order.Id, kioskOrderPaymentsData);
                            }
                        }

                        // update the order
                        order = PluginContext.Operations.GetOrderById(order.Id);
                        // The order is read again so the cached snapshot includes the payment just
                        // added.
                        if (TryGenerateOrderData(order, paymentsForCurrentOrder, transactionData, userSession, isNeedRecreateOldVersion, config.Id, out var kioskOrderCache))
                        {
                            FenvoDexPlugin.KioskOrderCache.AddOrUpdate(order.Id, kioskOrderCache);
                        }

                        // Once a payment has been processed, the order is removed from the
                        // stuck-order auto-delete cache.
                        FenvoDexPlugin.AutoDeleteStuckOrdersCache.Delete(order.Id);
                        PluginContext.Log.Info($"Order #{order.Number}({order.Id}) result sum '{order.ResultSum}', added payments sum '{order.Payments.Sum(x => x.Sum)}'");

                        _processingPaymentOrders.Remove(order.Id);
                    }
                    catch (EntityAlreadyInUseException)
                    {
                        // The order id stays in the processing set, so the loop runs again after
                        // this one-second pause. It repeats until a pass succeeds or another
                        // exception escapes.
                        PluginContext.Log.Warn($"Cannot add payments to order #{order.Number}: entity already in use");
                        PluginContext.Operations.AddErrorMessage(string.Format(Resources.CannotAddPayment, order.Number), "FenvoDex", null);
                        Thread.Sleep(1000);
                    }
                    catch (Exception e)
                    {
                        PluginContext.Log.Error($"Got {e.GetType()} in {nameof(AddPayment)}", e);

                        // The marker is cleared before the error is rethrown so the order is not
                        // left flagged as processing.
                        _processingPaymentOrders.Remove(order.Id);
                        throw new JsonRpcException((int)eErrorCode.ERROR_ADD_PAYMENT, "Add Payment Exception.", e);
                    }
                }
                while (_processingPaymentOrders.Contains(order.Id));
                return "OK";
            }
            catch (JsonRpcException)
            {
                // JSON-RPC errors raised above pass through unchanged. Any other exception is
                // logged and reported with InternalErrorCode and its message.
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
                throw new JsonRpcException(InternalErrorCode, e.Message, null);
            }
        }

        [JsonRpcMethod("")]
        public void PaymentReturned(Guid? orderId, string message, bool refundStatus = false)
        {
            try
            {
                if (!orderId.HasValue || orderId.Equals(Guid.Empty))
                {
                    throw new JsonRpcException((int)eErrorCode.ERROR_ADD_PAYMENT, "Filed Error.", "Field 'orderId' is null or empty.");
                }

                // Only orders already present in KioskOrderCache can be updated. An unknown id is
                // rejected rather than given a new entry.
                if (!FenvoDexPlugin.KioskOrderCache.TryGetById(orderId.Value, out var orderCache))
                {
                    throw new JsonRpcException((int)eErrorCode.ERROR_ADD_PAYMENT, "Failed get cache.", "Failed to get order cache for refund.");
                }

                if (!refundStatus)
                {
                    PluginContext.Operations.AddErrorMessage(Resources.RefundErrorOnKiosk + " " + message, "FenvoDex", null);
                }

                orderCache.NotifyForRefund = refundStatus;
                FenvoDexPlugin.KioskOrderCache.AddOrUpdate(orderId.Value, orderCache);
            }
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
                throw new JsonRpcException(InternalErrorCode, e.Message, null);
            }
        }


        /// <summary>
        /// Finds a marked product whose ProductId parses as a Guid equal to productId; ids that
        /// fail to parse are skipped. If there is no match, or MarkedProducts is null, an empty
        /// FiscalData is returned.
        /// </summary>
        private FiscalData GetFiscalDataForBasketItem(Guid productId, decimal amount)
        {
            var data = FenvoDexPlugin.ExternalDataOperationService.MarkedProducts?
                    .FirstOrDefault(p => Guid.TryParse(p.ProductId, out var id) && id.Equals(productId));
            if (data == null)
            {
                return new FiscalData();
            }

            // When a volume is set, the quantity is scaled by it. Example: an amount of 3 with a
            // volume of 0.5 gives 1.5.
            var productAmount = data.Volume.HasValue
                    ? amount * data.Volume.Value
                    : amount;
            return new FiscalData((int?)Convert.ToInt32(data.FicscalTags.Unit.Value),
                    Convert.ToDouble(productAmount),
                    data.FicscalTags.FoivId.Value,
                    data.FicscalTags.FoundationDocumentData.Value,
                    data.FicscalTags.FoundationDocumentDocumentNumber.Value,
                    data.FicscalTags.IndustrialProps.Value,
                    Convert.ToInt32(data.FicscalTags.SignOfTheSubjectOfCalculation.Value));
        }

        /// <summary>
        /// Returns the number already assigned to this order if there is one. Otherwise it builds a
        /// new code of one letter followed by a number and records it, so later calls for the same
        /// order return the same code.
        /// </summary>
        private string GetRandomOrderNumber(Guid orderId)
        {
            var randomOrderNumber = string.Empty;
            if (RandomExternalOrderNumbers.TryGetValue(orderId, out randomOrderNumber))
            {
                return randomOrderNumber;
            }

            var rnd = new Random();
            do
            {
                randomOrderNumber = string.Empty;
                var letter = (char)0;
                // symbol O is ignored because it can be mistaken for a number 0
                do
                {
                    // Random.Next(65, 90) excludes its upper bound, so the letter falls between
                    // 'A' and 'Y'. The inner loop redraws whenever it gets 'O'.
                    letter = (char)rnd.Next(65, 90);
                }
                while (letter == 'O');

                randomOrderNumber += letter;
                // The number is from 1 to 98 and has no padding, so codes look like "K7" or "K42".
                randomOrderNumber += rnd.Next(1, 99).ToString();
            }
            while (RandomExternalOrderNumbers.Values.Contains(randomOrderNumber));

            RandomExternalOrderNumbers.Add(orderId, randomOrderNumber);
            return randomOrderNumber;
        }

        /// <summary>
        /// Packs the order number, payment sum, serialized kiosk payment info and payment item id
        /// into a cache record. It always succeeds.
        /// </summary>
        private bool TryGenerateOrderPaymentsData(
            int orderNumber,
            decimal paymentItemSum,
            KioskPaymentInfo paymentInfo,
            Guid paymentId,
            out KioskOrderPaymentsData kioskOrderPaymentsData)
        {
            kioskOrderPaymentsData = new KioskOrderPaymentsData()
            {
                OrderNumber = orderNumber,
                Sum = paymentItemSum,
                PaymentInfo = JsonConvert.SerializeObject(paymentInfo),
                PaymentId = paymentId
            };
            return true;
        }
    }
}
