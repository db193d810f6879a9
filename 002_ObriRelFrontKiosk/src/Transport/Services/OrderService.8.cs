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
        private const string CustomerId = "customerId";
        private const string OrderId = "orderId";
        public const string IsNeedRecreateOrder = "isNeedRecreate";
        private const string Recreate = "recreateToDelivery";
        private const string HoldAuthKey = "holdAuth_";
        private const string OrderChangedKey = "orderChanged_";
        private const int InternalErrorCode = -32603;

        [JsonRpcMethod("addPayment")]
        public string AddPayment(Payment payment,
            Dictionary<string, object> transactionData,
            string userSession)
        {
            try
            {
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

                var order = PluginContext.Operations.GetOrderById(Guid.Parse(sessionData[OrderId].ToString()));
                // Marking the order as processing here lets Finalize skip the payment-sum check
                // while a payment is still being added; every exit path of the loop below must
                // remove the id again.
                _processingPaymentOrders.Add(order.Id);

                PluginContext.Log.Info("UserSessionDictionary [AddPayment] = " + JsonConvert.SerializeObject(sessionData));
                var isNeedRecreateOldVersion = sessionData.ContainsKey(IsNeedRecreateOrder);
                // Payments are stored for later replay only in the first pass of the old recreate
                // flow; when Finalize replays them it has already set the Recreate key, so
                // replayed payments are not stored a second time.
                if (!sessionData.ContainsKey(Recreate) && isNeedRecreateOldVersion && FenvoDexPlugin.UserSessionsDataInfos.TryGetValue(userSession, out var userSessionDataInfo))
                {
                    // The list is created on first use, so a session that never had a payment
                    // keeps a null list and Finalize checks for null before replaying.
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
                        // A zero or negative amount adds no payment item, but the order cache
                        // below is still refreshed with an empty payment map.
                        if (payment != null && payment.Amount > 0)
                        {
                            paymentsForCurrentOrder.Add(payment.Key, payment.Amount);
                            // Update the order before adding the payment item, because it can change
                            // the order state (add delivery payment)
                            order = PluginContext.Operations.GetOrderById(order.Id);
                            // Amounts arrive in minor units: 1250 becomes 12.50.
                            var paymentValue = Convert.ToDecimal(payment.Amount) / 100;
                            var paymentItem = PluginContext.Operations.AddExternalPaymentItem(paymentValue, false, externalPaymentItemAdditionalData, null,
                            FenvoDexPlugin.DefaultPayment, order, OperationServiceExtensions.GetCredentials(PluginContext.Operations));

                            if (TryGenerateOrderPaymentsData(order.Number, paymentValue, kioskPaymentInfo, paymentItem.Id, out var kioskOrderPaymentsData))
                            {
                                FenvoDexPlugin.KioskOrderPaymentsCache.AddOrUpdate(order.Id, kioskOrderPaymentsData);
                            }
                        }

                        // update the order
                        order = PluginContext.Operations.GetOrderById(order.Id);
                        if (TryGenerateOrderData(order, paymentsForCurrentOrder, transactionData, userSession, isNeedRecreateOldVersion, config.Id, out var kioskOrderСache))
                        {
                            FenvoDexPlugin.KioskOrderCache.AddOrUpdate(order.Id, kioskOrderСache);
                        }

                        // A paid order must not be picked up by the stuck-order cleanup, which
                        // would otherwise try to cancel it.
                        FenvoDexPlugin.AutoDeleteStuckOrdersCache.Delete(order.Id);
                        PluginContext.Log.Info($"Order #{order.Number}({order.Id}) result sum '{order.ResultSum}', added payments sum '{order.Payments.Sum(x => x.Sum)}'");

                        _processingPaymentOrders.Remove(order.Id);
                    }
                    catch (EntityAlreadyInUseException)
                    {
                        PluginContext.Log.Warn($"Cannot add payments to order #{order.Number}: entity already in use");
                        PluginContext.Operations.AddErrorMessage(string.Format(Resources.CannotAddPayment, order.Number), "FenvoDex", null);
                        // The order stays in _processingPaymentOrders here, so the while condition
                        // repeats the attempt after this pause.
                        Thread.Sleep(1000);
                    }
                    catch (Exception e)
                    {
                        PluginContext.Log.Error($"Got {e.GetType()} in {nameof(AddPayment)}", e);

                        // The id is removed before rethrowing so Finalize does not treat the order
                        // as still being paid.
                        _processingPaymentOrders.Remove(order.Id);
                        throw new JsonRpcException((int)eErrorCode.ERROR_ADD_PAYMENT, "Add Payment Exception.", e);
                    }
                }
                while (_processingPaymentOrders.Contains(order.Id));
                return "OK";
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

        [JsonRpcMethod("")]
        public void PaymentReturned(Guid? orderId, string message, bool refundStatus = false)
        {
            try
            {
                // Guid.Empty is rejected as well as null, because no cached order can match it.
                if (!orderId.HasValue || orderId.Equals(Guid.Empty))
                {
                    throw new JsonRpcException((int)eErrorCode.ERROR_ADD_PAYMENT, "Filed Error.", "Field 'orderId' is null or empty.");
                }

                if (!FenvoDexPlugin.KioskOrderCache.TryGetById(orderId.Value, out var orderCache))
                {
                    throw new JsonRpcException((int)eErrorCode.ERROR_ADD_PAYMENT, "Failed get cache.", "Failed to get order cache for refund.");
                }

                // A failed refund is shown to the terminal operator; the status is recorded either
                // way.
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
        /// Finalizing Order After Payment
        /// </summary>
        [JsonRpcMethod("finalize")]
        public OrderInfoResponse Finalize(string locatorNum,
            string userSession,
            bool paidOnKiosk)
        {
            IOrder order;
            string orderNumber;
            string externalNumber;
            try
            {
                if (!UserSessionDictionary.TryGetValue(userSession, out var sessionData))
                {
                    throw new JsonRpcException((int)eErrorCode.ERROR_ADD_PAYMENT, "Finalize Exception.", "Failed to get order cache.");
                }

                order = PluginContext.Operations.GetOrderById(Guid.Parse(sessionData[OrderId].ToString()));
                if (order == null)
                {
                    throw new JsonRpcException((int)eErrorCode.ERROR_ADD_PAYMENT, "Finalize Exception.", "Field 'order' is null.");
                }

                // While a payment is still being added the sums may not match yet, so the
                // paid-on-kiosk checks are skipped rather than failing the finalize.
                var orderIsProcessingPayment = _processingPaymentOrders.Contains(order.Id);
                if (!orderIsProcessingPayment)
                {
                    if (paidOnKiosk)
                    {
                        if (order.Payments == null || order.Payments.Count == 0 || order.ResultSum != order.Payments.Sum(x => x.Sum))
                        {
                            throw new JsonRpcException((int)eErrorCode.ERROR_ADD_PAYMENT, "Finalize Exception.", $"The amount of payments is not equal to the amount of the order. [{order.ResultSum} != {order.Payments?.Sum(x => x.Sum)}]");
                        }
                    }

                    // Only a warning: an order covered fully by bonuses has no kiosk payment and
                    // so no entry in the paid-order cache.
                    if (paidOnKiosk && !FenvoDexPlugin.KioskOrderCache.TryGetById(order.Id, out _))
                    {
                        PluginContext.Log.Warn($"The order №{order.Number}({order.Id}) is not in the cache of paid orders, it may have been fully paid for with bonuses");
                    }
                }

                orderNumber = order.Number.ToString();
                // The original id is kept because the order variable is replaced by the recreated
                // delivery order below, and the old id is still needed for hold notifications and
                // cleanup.
                var orderId = order.Id;

                if (FenvoDexPlugin.GeneralSettings.CreateDeliveryOrderAfterPayment && FenvoDexPlugin.UserSessionsDataInfos.TryGetValue(userSession, out var userSessionDataInfo))
                {
                    try
                    {
                        PluginContext.Log.Info($"Try recreating order #{order.Number}'{order.Id}'");
                        PluginContext.Log.Info("UserSessionDataInfo = " + JsonConvert.SerializeObject(userSessionDataInfo));
                        // Setting Recreate before the replay keeps AddPayment from storing the
                        // replayed payments again. Dictionary.Add throws if the key already
                        // exists, which the catch below only logs.
                        sessionData.Add(Recreate, true);
                        var response = SubmitBasket(userSessionDataInfo.Basket, userSessionDataInfo.Params, "0", userSession);
                        order = PluginContext.Operations.GetOrderById(response.OrderInfo.Id);
                        orderNumber = order.Number.ToString();

                        // The session now points to the new order so the replayed AddPayment calls
                        // pay it instead of the old one.
                        sessionData.Remove(OrderId);
                        sessionData.Add(OrderId, order.Id);

                        if (userSessionDataInfo.PaymentsInfo?.Count > 0)
                        {
                            // ToArray takes a snapshot so the replay does not run over a list that
                            // may change while AddPayment runs.
                            foreach ((Payment paymentInfo, Dictionary<string, object> transactionData) in userSessionDataInfo.PaymentsInfo.ToArray())
                            {
                                AddPayment(paymentInfo, transactionData, userSession);
                            }
                        }

                        // Each payment hold recorded under a holdAuth_ key is told that the order
                        // id changed, so the hold follows the new order.
                        if (sessionData.Keys.Any(x => x.Contains(HoldAuthKey)))
                        {
                            var holdPaymentsSystemKeys = new List<string>(sessionData
                                .Where(x => x.Key.Contains(HoldAuthKey))
                                .Select(x => JsonConvert.DeserializeObject<PaymentHoldResult>(x.Value.ToString()).PaymentSystemKey));
                            PluginContext.Log.Info($"[finalize] holdPaymentsSystemKeys: {JsonConvert.SerializeObject(holdPaymentsSystemKeys)}");

                            foreach (var paymentSystemKey in holdPaymentsSystemKeys)
                            {
                                try
                                {
                                    var result = FenvoDexPlugin.ExternalOperationsKioskService.OrderChangedExternal(paymentSystemKey, new Component.KioskExternalOperations.Models.Common.Requests.OrderChangedRequest(orderId, order.Id, Guid.Parse(userSession), paymentSystemKey));
                                    // we need to delete if exist (For when the basket has recreated once again)
                                    if (sessionData.ContainsKey(OrderChangedKey + paymentSystemKey))
                                    {
                                        sessionData.Remove(OrderChangedKey + paymentSystemKey);
                                    }
                                    sessionData.Add(OrderChangedKey + paymentSystemKey, result);
                                }
                                catch (Exception e)
                                {
                                    // A failure for one payment system is logged so the other
                                    // holds are still notified.
                                    PluginContext.Log.Error($"ReAdding payment error for {paymentSystemKey}:\n{e}");
                                }
                            }
                        }

                        // The old order gets a time one hour in the past so the stuck-order
                        // cleanup treats it as expired right away.
                        FenvoDexPlugin.AutoDeleteStuckOrdersCache.AddOrUpdate(orderId, DateTime.Now.AddHours(-1));
                    }
                    catch (Exception e)
                    {
                        PluginContext.Log.Error($"{e}");
                    }
                }

                // A random external number, when one exists, replaces the order number shown to
                // the guest.
                if (RandomExternalOrderNumbers.TryGetValue(order.Id, out externalNumber))
                {
                    orderNumber = externalNumber;
                }
                else
                {
                    externalNumber = string.Empty;
                }

                PluginContext.Log.Info($"Finalizing {(orderIsProcessingPayment ? "still unpaid" : "")} order #{orderNumber}({externalNumber}) whith id '{order.Id}'");

                // With a limit of 4, "37" becomes "0037" and "123456" keeps its last four digits,
                // "3456".
                if (_maxOrderNumberLength > 0 && orderNumber.Length != _maxOrderNumberLength)
                {
                    if (orderNumber.Length < _maxOrderNumberLength)
                    {
                        orderNumber = orderNumber.PadLeft((int)_maxOrderNumberLength, '0');
                    }
                    else
                    {
                        orderNumber = orderNumber.Substring(orderNumber.Length - (int)_maxOrderNumberLength);
                    }
                }

                PluginContext.Log.Info($"Order result sum '{order.ResultSum}', order payments sum '{order.Payments?.Sum(x => x.Sum)}'");
                // A finalized order must not be removed by the stuck-order cleanup.
                FenvoDexPlugin.AutoDeleteStuckOrdersCache.Delete(order.Id);

                var id = (Guid)JsonRpcContext.Current().Value;
                var wsClient = WebSocketServer.ConnectedClientsCache.GetValueOrDefault(id);
                if (!string.IsNullOrEmpty(wsClient?.UserSessionId))
                {
                    PluginContext.Log.Info($"For connection id: {id}, user session: {wsClient.UserSessionId} will be changing to null, because order is finalized");
                    // Clearing the session on the connection means a later request from this
                    // client starts a new session instead of reusing the finalized one.
                    wsClient?.SetUserSessionId(null);
                }

                if (order is IDeliveryOrder deliveryOrder)
                {
                    TryChangeOrderExpectedDeliverTime(deliveryOrder);
                }

                if (paidOnKiosk)
                {
                    // EditOrder runs on a separate thread, so the response is not delayed by it;
                    // failures there do not reach this caller.
                    var thread = new Thread(() =>
                    {
                        EditOrder(locatorNum, order, externalNumber);
                    });
                    thread.Start();
                }

                var additionalInfo = FenvoDexPlugin.ExternalOperationsKioskService.GetAdditionalPrintInfoExternal(order.Id);

                var codeInfo = ToiletService.GetToiletCode();
                if (codeInfo != null)
                {
                    additionalInfo.Add(codeInfo.AdditionalInfo);
                }

                return new OrderInfoResponse(orderNumber,
                    Settings.Default.PrintOrderNumber,
                    additionalInfo);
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
        /// Always returns a completed task; errors are logged, not thrown. With no session or order
        /// id the lookup uses Guid.Empty and returns after the not-found warning.
        /// </summary>
        public static Task RemoveHungOrder(string userSession)
        {
            try
            {
                var orderId = Guid.Empty;
                if (UserSessionDictionary.TryGetValue(userSession, out var bag) && bag.TryGetValue(OrderId, out var orderIdStr))
                {
                    orderId = Guid.Parse(orderIdStr.ToString());
                }

                var order = PluginContext.Operations.TryGetOrderById(orderId);

                if (order == null)
                {
                    PluginContext.Log.Warn($"Can't find order by id {orderId} for user session {userSession}");
                    return Task.CompletedTask;
                }

                // An order that holds a kiosk payment is never removed, so paid orders cannot be
                // lost through cleanup.
                if (order.Payments.Any(p => p.Type.Id == FenvoDexPlugin.DefaultPayment.Id))
                {
                    PluginContext.Log.Warn($"Order id: {orderId} number: {order.Number} can't be removed, because it contains kiosk payment type: {FenvoDexPlugin.DefaultPayment.Name}");
                    return Task.CompletedTask;
                }

                // Only orders still in New status are removed; others are just logged.
                if (order.Status == OrderStatus.New)
                {
                    if (order is IDeliveryOrder delOrder)
                    {
                        var deliveryCancelCauses = PluginContext.Operations.GetDeliveryCancelCauses();
                        // The first cancel cause is used; this throws if none are set up, and the
                        // outer catch logs it.
                        PluginContext.Operations.CancelNewDelivery(delOrder, deliveryCancelCauses.First(), string.Empty, OperationServiceExtensions.GetCredentials(PluginContext.Operations));
                    }
                    else
                    {
                        DeleteCommonOrder(userSession, order);
                    }

                    PluginContext.Log.Info($"{(order is IDeliveryOrder ? "Delivery" : "Common")} order id: {orderId} number: {order.Number} successfully removed!");
                }
                else
                {
                    PluginContext.Log.Info($"Unable to delete stuck order number: {order.Number} id: {order.Id}, order status is {Enum.GetName(typeof(OrderStatus), order.Status)}");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got error in RemoveHungOrder", ex);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Printed items are cancelled through the kitchen without write-off, unprinted items are
        /// deleted one by one, and only then is the order itself deleted and its session dropped.
        /// </summary>
        private static void DeleteCommonOrder(string userSession, IOrder order)
        {
            var editSession = PluginContext.Operations.CreateEditSession();
            //Sending an order to delete from the kitchen. No money was taken from the client for this order.
            if (order.Items.Count > 0)
            {
                // The order is loaded again so that item state such as print time and deletion is
                // current.
                order = PluginContext.Operations.GetOrderById(order.Id);
                //In the kitchen, we cancel only those positions that have already been printed on the kitchen printer by the cancel cooking cheque method
                var activeOrderItems = order.Items.Where(x => x.PrintTime.HasValue && !x.Deleted).ToList();
                if (activeOrderItems != null && activeOrderItems.Count > 0)
                {
                    // Requires a removal type with no write-off; First throws if none exists.
                    var removalType = PluginContext.Operations.GetActiveRemovalTypes().First(x => x.WriteoffType == WriteoffType.None);
                    editSession.DeletePrintedOrderItems("Kiosk stuck order deleting", WriteoffOptions.WithoutWriteoff(removalType), order, activeOrderItems);
                }

                //Deleting an order entry which is not in the kitchen (in the "added" status).
                foreach (IOrderRootItem orderItem in order.Items.Where(x => !x.PrintTime.HasValue))
                {
                    try
                    {
                        // The order is loaded again before each deletion because earlier edits
                        // change it; one failed item is logged and the others are still tried.
                        order = PluginContext.Operations.GetOrderById(order.Id);
                        editSession.DeleteOrderItem(order, orderItem);
                    }
                    catch (Exception e)
                    {
                        PluginContext.Log.Warn($"Deleting {orderItem.Id} error for stuck order #{order.Number}\n {e}");
                    }
                }
            }

            if (editSession.HasChanges)
            {
                PluginContext.Operations.SubmitChanges(editSession, OperationServiceExtensions.GetCredentials(PluginContext.Operations));
            }

            // The order is loaded again after the changes are submitted, so DeleteOrder gets the
            // current state.
            order = PluginContext.Operations.GetOrderById(order.Id);
            PluginContext.Operations.DeleteOrder(order, OperationServiceExtensions.GetCredentials(PluginContext.Operations));
            UserSessionDictionary.Remove(userSession);
        }

        /// <summary>
        /// Products that are not marked get an empty FiscalData. For marked products with a volume,
        /// the quantity is scaled: 2 items at volume 0.5 give 1.0.
        /// </summary>
        private FiscalData GetFiscalDataForBasketItem(Guid productId, decimal amount)
        {
            var data = FenvoDexPlugin.ExternalDataOperationService.MarkedProducts?
                    .FirstOrDefault(p => Guid.TryParse(p.ProductId, out var id) && id.Equals(productId));
            if (data == null)
            {
                return new FiscalData();
            }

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
        /// Returns the number already given to this order if there is one, so repeated calls do not
        /// issue a second number.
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
                    // The upper bound of Random.Next is exclusive, so the letter is A through Y,
                    // never Z.
                    letter = (char)rnd.Next(65, 90);
                }
                while (letter == 'O');

                randomOrderNumber += letter;
                // Likewise the number is 1 through 98, so a result looks like "K7" or "B42".
                randomOrderNumber += rnd.Next(1, 99).ToString();
            }
            while (RandomExternalOrderNumbers.Values.Contains(randomOrderNumber));

            RandomExternalOrderNumbers.Add(orderId, randomOrderNumber);
            return randomOrderNumber;
        }

        /// <summary>
        /// Always succeeds; the Try form only mirrors TryGenerateOrderData.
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
