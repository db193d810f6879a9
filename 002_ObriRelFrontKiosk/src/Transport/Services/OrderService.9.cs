/*
 * Builds the refund data cached for a kiosk order and takes a kiosk order through its post-payment
 * steps in the front order API. EditOrder drives the flow: it waits until the order leaves
 * _processingPaymentOrders, sets the external number, calls TryChangeOrderItemComment, prints
 * unprinted items, starts cooking those printed but not cooking, re-reads the order, appends the
 * locator to the external number for some locator modes, and pays the order when the close-order
 * mode allows it. Each Try helper re-reads the order by id before acting and retries when another
 * session holds the order. Other exceptions are logged and shown as an error message instead of
 * thrown, except payment-action failures in TryPayOrder, which are only logged.
 * TryGenerateOrderData is separate: it packs the order id, payments, transaction data, session and
 * a random four-digit code into a KioskOrderCache.
 */
using AustinHarris.JsonRpc;
using Get.Component.ExternalOperations.Enums;
using Get.Component.ExternalOperations.Operations.Interfaces.Get;
using Get.KioskData;
using Get.KioskData.DTOs;
using Get.KioskData.Kiosk;
using Get.KioskData.Menu;
using Get.KioskData.PaymentsModels;
using ObriRel.Front.Kiosk.iiko;
using ObriRel.Front.Kiosk.Model.OrderModels;
using ObriRel.Front.Kiosk.Properties;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Exceptions;
using Sentry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Web;
using IDiscount = Resto.Front.Api.Data.Discounts.IDiscount;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    public partial class OrderService : JsonRpcService, IOrderService
    {
        public const string OrderFromKioskKeyName = "kioskOrderKey";
        private const string OrderFromKioskValueName = "kioskOrder";
        private const string OrderId = "orderId";
        public const string IsNeedRecreateOrder = "isNeedRecreate";

        /// <summary>
        /// Returns false and leaves kioskOrderCache null when the order is null, its id is empty,
        /// or payments is null or empty. The exceptions thrown for these cases are caught at once,
        /// and only their message is logged as a warning. On success NotifyForRefund starts as
        /// false.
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
                    throw new Exception("Failed to generate order data because the order is null or the ID is empty.");

                if (payments == null || payments.Count == 0)
                    throw new Exception("Failed to generate order data because the payments is null.");

                // The code is a random number from 0 to 9999 turned into exactly four digits, so a
                // draw of 37 becomes "0037".
                string cod = ToCardNumber(NextRefundCodeNumber(10000));

                KioskRefundData kioskRefundData = new KioskRefundData
                {
                    Code = cod,
                    OrderId = order.Id.ToString(),
                    Payments = payments,
                    TransactionData = transactionData,
                    UserSession = userSession
                };

                kioskOrderCache = new KioskOrderCache
                {
                    KioskRefundData = kioskRefundData,
                    NotifyForRefund = false,
                    IsNeedRecreateOrder = isNeedRecreateOrder,
                    Tid = tid
                };

                return true;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Warn("TryGenerateOrderData:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns a uniformly distributed integer in [0, maxExclusive) from a cryptographic
        /// generator. maxExclusive must be positive, because zero makes the modulo below divide by
        /// zero.
        /// </summary>
        private static int NextRefundCodeNumber(int maxExclusive)
        {
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                // limit is the largest multiple of maxExclusive that fits in a uint, and draws at
                // or above it are repeated so every remainder is equally likely. For 10000:
                // uint.MaxValue % 10000 = 7295, so limit = 4294960000, and the top 7296 values are
                // redrawn.
                uint limit = uint.MaxValue - (uint.MaxValue % (uint)maxExclusive);
                uint value;
                do
                {
                    rng.GetBytes(buffer);
                    value = BitConverter.ToUInt32(buffer, 0);
                } while (value >= limit);
                return (int)(value % (uint)maxExclusive);
            }
        }

        /// <summary>
        /// Takes the absolute value and returns exactly four characters. Shorter numbers are
        /// left-padded with zeros, so 5 gives "0005" and 0 gives "0000". Longer numbers keep their
        /// last four digits, so 123456 gives "3456".
        /// </summary>
        private string ToCardNumber(int number)
        {
            string txtNum = number > 0 ? number.ToString() : (-1 * number).ToString();
            if (txtNum.Length <= 4)
            {
                string cardNum = string.Empty;
                // Adds 4 - length zeros, so a two-digit string gets two.
                for (int i = 4 - txtNum.Length; i > 0; i--)
                {
                    cardNum += "0";
                }
                cardNum += txtNum;

                return cardNum;
            }
            else
            {
                return txtNum.Substring(txtNum.Length - 4, 4);
            }
        }

        /// <summary>
        /// Blocks the calling thread, checking once a second, while the order id is in
        /// _processingPaymentOrders. There is no time limit, so the wait lasts until that set no
        /// longer holds the id.
        /// </summary>
        private void EditOrder(
            string locatorNum,
            IOrder order,
            string externalNumber
        )
        {
            while (_processingPaymentOrders.Contains(order.Id))
                Thread.Sleep(1000);

            // The locator step below builds on the external number written here, so this has to
            // run first.
            if (!string.IsNullOrEmpty(externalNumber))
                TryChangeOrderExternalNumber(order, externalNumber);

            TryChangeOrderItemComment(locatorNum, order);

            // Printing comes before cooking because TryStartProductsCooking only picks items whose
            // status is PrintedNotCooking.
            TryPrintOrderItems(order);
            TryStartProductsCooking(order);

            // After the edits above, the order object passed in no longer matches the saved order.
            // This re-read lets the locator step and the close-mode check see the current external
            // number and type.
            order = PluginContext.Operations.GetOrderById(order.Id);

            if (!string.IsNullOrEmpty(locatorNum))
            {
                // For the three modes that include the number, the locator is appended after " | "
                // to any existing external number. For example, "A12" with locator 7 becomes "A12
                // | <label>: 7", and an empty number becomes "<label>: 7". Other modes leave the
                // external number unchanged.
                switch (FenvoDexPlugin.LocatorAddingType)
                {
                    case LocatorAddingType.AddToNumber:
                    case LocatorAddingType.AddToOrderItemCommentAndNumber:
                    case LocatorAddingType.AddToFirstCourseAndNumber:
                        string newExternalNumber = !string.IsNullOrEmpty(order.ExternalNumber)
                            ? order.ExternalNumber + " | " + Resources.OrderLocatorNum + ": " + locatorNum
                            : Resources.OrderLocatorNum + ": " + locatorNum;

                        TryChangeOrderExternalNumber(order, newExternalNumber);
                        break;
                }
            }

            // Pays for AllOrders, for InternalMarketOrders only when the service type is Common,
            // and for DeliveryOrders only when the order is an IDeliveryOrder. When a when-guard
            // fails, control reaches default and only logs.
            switch (FenvoDexPlugin.CloseOrderMode)
            {
                case CloseOrderMode.InternalMarketOrders when order.OrderType.OrderServiceType == OrderServiceTypes.Common:
                case CloseOrderMode.DeliveryOrders when order is IDeliveryOrder:
                case CloseOrderMode.AllOrders:
                    TryPayOrder(order);
                    break;
                case CloseOrderMode.DoNotClose:
                default:
                    PluginContext.Log.Info(string.Format("The order will not be paid. Because order type is {0} and close order mode is {1}", order.OrderType.OrderServiceType, FenvoDexPlugin.CloseOrderMode));
                    break;
            }
        }

        /// <summary>
        /// Re-reads the order and writes the external number with the current credentials. On
        /// EntityAlreadyInUseException it waits 300 ms and calls itself again, with no limit on the
        /// number of tries. Any other exception is logged, shown as an error message, and gives
        /// false.
        /// </summary>
        private bool TryChangeOrderExternalNumber(IOrder order, string externalNumber)
        {
            try
            {
                order = PluginContext.Operations.TryGetOrderById(order.Id);

                PluginContext.Log.Info(string.Format("Try change order #{0} external number {1}", order.Number, externalNumber));

                PluginContext.Operations.ChangeOrderExternalNumber(externalNumber, order, PluginContext.Operations.GetCredentials());
                return true;
            }
            catch (EntityAlreadyInUseException ex)
            {
                // The pause gives the session holding the order time to release it before the next
                // try.
                Thread.Sleep(300);
                return TryChangeOrderExternalNumber(order, externalNumber);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got error in TryChangeOrderExternalNumber", ex);
                PluginContext.Operations.AddErrorMessage($"{Resources.ErrorInOrder} #{order.Number} - {ex.Message}", "FenvoDex");
                return false;
            }
        }

        /// <summary>
        /// Sets the confirm time to now and the expected delivery time in one edit session, so both
        /// changes are applied together by SubmitChanges. Lock conflicts retry after 300 ms, the
        /// same way as the external-number helper.
        /// </summary>
        private bool TryChangeOrderExpectedDeliverTime(IDeliveryOrder deliveryOrder)
        {
            try
            {
                deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);

                IEditSession editSession = PluginContext.Operations.CreateEditSession();

                editSession.ChangeDeliveryConfirmTime(DateTime.Now, deliveryOrder);

                // A non-zero ExpectedPickupTime takes precedence, so a 15-minute setting gives now
                // + 15 min. Otherwise the time is now + _selfServiceDurationPerMinutes minutes,
                // with DelayedPickupTime added when delivery orders are not created after payment.
                DateTime expectedDeliveryTime = Settings.Default.ExpectedPickupTime != TimeSpan.Zero
                    ? DateTime.Now.Add(Settings.Default.ExpectedPickupTime)
                    : !FenvoDexPlugin.GeneralSettings.CreateDeliveryOrderAfterPayment
                        ? DateTime.Now
                            .AddMinutes(_selfServiceDurationPerMinutes)
                            .Add(Settings.Default.DelayedPickupTime)
                        : DateTime.Now.AddMinutes(_selfServiceDurationPerMinutes);

                editSession.ChangeDeliveryExpectedDeliverTime(expectedDeliveryTime, deliveryOrder);

                // Nothing in the edit session takes effect until this call, so an exception
                // earlier in the method discards both time changes.
                PluginContext.Operations.SubmitChanges(editSession, PluginContext.Operations.GetCredentials());

                return true;
            }
            catch (EntityAlreadyInUseException ex)
            {
                Thread.Sleep(300);
                return TryChangeOrderExpectedDeliverTime(deliveryOrder);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
                PluginContext.Operations.AddErrorMessage($"{Resources.ErrorInOrder} #{deliveryOrder.Number} - {ex.Message}", "FenvoDex");
                return false;
            }
        }

        /// <summary>
        /// Returns false when the order no longer exists, and true when there is nothing to print.
        /// needLog is false only on lock retries, which leaves out the start and finish log lines.
        /// </summary>
        private bool TryPrintOrderItems(IOrder order, bool needLog = true)
        {
            try
            {
                order = PluginContext.Operations.TryGetOrderById(order.Id);
                if (order == null)
                    return false;

                if (needLog)
                    PluginContext.Log.Info($"TryPrintOrderItems start - order #{order.Number}");

                // Items without PrintTime have not been printed yet. Each one is cast with as, so
                // an item that is not an IOrderCookingItem goes into the list as null.
                List<IOrderCookingItem> cookingItems = order.Items
                    .Where(x => !x.PrintTime.HasValue)?
                    .Select(i => i as IOrderCookingItem)
                    .ToList();

                if (cookingItems == null || cookingItems.Count == 0)
                    return true;

                PluginContext.Operations.PrintOrderItems(order, cookingItems, PluginContext.Operations.GetCredentials());

                if (needLog)
                    PluginContext.Log.Info("TryPrintOrderItems finished");

                return true;
            }
            catch (EntityAlreadyInUseException ex)
            {
                // Retries at once, with no delay and with logging turned off, until the lock is
                // released or another exception ends the call.
                return TryPrintOrderItems(order, false);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
                PluginContext.Operations.AddErrorMessage($"{Resources.ErrorInOrder} #{order.Number} - {ex.Message}", "FenvoDex");
                return false;
            }
        }

        /// <summary>
        /// Starts cooking only for items that are printed but not yet cooking. It returns true even
        /// when there are no such items.
        /// </summary>
        private bool TryStartProductsCooking(IOrder order, bool needLog = true)
        {
            try
            {
                order = PluginContext.Operations.TryGetOrderById(order.Id);
                if (order == null)
                    return false;

                if (needLog)
                    PluginContext.Log.Info($"TryStartProductsCooking start - order #{order.Number}");

                List<IOrderCookingItem> cookingItems = order.Items.Where(i => i.Status == OrderItemStatus.PrintedNotCooking)
                    .Select(i => i as IOrderCookingItem).ToList();

                if (cookingItems.Any())
                {
                    PluginContext.Operations.StartProductsCooking(order, cookingItems.AsReadOnly(), PluginContext.Operations.GetCredentials());
                }

                if (needLog)
                    PluginContext.Log.Info("TryStartProductsCooking finished");

                return true;
            }
            catch (EntityAlreadyInUseException ex)
            {
                // Same immediate, unlogged retry as in TryPrintOrderItems.
                return TryStartProductsCooking(order, false);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
                PluginContext.Operations.AddErrorMessage($"{Resources.ErrorInOrder} #{order.Number} - {ex.Message}", "FenvoDex");
                return false;
            }
        }

        /// <summary>
        /// When PayOrder throws PaymentActionFailedException, the method waits a second and tries
        /// again, up to four passes in all, then returns false. A lock conflict restarts the whole
        /// method with logging off and a fresh attempt counter. Any other exception is shown as an
        /// error message and gives false.
        /// </summary>
        private bool TryPayOrder(IOrder originalOrder, bool needLog = true)
        {
            var attempt = 0;

            do
            {
                try
                {
                    // Reading the order again on every pass means each payment try works on the
                    // latest saved state, not on the object that was passed in.
                    var order = PluginContext.Operations.TryGetOrderById(originalOrder.Id);
                    if (order == null)
                        return false;

                    if (needLog)
                        PluginContext.Log.Info($"TryPayOrder start - order #{order.Number}");

                    // Runs on the freshly read order, just before payment, so this data is in
                    // place when PayOrder is called.
                    AddMarkingCodesExternalData(order);

                    var credentials = PluginContext.Operations.GetCredentials();
                    PluginContext.Operations.PayOrder(order, true, credentials);
                    PluginContext.Log.Info($"Payed out order #{order.Number}");

                    if (needLog)
                        PluginContext.Log.Info("TryPayOrder finished");

                    return true;
                }
                catch (PaymentActionFailedException ex)
                {
                    PluginContext.Log.Error(ex.Message);
                    Thread.Sleep(1000);
                }
                catch (EntityAlreadyInUseException ex)
                {
                    return TryPayOrder(originalOrder, false);
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error(ex.Message, ex);
                    PluginContext.Operations.AddErrorMessage($"{Resources.ErrorInOrder} #{originalOrder.Number} - {ex.Message}", "FenvoDex");
                    return false;
                }

                // Only payment-action failures reach this line. attempt goes 1, 2, 3, 4, and the
                // loop stops after the fourth failed pass.
                attempt++;
            } while (attempt <= 3);

            return false;
        }



    }
}
