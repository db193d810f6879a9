/*
 * Order-editing helpers for the kiosk JSON-RPC order service: deleting stuck orders, building
 * cached refund and payment records, and post-processing a kiosk order once it reaches the front.
 * EditOrder drives the main path. It waits until the order is no longer in
 * _processingPaymentOrders, applies the external number and locator text, prints unprinted items,
 * starts cooking, and may pay the order depending on CloseOrderMode. Most Try* helpers re-read the
 * order by Id before each API call and retry when the front reports EntityAlreadyInUseException.
 * Shared state includes RandomExternalOrderNumbers, _processingPaymentOrders and
 * _paymentErrorOrderCache.
 */
using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using Get.KioskData.Enums;
using ObriRel.Front.Kiosk.Extensions;
using ObriRel.Front.Kiosk.Interfaces;
using ObriRel.Front.Kiosk.iiko;
using ObriRel.Front.Kiosk.Properties;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Sentry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Threading;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    public partial class OrderRpcService : JsonRpcService, Interfaces.IOrderService
    {
        /// <summary>
        /// Удаляет обычный заказ вместе с его позициями.
        /// </summary>
        private static void DeleteCommonOrder(IOrder order)
        {
            // One edit session collects the removal of printed items and is submitted once at the
            // end; the deletions of unprinted items go through the same session.
            var editSession = PluginContext.Operations.CreateEditSession();

            if (order.Items.Count > 0)
            {
                // The order is re-read so that PrintTime and Deleted reflect the current state
                // rather than the snapshot passed in.
                order = PluginContext.Operations.GetOrderById(order.Id);

                var orderPrintedItems = order.Items
                    .Where(x => x.PrintTime.HasValue && !x.Deleted)
                    .ToList();

                if (orderPrintedItems != null && orderPrintedItems.Count > 0)
                {
                    // Printed items can only be removed with a removal type; the first active one
                    // with WriteoffType.None is used, so nothing is written off. First throws if
                    // no such type is active.
                    var defaultRemovalType = PluginContext
                        .Operations.GetActiveRemovalTypes()
                        .First(x => x.WriteoffType == WriteoffType.None);
                    editSession.DeletePrintedOrderItems(
                        "Kiosk stuck order deleting",
                        WriteoffOptions.WithoutWriteoff(defaultRemovalType),
                        order,
                        orderPrintedItems
                        );
                }

                // Unprinted items are deleted one by one. A failure on one item is logged and
                // skipped, so the remaining items and the final order deletion still run.
                foreach (var orderRootItem in order.Items.Where(x => !x.PrintTime.HasValue).ToList())
                {
                    try
                    {
                        order = PluginContext.Operations.GetOrderById(order.Id);
                        editSession.DeleteOrderItem(order, orderRootItem);
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Log.Warn($"Deleting {orderRootItem.Id} error for stuck order #{order.Number}\n {ex}");
                    }
                }
            }

            // SubmitChanges is skipped when nothing was queued, for example when the order had no
            // items.
            if (editSession.HasChanges)
            {
                PluginContext.Operations.SubmitChanges(editSession, PluginContext.Operations.GetCredentials());
            }

            // The order is fetched again after submitting, so DeleteOrder receives the version
            // with its items already removed.
            order = PluginContext.Operations.GetOrderById(order.Id);
            PluginContext.Operations.DeleteOrder(order, PluginContext.Operations.GetCredentials());
        }

        /// <summary>
        /// Returns a short external number such as "K42", cached per order Id so repeated calls for
        /// the same order give the same value.
        /// </summary>
        private string GetRandomOrderNumber(Guid orderId)
        {
            var orderNumber = string.Empty;

            if (RandomExternalOrderNumbers.TryGetValue(orderId, out orderNumber))
            {
                return orderNumber;
            }

            var rs = new Random();

            do
            {
                orderNumber = string.Empty;

                var charValue = '\0';

                do
                {
                    // Next(65, 90) yields codes 65..89, so the letter is 'A'..'Y'; 'O' is redrawn.
                    charValue = (char)rs.Next(65, 90);
                }
                while (charValue == 'O');

                orderNumber += charValue;
                // Next(1, 99) appends 1..98 without padding, so results look like "B7" or "M98".
                orderNumber += rs.Next(1, 99);
            }
            while (RandomExternalOrderNumbers.Values.Contains(orderNumber));

            RandomExternalOrderNumbers.Add(orderId, orderNumber);

            return orderNumber;
        }

        /// <summary>
        /// Wraps one payment into a KioskOrderPaymentsData record with paymentInfo serialized to
        /// JSON; it always returns true.
        /// </summary>
        private bool TryGenerateOrderPaymentsData(
            int orderNumber,
            decimal paymentItemSum,
            KioskPaymentInfo paymentInfo,
            Guid paymentId,
            out KioskOrderPaymentsData kioskOrderPaymentsData)
        {
            kioskOrderPaymentsData = new KioskOrderPaymentsData
            {
                OrderNumber = orderNumber,
                Sum = paymentItemSum,
                PaymentInfo = JsonConvert.SerializeObject(paymentInfo),
                PaymentId = paymentId
            };

            return true;
        }

        /// <summary>
        /// Builds a cache entry for an order paid outside the kiosk: the payment and transaction
        /// dictionaries are empty and IsWithoutKioskPayment is set. Errors are logged and reported
        /// as false with a null output.
        /// </summary>
        private bool TryGenerateOrderData(
            IOrder order,
            string userSession,
            Guid tid,
            out KioskOrderCache kioskOrderCache)
        {
            kioskOrderCache = null;
            try
            {
                if (order == null || order.Id.Equals(Guid.Empty))
                {
                    throw new Exception($"Failed to generate order data because the order is null or the ID is empty.");
                }

                // The refund code is a random number 0..9999 padded to four digits, e.g. 37
                // becomes "0037".
                var code = ToCardNumber(GetRandomCodeNumber(10000));

                var kioskRefundData = new KioskRefundData
                {
                    Code = code,
                    OrderId = order.Id.ToString(),
                    Payments = new Dictionary<string, int>(),
                    TransactionData = new Dictionary<string, object>(),
                    UserSession = userSession,
                };

                kioskOrderCache = new KioskOrderCache
                {
                    KioskRefundData = kioskRefundData,
                    IsWithoutKioskPayment = true,
                    Tid = tid,
                };

                return true;
            }
            catch (Exception e)
            {
                PluginContext.Log.Warn($"TryGenerateOrderData:{e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Builds a cache entry for a kiosk-paid order. A null or empty payments map is rejected by
        /// throwing inside the try block, so the caller only sees false and a warning in the log.
        /// </summary>
        private bool TryGenerateOrderData(
            IOrder order,
            Dictionary<string, int> payments,
            Dictionary<string, object> transactionData,
            string userSession,
            bool isNeedRecreateOrder,
            Guid tid,
            out KioskOrderCache kioskOrderCache)
        {
            kioskOrderCache = null;
            try
            {
                if (order == null || order.Id.Equals(Guid.Empty))
                {
                    throw new Exception($"Failed to generate order data because the order is null or the ID is empty.");
                }

                if (payments == null || payments.Count == 0)
                {
                    throw new Exception($"Failed to generate order data because the payments is null.");
                }

                var code = ToCardNumber(GetRandomCodeNumber(10000));

                var kioskRefundData = new KioskRefundData
                {
                    Code = code,
                    OrderId = order.Id.ToString(),
                    Payments = payments,
                    TransactionData = transactionData,
                    UserSession = userSession,
                };

                kioskOrderCache = new KioskOrderCache
                {
                    KioskRefundData = kioskRefundData,
                    IsNeedRecreateOrder = isNeedRecreateOrder,
                    Tid = tid,
                };

                return true;
            }
            catch (Exception e)
            {
                PluginContext.Log.Warn($"TryGenerateOrderData:{e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Unlike the other builders, this one throws JsonRpcException rather than returning null.
        /// It needs a current JSON-RPC call context whose value is the caller's Guid auth key.
        /// </summary>
        public static KioskOrderCache TryGenerateSbpOrderData(Guid orderId, string userSession, int paymentSum)
        {
            var authKey = (Guid)JsonRpcContext.Current().Value;

            // The auth key is mapped to a terminal id by the WebSocket connection manager; an
            // unknown key is rejected with error code -32604.
            if (!FenvoDexPlugin.WebSocketConnectionManager.TryGetAuthorizationById(authKey, out var tid))
            {
                throw new JsonRpcException(
                    -32604,
                    @"Unauthorized Exception.",
                    @"Authorize first!");
            }

            if (!ConfigStorage.TryGetConfigurationById(tid, out var sstConfig))
            {
                throw new JsonRpcException(
                    -32602,
                    @"Configuration Exception.",
                    @"Not found Kiosk Configuration.");
            }

            // The whole SBP sum is recorded under a single "Card" payment entry.
            var code = ToCardNumber(GetRandomCodeNumber(10000));

            var kioskRefundData = new KioskRefundData
            {
                Code = code,
                OrderId = orderId.ToString(),
                Payments = new Dictionary<string, int>
                {
                    { @"Card", paymentSum }
                },
                TransactionData = new Dictionary<string, object>(),
                UserSession = userSession,
            };

            return new KioskOrderCache
            {
                KioskRefundData = kioskRefundData,
                NotifyForRefund = false,
                IsNeedRecreateOrder = false,
                Tid = sstConfig.Id,
            };
        }

        /// <summary>
        /// Returns a uniformly distributed value in 0..maxValue-1 using a cryptographic generator
        /// and rejection sampling.
        /// </summary>
        private static int GetRandomCodeNumber(int maxValue)
        {
            var bytes = new byte[4];
            var range = (uint)maxValue;
            // For range 10000, uint.MaxValue % 10000 is 7295, so limit is 4294960000. Raw values
            // at or above it are redrawn, so every remainder 0..9999 is equally likely.
            var limit = uint.MaxValue - uint.MaxValue % range;
            using (var rng = RandomNumberGenerator.Create())
            {
                uint value;
                do
                {
                    rng.GetBytes(bytes);
                    value = BitConverter.ToUInt32(bytes, 0);
                }
                while (value >= limit);

                return (int)(value % range);
            }
        }

        /// <summary>
        /// Formats a number as exactly four digits using its absolute value: 42 gives "0042", 0
        /// gives "0000", -7 gives "0007", and 123456 keeps the last four digits, "3456".
        /// </summary>
        private static string ToCardNumber(int number)
        {
            var str = number > 0 ? number.ToString() : (-1 * number).ToString();
            if (str.Length <= 4)
            {
                var zeroes = string.Empty;
                for (var i = 4 - str.Length; i > 0; i--)
                {
                    zeroes += @"0";
                }

                zeroes += str;
                return zeroes;
            }
            else
            {
                return str.Substring(str.Length - 4, 4);
            }
        }
        
        /// <summary>
        /// Post-processes a kiosk order. The order of steps matters: the external number and
        /// comments are set before printing, so the printed tickets show them, and payment comes
        /// last.
        /// </summary>
        private void EditOrder(string locatorNum, IOrder order, string externalNumber)
        {
            // Если заказ отправляется на оплату, то ждем когда получим уже отредактированный.
            while (_processingPaymentOrders.Contains(order.Id))
            {
                // Polls once a second with no time limit until the payment flow removes the order
                // Id from _processingPaymentOrders.
                Thread.Sleep(1000);
            }

            if (!string.IsNullOrEmpty(externalNumber))
            {
                TryChangeOrderExternalNumber(order, externalNumber);
            }

            TryChangeOrderItemComment(locatorNum, order, true);
            // The order is re-read so the locator step sees the external number that was just
            // written.
            order = PluginContext.Operations.GetOrderById(order.Id);

            if (!string.IsNullOrEmpty(locatorNum))
            {
                // LocatorText is a format string: {0} receives locatorNum and {1} receives the
                // localized OrderLocatorNum label.
                var taklText = string.Format(FenvoDexPlugin.GlobalSettings.Get<string>(s => s.LocatorText), locatorNum, Resources.OrderLocatorNum);
                switch (FenvoDexPlugin.LocatorAddingType)
                {
                    case LocatorAddingType.ToExternalNumber:
                    case LocatorAddingType.ToExternalNumberAndToAllItemsComment:
                    case LocatorAddingType.ToExternalNumberAndToFirstItemComment:
                        // The locator is appended to an existing external number with " | ". For
                        // example, "A12" and locator text "T5" become "A12 | T5".
                        TryChangeOrderExternalNumber(order, !string.IsNullOrEmpty(order.ExternalNumber) ? $"{order.ExternalNumber} | {taklText}" : taklText);
                        break;
                    case LocatorAddingType.ToAllItemsComment:
                    case LocatorAddingType.ToFirstItemComment:
                        // For the item-comment modes, the locator text becomes the order's tab
                        // name; TryChangeOrderTab refuses this for delivery orders.
                        TryChangeOrderTab(order, taklText);
                        break;
                }
            }

            TryPrintOrderItems(order, needLog: true);
            TryStartProductsCooking(order, needLog: true);

            switch (FenvoDexPlugin.CloseOrderMode)
            {
                // OnlyDelivery pays only courier-delivery orders, and OnlyCommon pays only
                // DeliveryByClient orders. Any other combination falls through to default and the
                // order stays unpaid.
                case CloseOrderMode.OnlyDelivery when order.OrderType.OrderServiceType == OrderServiceTypes.DeliveryByCourier:
                    TryPayOrder(order, needLog: true);
                    break;

                case CloseOrderMode.OnlyCommon when order.OrderType.OrderServiceType == OrderServiceTypes.DeliveryByClient:
                    TryPayOrder(order, needLog: true);
                    break;

                case CloseOrderMode.All:
                    TryPayOrder(order, needLog: true);
                    break;

                case CloseOrderMode.None:
                default:
                    PluginContext.Log.Info($"The order will not be paid. Because order type is {order.OrderType.OrderServiceType} and close order mode is {FenvoDexPlugin.CloseOrderMode}");
                    break;
            }
        }
        
        /// <summary>
        /// Marks the order as a tab with the given name. On EntityAlreadyInUseException it waits
        /// 300 ms and retries recursively without a retry limit.
        /// </summary>
        private bool TryChangeOrderTab(IOrder order, string tabName)
        {
            if (order is IDeliveryOrder)
            {
                PluginContext.Log.Warn($"Tab '{tabName}' will not be added to order #{order.Number}, order is delivery");
                return false;
            }

            try
            {
                order = PluginContext.Operations.TryGetOrderById(order.Id);
                PluginContext.Log.Info($"Try change order #{order.Number} tab '{tabName}'");
                PluginContext.Operations.MarkOrderAsTab(tabName, order, PluginContext.Operations.GetCredentials());
                return true;
            }
            catch (EntityAlreadyInUseException)
            {
                Thread.Sleep(300);
                return TryChangeOrderTab(order, tabName);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got error in TryChangeOrderTab", e);
                PluginContext.Operations.AddErrorMessage($"{Resources.ErrorInOrder} #{order.Number} - {e.Message}", "FenvoDex");
                return false;
            }
        }

        /// <summary>
        /// Sets the order's external number and retries after 300 ms while the order is locked by
        /// another operation. Other errors are logged and shown to the user as a front error
        /// message.
        /// </summary>
        private bool TryChangeOrderExternalNumber(IOrder order, string externalNumber)
        {
            try
            {
                order = PluginContext.Operations.TryGetOrderById(order.Id);
                PluginContext.Log.Info($"Try change order #{order.Number} external number {externalNumber}");
                PluginContext.Operations.ChangeOrderExternalNumber(externalNumber, order, PluginContext.Operations.GetCredentials());
                return true;
            }
            catch (EntityAlreadyInUseException)
            {
                Thread.Sleep(300);
                return TryChangeOrderExternalNumber(order, externalNumber);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got error in TryChangeOrderExternalNumber", e);
                PluginContext.Operations.AddErrorMessage($"{Resources.ErrorInOrder} #{order.Number} - {e.Message}", "FenvoDex");
                return false;
            }
        }

        /// <summary>
        /// Sets the delivery confirm time to now and computes the expected pickup time in one edit
        /// session.
        /// </summary>
        private bool TryChangeOrderExpectedDeliverTime(IDeliveryOrder deliveryOrder)
        {
            try
            {
                deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                var editSession = PluginContext.Operations.CreateEditSession();

                editSession.ChangeDeliveryConfirmTime(DateTime.Now, deliveryOrder);

                // A non-zero ExpectedPickupTime wins. Otherwise, if the delivery order is not
                // created after payment, DelayedPickupTime is added on top of
                // _selfServiceDurationPerMinutes. For example, with 15 minutes and a 10-minute
                // delay, the result is now plus 25 minutes.
                var expectedDeliverTime = FenvoDexPlugin.GlobalSettings.Get(s => s.ExpectedPickupTime) != TimeSpan.Zero
                                              ? DateTime.Now.Add(FenvoDexPlugin.GlobalSettings.Get(s => s.ExpectedPickupTime))
                                              : !FenvoDexPlugin.GeneralSettings.CreateDeliveryOrderAfterPayment
                                                  ? DateTime.Now.AddMinutes(_selfServiceDurationPerMinutes).Add(FenvoDexPlugin.GlobalSettings.Get(s => s.DelayedPickupTime))
                                                  : DateTime.Now.AddMinutes(_selfServiceDurationPerMinutes);

                editSession.ChangeDeliveryExpectedDeliverTime(expectedDeliverTime, deliveryOrder);

                PluginContext.Operations.SubmitChanges(editSession, PluginContext.Operations.GetCredentials());
                return true;
            }
            catch (EntityAlreadyInUseException)
            {
                Thread.Sleep(300);
                return TryChangeOrderExpectedDeliverTime(deliveryOrder);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
                PluginContext.Operations.AddErrorMessage($"{Resources.ErrorInOrder} #{deliveryOrder.Number} - {e.Message}", "FenvoDex");
                return false;
            }
        }

        /// <summary>
        /// Prints all items that have no PrintTime yet. It returns true when there is nothing to
        /// print, and false if the order can no longer be found.
        /// </summary>
        private bool TryPrintOrderItems(IOrder order, bool needLog = true)
        {
            try
            {
                order = PluginContext.Operations.TryGetOrderById(order.Id);
                if (order == null)
                {
                    return false;
                }

                if (needLog)
                {
                    PluginContext.Log.Info($"TryPrintOrderItems start - order #{order.Number}");
                }
                // Items are cast with "as", so an item that is not an IOrderCookingItem ends up as
                // a null entry in the list.
                var orderCookingItems = order.Items.Where(x => !x.PrintTime.HasValue)?.Select(i => i as IOrderCookingItem)?.ToList();
                if (orderCookingItems == null || orderCookingItems.Count == 0)
                {
                    return true;
                }

                PluginContext.Operations.PrintOrderItems(order, orderCookingItems, PluginContext.Operations.GetCredentials());
                if (needLog)
                {
                    PluginContext.Log.Info($"TryPrintOrderItems finished");
                }
                return true;
            }
            catch (EntityAlreadyInUseException)
            {
                // On a lock conflict it retries immediately, without a delay, and suppresses
                // further start/finish logging.
                return TryPrintOrderItems(order, needLog: false);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
                PluginContext.Operations.AddErrorMessage($"{Resources.ErrorInOrder} #{order.Number} - {e.Message}", "FenvoDex");
                return false;
            }
        }

        /// <summary>
        /// Starts cooking for every item still in NotCooked status; an order with none of them
        /// still counts as success.
        /// </summary>
        private bool TryStartProductsCooking(IOrder order, bool needLog = true)
        {
            try
            {
                order = PluginContext.Operations.TryGetOrderById(order.Id);
                if (order == null)
                {
                    return false;
                }

                if (needLog)
                {
                    PluginContext.Log.Info($"TryStartProductsCooking start - order #{order.Number}");
                }
                var orderCookingItems = order.Items.Where(i => i.Status == OrderItemStatus.NotCooked)?.Select(i => i as IOrderCookingItem)?.ToList();
                if (orderCookingItems.Any())
                {
                    PluginContext.Operations.StartProductsCooking(order, orderCookingItems.AsReadOnly(), PluginContext.Operations.GetCredentials());
                }

                if (needLog)
                {
                    PluginContext.Log.Info($"TryStartProductsCooking finished");
                }
                return true;
            }
            catch (EntityAlreadyInUseException)
            {
                return TryStartProductsCooking(order, needLog: false);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
                PluginContext.Operations.AddErrorMessage($"{Resources.ErrorInOrder} #{order.Number} - {e.Message}", "FenvoDex");
                return false;
            }
        }

        /// <summary>
        /// Pays the order in full. A PaymentActionFailedException is retried up to four times in
        /// total (attempt 0..3), one second apart, before it gives up with false.
        /// </summary>
        private bool TryPayOrder(IOrder order, bool needLog = true)
        {
            var attempt = 0;
            do
            {
                try
                {
                    order = PluginContext.Operations.TryGetOrderById(order.Id);
                    if (order == null)
                    {
                        return false;
                    }

                    if (needLog)
                    {
                        PluginContext.Log.Info($"TryPayOrder start - order #{order.Number}");
                    }
                    
                    // Marking-code data is attached on every attempt, right before PayOrder, using
                    // the freshly re-read order.
                    AddMarkingCodesExternalData(order);

                    PluginContext.Operations.PayOrder(order, true, PluginContext.Operations.GetCredentials());
                    PluginContext.Log.Info($"Payed out order #{order.Number}");
                    if (needLog)
                    {
                        PluginContext.Log.Info($"TryPayOrder finished");
                    }
                    return true;
                }
                catch (PaymentActionFailedException e)
                {
                    PluginContext.Log.Error($"Got payment error reason: {Enum.GetName(typeof(PaymentActionFailedExceptionReason), e.Reason)} message: {e.Details} while trying to pay order id: {order.Id} number: {order.Number}");
                    
                    // Each failed payment attempt records the order Id in _paymentErrorOrderCache.
                    _paymentErrorOrderCache.AddOrUpdate(order.Id);
                
                    Thread.Sleep(1000);
                }
                catch (EntityAlreadyInUseException)
                {
                    // A lock conflict restarts the whole method through recursion, which begins a
                    // fresh attempt counter.
                    return TryPayOrder(order, needLog: false);
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error(e.Message, e);
                    PluginContext.Operations.AddErrorMessage($"{Resources.ErrorInOrder} #{order.Number} - {e.Message}", "FenvoDex");
                    return false;
                }
                attempt++;
            } while (attempt <= 3);
            return false;
        }
    }
}
