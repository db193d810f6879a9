/*
 * Front plugin that links orders to an external bonus service through order external data: an
 * identify record under ExternalDataIdent and a purchase record under ExternalDataPurchase. The
 * constructor subscribes to order deletion, cafe session closing and order closing. It then
 * registers PremiumBonusPaymentProcessor and picks the payment type that CancelPayment later uses
 * to find the order's payment items. When an order closes with identify data but no purchase data,
 * a purchase is sent through ApiClient. When an order with purchase data is deleted or refunded,
 * CancelPayment sends a cancel request and records the order id in RefundedOrders, which stops
 * repeat cancels until the session closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Get.Component.KioskExternalOperations;
using Get.Component.KioskExternalOperations.Handlers;
using Get.Component.KioskExternalOperations.Models.Loyalty;
using ObriRel.PremiumBonus.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace ObriRel.PremiumBonus
{
    [PluginLicenseModuleId(21016318)]
    public class PremiumBonusPlugin : IFrontPlugin
    {
        /// <summary>
        /// Authenticated once, with the PIN from settings, when the type is initialized; reused for
        /// creating clients and deleting payment items.
        /// </summary>
        private static readonly ICredentials _credentials = PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.IikoPin);
        /// <summary>
        /// Holds the notification subscriptions and the payment-system registration, all disposed
        /// together in Dispose.
        /// </summary>
        private readonly List<IDisposable> _subscriptions;

        public const string ExternalDataIdent = "PREMIUM_BONUS_IDENT_GETIT";
        public const string ExternalDataPurchase = "PREMIUM_BONUS_PYRCHASE_GETIT";

        internal static ApiClient ApiClient = new ApiClient();

        /// <summary>
        /// Set by the constructor and read by CancelPayment to choose which payment items to
        /// delete.
        /// </summary>
        public static IPaymentType PaymentType;

        /// <summary>
        /// Ids of orders whose purchase was cancelled; read by the processor's Refund, by
        /// OrderDeleted and by CancelPayment, and cleared when the cafe session closes.
        /// </summary>
        public static readonly List<Guid> RefundedOrders = new List<Guid>();
        /// <summary>
        /// Seeded with orders already closed when the plugin loads, so the OrderChanged pipeline
        /// reports only orders that close later. Each id is reported once, because the Do step adds
        /// it before OnOrderClosed runs.
        /// </summary>
        private readonly HashSet<Guid> _closedOrderIds = PluginContext.Operations.GetOrders(false, false).Where(x => x.Status == OrderStatus.Closed).Select(x => x.Id).ToHashSet();

        public PremiumBonusPlugin()
        {
            new ExternalOperations();
            
            _subscriptions = new List<IDisposable>
            {
                BrirariaRecipient.RegisterBrirariaLoyaltyComponent(Properties.Settings.Default.ExternalOperationsServiceName),
                PluginContext.Notifications.BeforeDeleteOrder.Subscribe(OrderDeleted),
                PluginContext.Notifications.CafeSessionClosing.Subscribe(tuple =>
                {
                    // Clearing here limits the refund guard to one cafe session.
                    RefundedOrders.Clear();
                }),
                PluginContext.Notifications.OrderChanged
                    .Where(o => o.Entity.Status == OrderStatus.Closed)
                    .Where(o => !_closedOrderIds.Contains(o.Entity.Id))
                    .Do(o => _closedOrderIds.Add(o.Entity.Id))
                    .Select(o => o.Entity)
                    .Subscribe(OnOrderClosed)
            };

            var paymentProcessor = new PremiumBonusPaymentProcessor();
            try
            {
                // If registration throws, the error is logged and the plugin asks the front to
                // shut down.
                _subscriptions.Add(PluginContext.Operations.RegisterPaymentSystem(paymentProcessor));
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                PluginContext.Shutdown();
            }

            var paymentTypeId = Guid.Empty;
            // Only enabled, visible types bound to this processor's key are candidates; the Where
            // query is deferred, so each Count, Any and First below evaluates it again.
            var paymentTypes = PluginContext.Operations.GetActivePaymentTypes(paymentProcessor.PaymentSystemKey)?.Where(x => x.IsEnabled && !x.IsHidden);

            if (paymentTypes == null || paymentTypes.Count() == 0)
            {
                PluginContext.Log.Error("There are no payment types configured. Or are they removed or hidden.");
                PluginContext.Shutdown();
            }

            // The configured PaymentTypeId is used when it is set and among the candidates;
            // otherwise the first candidate is used and a warning is logged.
            var isPayTypeSpecified = Properties.Settings.Default.PaymentTypeId != Guid.Empty;

            if (!isPayTypeSpecified)
            {
                paymentTypeId = paymentTypes.First().Id;
                PluginContext.Log.Warn("Id of the payment type is not specified in the configuration file, the first one will be used.");
            }
            else if (!paymentTypes.Any(x => x.Id == Properties.Settings.Default.PaymentTypeId))
            {
                paymentTypeId = paymentTypes.First().Id;
                PluginContext.Log.Warn($"Cannot find payment type by id '{Properties.Settings.Default.PaymentTypeId}', it may be deleted or hidden, the first one will be used.");
            }
            else
            {
                paymentTypeId = Properties.Settings.Default.PaymentTypeId;
            }

            PaymentType = paymentTypes.First(x => x.Id == paymentTypeId);

            var infoLine = $"=========== PAYMENT TYPES ===========";

            foreach (var payType in paymentTypes)
            {
                // The selected type is marked in the log line so it is clear which one is in use.
                infoLine += $"\n{(payType.Id == paymentTypeId ? "**** USED ****  " : "")}{payType.Id} : {payType.Name}";
            }
            PluginContext.Log.Info(infoLine);
        }

        /// <summary>
        /// Reads a phone number from the on-screen keyboard, normalizes it and identifies the
        /// customer through ApiClient. It then creates a front client with that phone as the main
        /// phone and the composed full name.
        /// </summary>
        private void OrderEditButton((IOrder order, IOperationService, IViewManager viewManager) tuple)
        {
            var phone = tuple.viewManager.ShowKeyboard("phone", "", true, int.MaxValue);
            phone = NormalizePhoneNumber(phone);
            var customerInfo = ApiClient.Identify(phone);
            var phones = new List<PhoneDto>
            {
                new PhoneDto() {IsMain = true, PhoneValue = phone}
            };
            PluginContext.Operations.CreateClient(Guid.NewGuid(), GetFullName(customerInfo), phones, phone,
                DateTime.Now, _credentials);
        }

        /// <summary>
        /// Joins surname, name and middle name in that order, adding a space after each step
        /// whenever the builder is not empty. Example: S, N, M give "S", "S ", "S N", "S N ", "S N
        /// M"; three blank parts give "No name".
        /// </summary>
        private string GetFullName(IdentifyResponse customerInfo)
        {
            var sb = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(customerInfo.Surname))
            {
                sb.Append(customerInfo.Surname);
            }

            if (sb.Length > 0)
            {
                sb.Append(" ");
            }
            
            if (!string.IsNullOrWhiteSpace(customerInfo.Name))
            {
                sb.Append(customerInfo.Name);
            }

            if (sb.Length > 0)
            {
                sb.Append(" ");
            }

            if (!string.IsNullOrWhiteSpace(customerInfo.MiddleName))
            {
                sb.Append(customerInfo.MiddleName);
            }

            if (sb.Length == 0)
            {
                sb.Append("No name");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Creates a purchase only for orders that carry identify data and no purchase data yet;
        /// the phone is taken from the deserialized identify JSON.
        /// </summary>
        private void OnOrderClosed(IOrder order)
        {
            // Everything is caught here so no exception reaches the Rx subscription; an exception
            // there would end the subscription and stop later closed orders from being handled.
            try
            {
                var orderExternalData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, ExternalDataIdent);

                if (string.IsNullOrEmpty(orderExternalData))
                {
                    PluginContext.Log.Info($"Order {order.Id} is not contains identify external data, purchase will not be created.");
                    return;
                }

                var purchaseExternalData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, ExternalDataPurchase);

                if (!string.IsNullOrEmpty(purchaseExternalData))
                {
                    PluginContext.Log.Info($"Order {order.Id} contains purchase external data, purchase will not be created.");
                    return;
                }

                var customerInfo = JsonConvert.DeserializeObject<IdentifyResponse>(orderExternalData);
                ApiClient.AddPurchase(new PurchaseRequest(order, customerInfo.Phone, 0));
                
                PluginContext.Log.Info($"Purchase for order {order.Id} successfully created.");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in OnOrderClosed", ex);
            }
        }

        /// <summary>
        /// Runs before an order is deleted. Only orders that have purchase data and are not yet in
        /// RefundedOrders reach CancelPayment, and a failing request is logged rather than thrown
        /// back to the notification.
        /// </summary>
        private void OrderDeleted((IOrder order, IUser user, IViewManager viewManager) tuple)
        {
            var orderExternalData = PluginContext.Operations.TryGetOrderExternalDataByKey(tuple.order, ExternalDataPurchase);

            if (string.IsNullOrEmpty(orderExternalData))
            {
                return;
            }

            if (RefundedOrders.Contains(tuple.order.Id))
            {
                return;
            }

            try
            {
                CancelPayment(tuple.order, nameof(OrderDeleted));
            }
            catch (Exception ex)
            {                
                PluginContext.Log.Error($"{ex}");
            }            
        }

        /// <summary>
        /// Shared cancel path for order deletion, the processor's Refund and callers passing the
        /// name of ExternalOperations.CancelPaymentOperation as source.
        /// </summary>
        public static void CancelPayment(IOrder order, string source)
        {            
            // A storno order is skipped when the order it reverses was already refunded, so
            // reversing a cancelled order sends no second cancel.
            if (RefundedOrders.Contains(order.Id) || (order.StornedOrderId.HasValue && RefundedOrders.Contains(order.StornedOrderId.Value)))
            {
                return;
            }
            
            var externalData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, ExternalDataPurchase);

            if (string.IsNullOrEmpty(externalData))
            {
                return;
            }

            if (RefundedOrders.Contains(order.Id))
            {
                return;
            }

            PluginContext.Log.Info($"Send CancelPayment [{source}]");

            // The purchase external data is sent as stored, together with the order id. If this
            // call throws, the order is not recorded, and a later trigger will send the request
            // again.
            ApiClient.CancelPurchase(new CancelPurchaseRequest(externalData, order.Id));

            RefundedOrders.Add(order.Id);

            // Payment items are deleted only when the kiosk cancels the payment.
            if (source.Equals(nameof(ExternalOperations.CancelPaymentOperation)))
            {
                // Only items of the selected PaymentType are removed.
                foreach (IPaymentItem payItem in order.Payments.Where(x => x.Type.Id == PaymentType.Id))
                {
                    // Items the front reports as in use are skipped silently, and the loop goes on
                    // to the next item.
                    try
                    {
                        // The order is read again before each deletion so the call sees its
                        // current state after the previous item was removed.
                        order = PluginContext.Operations.GetOrderById(order.Id);
                        PluginContext.Operations.DeleteExternalPaymentItem(payItem, order, _credentials);
                    }
                    catch (EntityAlreadyInUseException)
                    {
                    }
                    catch (EntityUsingException)
                    {
                    }

                }
            }            
        }

        /// <summary>
        /// Keeps digits only, then replaces a leading 8 with 7. Example: "8 (900) 123-45-67"
        /// becomes "89001234567", then "79001234567".
        /// </summary>
        public static string NormalizePhoneNumber(string phoneNumber)
        {
            string result = Regex.Replace(phoneNumber, @"[^\d]", "");

            if (result.StartsWith("8"))
            {
                result = "7" + result.Substring(1);
            }

            if (result.StartsWith("+"))
            {
                result = result.Substring(1);
            }

            return result;
        }

        private static decimal GetOrderResultSum(IOrder order)
        {
            // Order result sum minus the total of all its payments, whatever their type.
            return order.ResultSum - order.Payments.Sum(x => x.Sum);
        }

        public void Dispose()
        {
            // The null-conditional call lets null entries pass without throwing.
            _subscriptions.ForEach(s => s?.Dispose());
        }
    }
}
