/*
 * Connects the host POS front to an external loyalty and bonus service through the shared
 * ApiClient. The constructor wires everything up. It registers external operations, adds a menu
 * button and order notifications, registers a payment system and picks its payment type. It then
 * checks registration with the service and, in the background, whether bonus payments can combine
 * with the kiosk payment type. OrderEditButton identifies a customer by phone, stores identity and
 * cancel-purchase JSON in the order's external data and adds a bonus payment. OrderChanged moves
 * that data and payment to the next empty order, and CancelPayment uses the stored record to
 * cancel the purchase once per order, tracked in the static RefundedOrders list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;
using SymeVo.FensaRix.DTOs;
using Resto.Front.Api.UI;
using System.Text.RegularExpressions;
using System.Text;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Handlers;
using SymeVo.FensaRix.Properties;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using SymeVo.FensaRix.Enums;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;

using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;


namespace SymeVo.FensaRix
{
    [PluginLicenseModuleId(21016318)]
    public class FensaRixPlugin : IFrontPlugin
    {
        /// <summary>
        /// Single client shared by registration, nomenclature upload, identification, bonus
        /// calculation, purchase and cancel calls.
        /// </summary>
        internal static readonly ApiClient ApiClient = new ApiClient();
        /// <summary>
        /// Polled by the constructor's background task, which waits for it to become true before
        /// checking bonus payment availability.
        /// </summary>
        public static bool IsSecondBlockReady { get; set; } = false;

        /// <summary>
        /// Disposables from the menu button, the two notification subscriptions and the payment
        /// system registration; Dispose releases them all.
        /// </summary>
        private readonly List<IDisposable> _subscriptions;

        /// <summary>
        /// External data key for the serialized IdentifyResponse; when an order already has it,
        /// OrderEditButton skips asking for a phone.
        /// </summary>
        public const string ExternalDataIdent = "FENSARIX_IDENT_RALSAZA";

        /// <summary>
        /// External data key for the serialized CancelPurchaseRequest; CancelPayment and
        /// OrderDeleted do nothing for an order without it.
        /// </summary>
        public const string ExternalDataPurchase = "FENSARIX_PYRCHASE_RALSAZA";

        /// <summary>
        /// Source label shown with the plugin's notification, warning and error messages.
        /// </summary>
        public const string Sender = "FensaRix";

        /// <summary>
        /// Obtained once from the configured PIN when the type initializes; every client creation,
        /// external data change and payment edit here passes these credentials.
        /// </summary>
        private static readonly ICredentials _credentials = PluginContext.Operations.AuthenticateByPin(Settings.Default.IikoPin);

        /// <summary>
        /// Set in the constructor from the enabled, visible types of this plugin's payment system;
        /// payment lookups by type Id rely on it being set first.
        /// </summary>
        public static IPaymentType PaymentType;

        /// <summary>
        /// Order Ids whose purchase has been cancelled with the service, so repeat cancels for the
        /// order or for a storno of it are skipped; emptied when the cafe session closes.
        /// </summary>
        public static readonly List<Guid> RefundedOrders = new List<Guid>();
        /// <summary>
        /// Host terminal group and restaurant, read once at type initialization and sent in the
        /// registration request.
        /// </summary>
        public static ITerminalsGroup TerminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();

        public static IRestaurant Restaurant = PluginContext.Operations.GetHostRestaurant();

        /// <summary>
        /// Order last paid with bonuses by OrderEditButton; OrderChanged moves its purchase and
        /// identity data to a new order.
        /// </summary>
        private static IOrder _lastOrder;

        /// <summary>
        /// Not cached: every read sends a new registration request. It is true only for
        /// StatusCode.Success, and any exception is logged and read as false.
        /// </summary>
        private bool PluginRegistred
        {
            get
            {
                try
                {
                    var request = new RegistrationRequest(TerminalsGroup.Id.ToString(), Restaurant.Name);
                    return ApiClient.RegistrationPlugin(request).Status == StatusCode.Success;
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"{ex}");
                    return false;
                }
            }
        }

        public FensaRixPlugin()
        {
            {
                // Created for its side effects and not kept; IsBonusPaymentAvailable later reads
                // the static ExternalOperations.PaymentTypeKiosk.
                new ExternalOperations();
                // The external operations client is created only when a service name is
                // configured; otherwise an error is logged and shown, and startup continues.
                if (!string.IsNullOrEmpty(Settings.Default.ExternalOperationsServiceName))
                    new ExternalOperationsClient(
                        Settings.Default.ExternalOperationsServiceName,
                        ExternalServicePluginType.Loyalty);
                else
                {
                    PluginContext.Log.Error(
                        "Error registering external operations. " +
                        "Please configure the ExternalOperationsServiceName parameter in the configuration file and restart iikoFront.");
                    PluginContext.Operations.AddErrorMessage(Resources.ExternalOpsRegistrationError, nameof(FensaRixPlugin));
                }


                #region MyRegion

                // The menu button triggers nomenclature upload, BeforeDeleteOrder routes to
                // OrderDeleted, and session closing clears RefundedOrders so Ids do not carry into
                // the next session.
                _subscriptions = new List<IDisposable>
                {
                    PluginContext.Operations.AddButtonToPluginsMenu("FensaRix: Выгрузка номенклатуры", SendProducts),
                    PluginContext.Notifications.BeforeDeleteOrder.Subscribe(OrderDeleted),
                    PluginContext.Notifications.CafeSessionClosing.Subscribe(tuple => { RefundedOrders.Clear(); })
                };


                TokensConfigManager.Initialize();

                var paymentProcessor = new FensaRixPaymentProcessor();
                try
                {
                    // A failed payment system registration is logged and the plugin asks for
                    // shutdown.
                    _subscriptions.Add(PluginContext.Operations.RegisterPaymentSystem(paymentProcessor));
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"{ex}");
                    PluginContext.Shutdown();
                }

                var paymentTypeId = Guid.Empty;

                // Only enabled, non-hidden types of this processor's payment system are
                // candidates; a null result is handled like an empty one.
                var paymentTypes = PluginContext.Operations
                    .GetActivePaymentTypes(paymentProcessor.PaymentSystemKey)
                    ?.Where(x => x.IsEnabled && !x.IsHidden);

                if (paymentTypes == null || paymentTypes.Count() == 0)
                {
                    PluginContext.Log.Error($"There are no payment types configured. Or are they removed or hidden.");
                    PluginContext.Shutdown();
                }

                var configPaymentTypeId = Settings.Default.PaymentTypeId;

                // Zero Guid in settings, or an Id not among the candidates (for example a type
                // that was hidden), falls back to the first candidate with a warning; otherwise
                // the configured Id is used.
                if (Settings.Default.PaymentTypeId == Guid.Empty)
                {
                    paymentTypeId = paymentTypes.First().Id;
                    PluginContext.Log.Warn($"Id of the payment type is not specified in the configuration file, " +
                                           $"the first one will be used.");
                }
                else if (!paymentTypes.Any(x => x.Id == Settings.Default.PaymentTypeId))
                {
                    paymentTypeId = paymentTypes.First().Id;
                    PluginContext.Log.Warn($"Cannot find payment type by id '{Settings.Default.PaymentTypeId}', " +
                                           $"it may be deleted or hidden, the first one will be used.");
                }
                else
                    paymentTypeId = Settings.Default.PaymentTypeId;

                // The lookup finds a match whenever paymentTypeId was taken from the candidates
                // above.
                PaymentType = paymentTypes.First(x => x.Id == paymentTypeId);

                // Lists every candidate as "Id : Name", prefixing the chosen one with a USED
                // marker.
                var paymentLog = "=========== PAYMENT TYPES ===========";
                foreach (var pType in paymentTypes)
                {
                    paymentLog +=
                        $"\n{(pType.Id == paymentTypeId ? "**** USED ****  " : "")}{pType.Id} : {pType.Name}";
                }

                PluginContext.Log.Info(paymentLog);

                try
                {
                    // Reading PluginRegistred makes the network call here. On failure an error is
                    // shown, and the throw sends control to the catch, which logs and shuts down.
                    // On success a launch notification is shown.
                    if (!PluginRegistred)
                    {
                        PluginContext.Operations.AddErrorMessage(Resources.Error_RegistrationFailed, Sender);
                        throw new Exception(
                            "Failed register pluign. Check token in config file and check your ethernet connection. " +
                            "Restart iikoFront and try again.");
                    }

                    PluginContext.Operations.AddNotificationMessage(Resources.Info_PluginLaunchedSuccessfully,
                        Sender);
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"{ex}");
                    PluginContext.Shutdown();
                }

                // Fire-and-forget: waits at most 10 rounds of 5000 ms (50 seconds) for
                // IsSecondBlockReady, then checks bonus payment either way; the result only shows
                // an error message.
                _ = Task.Run(async () =>
                {
                    for (var retryCount = 0; !IsSecondBlockReady && retryCount < 10; retryCount++)
                    {
                        await Task.Delay(5000).ConfigureAwait(false);
                    }

                    if (!IsBonusPaymentAvailable())
                    {
                        PluginContext.Operations.AddErrorMessage(Resources.Info_BonusPaymentUnavailableMessage,
                            nameof(FensaRixPlugin));
                    }
                });

                #endregion
            }
        }

        /// <summary>
        /// Returns false when the kiosk payment type is missing. Returns true only when both types
        /// are combinable and either their PrintCheque values match or any of the four discount
        /// flags is set. Example: both combinable, PrintCheque true against false and no discount
        /// flags gives false, which is logged.
        /// </summary>
        public static bool IsBonusPaymentAvailable()
        {
            var paymentTypeKiosk = ExternalOperations.PaymentTypeKiosk;
            var paymentTypeGetM = PaymentType;
            if (paymentTypeKiosk is null)
            {
                PluginContext.Log.Error("Kiosk payment type not found.");
                return false;
            }

            if (paymentTypeGetM.IsCombinable && paymentTypeKiosk.IsCombinable &&
                (paymentTypeGetM.PrintCheque == paymentTypeKiosk.PrintCheque ||
                     paymentTypeGetM.FiscalizeAsDiscount || paymentTypeGetM.ProcessAsDiscount            ||
                 paymentTypeKiosk.FiscalizeAsDiscount    || paymentTypeKiosk.ProcessAsDiscount )) return true;

            PluginContext.Log.Error(
                "Payment with bonuses is unavailable at the kiosk. " +
                "Non-combinable payment types are configured. Please configure the payment types correctly and restart iikoFront.");
            return false;
        }

        /// <summary>
        /// Menu button adapter; the view manager and printer are not used.
        /// </summary>
        private void SendProducts((IViewManager, IReceiptPrinter) tuple) { SendProducts(); }

        /// <summary>
        /// Keeps each active product that is included in any menu section of the host terminal
        /// group, matched by section Id. Nothing is sent when there are no sections or no matches,
        /// and any exception shows an error and is logged.
        /// </summary>
        private void SendProducts()
        {
            try
            {
                PluginContext.Operations.AddWarningMessage(Resources.Info_StartSendingItems, Sender);

                var terminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();

                var restaurantSections = PluginContext.Operations.GetTerminalsGroupRestaurantSections(terminalsGroup)
                                             ?.ToList()
                                         ?? new List<IRestaurantSection>();

                var products = PluginContext.Operations.GetActiveProducts()?.ToList() ?? new List<IProduct>();

                var resultProducts = new List<IProduct>();

                foreach (var product in products)
                {
                    var restSections = product.GetIncludedInMenuSections().ToList();

                    // The break stops after the first matching section, so a product is added at
                    // most once.
                    foreach (var restSection in restaurantSections)
                        if (restSections.FirstOrDefault(s => s.Id == restSection.Id) is not null)
                        {
                            resultProducts.Add(product);
                            break;
                        }
                }

                if (restaurantSections.Count == 0 || resultProducts.Count == 0)
                {
                    PluginContext.Operations.AddErrorMessage(Resources.Error_NomenclatureNotFound, Sender);
                    PluginContext.Log.Warn($"Products will not be sent because no active products could be found " +
                                           $"for this terminal.");
                    return;
                }

                PluginContext.Log.Info($"Count products for send: {resultProducts.Count}");

                var request = new SendProductsRequest(resultProducts);

                // Success is reported whenever this call returns without an exception; its result
                // is not inspected.
                ApiClient.SendProducts(request);

                PluginContext.Operations.AddNotificationMessage(Resources.Info_NomenclatureSentSuccessfully,
                    Sender);
            }
            catch (Exception ex)
            {
                PluginContext.Operations.AddErrorMessage(Resources.Error_NomenclatureSendFailed, Sender);
                PluginContext.Log.Error($"[SendProducts] - Error send products in FensaRix.");
                PluginContext.Log.Error($"{ex}");
            }
        }

        
        /// <summary>
        /// Reuses stored identity data if present; otherwise it prompts for a phone, identifies the
        /// customer and saves the data on the order. It then registers a purchase for the service's
        /// maximum bonus and adds an external payment of that amount. Exceptions anywhere are only
        /// logged, and steps already done stay done.
        /// </summary>
        private void OrderEditButton((IOrder, IOperationService, IViewManager) tuple)
        {
            try
            {
                string extData = tuple.Item2.TryGetOrderExternalDataByKey(tuple.Item1, ExternalDataIdent);
                var customerInfo = string.IsNullOrEmpty(extData)
                    ? null
                    : JsonConvert.DeserializeObject<IdentifyResponse>(extData);

                if (customerInfo == null)
                {
                    // The typed phone is normalized before it is used for identification, the
                    // local client lookup and the new client's phone.
                    var phone = tuple.Item3.ShowKeyboard("Phone", "");
                    phone = NormalizePhoneNumber(phone);

                    customerInfo = ApiClient.Identify(phone, tuple.Item1.OrderType.Id);
                    var tryClient = PluginContext.Operations.TryGetClientByPhone(phone, _credentials);
                    // A local client is created only when none exists for this phone, named by
                    // GetFullName.
                    if (tryClient is null)
                    {
                        var phones = new List<PhoneDto>
                        {
                            new()
                            {
                                IsMain = true,
                                PhoneValue = phone
                            }
                        };

                        PluginContext.Operations.CreateClient
                            (Guid.NewGuid(), GetFullName(customerInfo), phones, phone, DateTime.Now, _credentials);
                    }

                    extData = JsonConvert.SerializeObject(customerInfo);

                    // The order is re-read by Id before each change, so each call gets the state
                    // left by the previous one.
                    tuple.Item1 = tuple.Item2.GetOrderById(tuple.Item1.Id);
                    tuple.Item2.AddOrderExternalData(ExternalDataIdent, extData, false, tuple.Item1, _credentials);
                }

                // A write-off of 0 is sent to learn MaxBonus, which is then used for both the
                // purchase and the payment amount.
                var calculateResponse = ApiClient.Calculate(
                    new WriteOffRequest(tuple.Item1, customerInfo.ClientId, 0),
                    tuple.Item1.OrderType.Id);
                try
                {
                    //первоначальное добавление покупки на своих условиях
                    ApiClient.AddPurchase(
                        new PurchaseRequest(tuple.Item1, customerInfo.ClientId, calculateResponse.MaxBonus),
                        tuple.Item1.OrderType.Id);

                    // The cancel record stores the order Id and ResultSum minus MaxBonus, e.g.
                    // 1000 and 200 give 800. If AddPurchase throws, no record is saved, so
                    // CancelPayment later does nothing for this order while the payment below is
                    // still added.
                    var cancelData = JsonConvert.SerializeObject(new CancelPurchaseRequest(tuple.Item1.Id.ToString(),
                        tuple.Item1.ResultSum - calculateResponse.MaxBonus));
                    tuple.Item1 = tuple.Item2.GetOrderById(tuple.Item1.Id);
                    tuple.Item2.AddOrderExternalData(ExternalDataPurchase, cancelData, false, tuple.Item1, _credentials);
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"{ex}");
                }

                tuple.Item1 = tuple.Item2.GetOrderById(tuple.Item1.Id);

                //оплата по основному платежу
                var existingPaymentItem = tuple.Item1.Payments.FirstOrDefault(p => p.Type.Id == PaymentType.Id);

                if (existingPaymentItem is not null)
                {
                    tuple.Item2.DeletePaymentItem(existingPaymentItem, tuple.Item1, _credentials);
                }

                tuple.Item1 = tuple.Item2.GetOrderById(tuple.Item1.Id);


                {
                    tuple.Item2.AddExternalPaymentItem(
                       calculateResponse.MaxBonus,
                        false, null, null, PaymentType, tuple.Item1, _credentials);
                }
                // Kept for OrderChanged, which moves this order's data to the next empty order.
                _lastOrder = tuple.Item2.GetOrderById(tuple.Item1.Id);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Does nothing until OrderEditButton has set _lastOrder and a new order with no items
        /// exists, taking the first such order. It copies the purchase record (throwing if absent)
        /// and a bonus payment to that order, then deletes the record from the old order. Identity
        /// data moves the same way when present. Exceptions are logged, and steps done before a
        /// failure are not undone.
        /// </summary>
        private void OrderChanged((IViewManager, IReceiptPrinter) tuple)
        {
            try
            {
                if (_lastOrder is null)
                    return;

                _lastOrder = PluginContext.Operations.GetOrderById(_lastOrder.Id);
                var newOrder = PluginContext.Operations.GetOrders(false, true).Where(o => o.Status == OrderStatus.New && o.Items.Count == 0).FirstOrDefault();

                if (newOrder is null)
                    return;
                PluginContext.Log.Info("OrderChanged External called");
                var paymentData = PluginContext.Operations.TryGetOrderExternalDataByKey(_lastOrder, ExternalDataPurchase);
                if (string.IsNullOrEmpty(paymentData))
                    throw new Exception("Cannot get purchase info from order data.");
                PluginContext.Operations.AddOrderExternalData(ExternalDataPurchase, paymentData, false, newOrder, _credentials);
                PluginContext.Log.Info("Purchase data added to new order.");

                // Sums all of the old order's payments of the plugin's type, e.g. 150 and 50 give
                // 200; a total under 1 aborts before any payment is added.
                var amount = _lastOrder.Payments.Where(x => x.Type.Id == PaymentType.Id).Sum(x => x.Sum);

                if (amount < 1)
                {
                    throw new Exception($"Incorrect payments sum [{amount}] for '{PaymentType.Name}'");
                }

                newOrder = PluginContext.Operations.GetOrderById(newOrder.Id);
                PluginContext.Operations.AddExternalPaymentItem(amount, false, null, null, PaymentType, newOrder, _credentials);
                PluginContext.Log.Info("Payment added to new order.");

                _lastOrder = PluginContext.Operations.TryGetOrderById(_lastOrder.Id);
                PluginContext.Operations.DeleteOrderExternalData(ExternalDataPurchase, _lastOrder, _credentials);
                PluginContext.Log.Info("Purchase data delete from old order.");

                var identData = PluginContext.Operations.TryGetOrderExternalDataByKey(_lastOrder, ExternalDataIdent);
                if (identData is not null)
                {
                    newOrder = PluginContext.Operations.GetOrderById(newOrder.Id);
                    PluginContext.Operations.AddOrderExternalData(ExternalDataIdent, identData, false, newOrder, _credentials);
                    PluginContext.Log.Info("Ident data added to new order.");


                    _lastOrder = PluginContext.Operations.TryGetOrderById(_lastOrder.Id);
                    PluginContext.Operations.DeleteOrderExternalData(ExternalDataIdent, _lastOrder, _credentials);
                    PluginContext.Log.Info("Ident data delete from old order.");
                }

                PluginContext.Log.Info($"Moved external data from temporary order #{_lastOrder.Number} to new order #{newOrder.Number}");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Joins Lastname, Firstname and MiddleName in that order, skipping blank parts and
        /// appending a space once the builder is non-empty, with no trimming. Parts "L", "F", "M"
        /// give "L F M"; when all three are blank the result is "No name".
        /// </summary>
        internal static string GetFullName(IdentifyResponse customerInfo)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(customerInfo.Lastname))
            {
                sb.Append(customerInfo.Lastname);
            }

            if (sb.Length > 0)
            {
                sb.Append(" ");
            }

            if (!string.IsNullOrWhiteSpace(customerInfo.Firstname))
            {
                sb.Append(customerInfo.Firstname);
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
        /// Событие на случай, если заказ отправляется удалением из общей формы заказов
        /// </summary>
        /// <param name="tuple"></param>
        private void OrderDeleted((IOrder, IUser, IViewManager) tuple)
        {
            // Acts only for orders with a purchase record that are not yet refunded. The source it
            // passes is not "CancelPayment", so the purchase is cancelled with the service but
            // payment items are left on the order.
            var content = PluginContext.Operations.TryGetOrderExternalDataByKey(tuple.Item1, ExternalDataPurchase);
            if (string.IsNullOrEmpty(content))
                return;

            if (RefundedOrders.Contains(tuple.Item1.Id))
            {
                return;
            }
            
            try
            {
                CancelPayment(tuple.Item1, nameof(OrderDeleted));
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Skips orders already refunded, directly or through the order they storno. The Id is
        /// recorded only after CancelPurchase returns, so a failed service call throws and can be
        /// retried later. Payment items of the plugin's type are deleted only when source is
        /// "CancelPayment"; entity-in-use errors on delete are skipped, and any other error is
        /// rethrown.
        /// </summary>
        public static void CancelPayment(IOrder order, string source)
        {
            if (RefundedOrders.Contains(order.Id) ||
                (order.StornedOrderId.HasValue && RefundedOrders.Contains(order.StornedOrderId.Value)))
                return;

            var content = PluginContext.Operations.TryGetOrderExternalDataByKey(order, ExternalDataPurchase);
            if (string.IsNullOrEmpty(content))
                return;

            if (RefundedOrders.Contains(order.Id))
            {
                return;
            }

            var cp = JsonConvert.DeserializeObject<CancelPurchaseRequest>(content);

            PluginContext.Log.Info($"Send {nameof(CancelPayment)} [" + source + "]");

            ApiClient.CancelPurchase(cp, order.OrderType.Id);

            RefundedOrders.Add(order.Id);

            if (source.Equals(nameof(CancelPayment)))
            {
                // Iterates the payments of the order as passed in, re-reading the order by Id
                // before each delete.
                foreach (var paymentItem in
                         order.Payments.Where(x => x.Type.Id == PaymentType.Id))
                {
                    try
                    {
                        order = PluginContext.Operations.GetOrderById(order.Id);
                        PluginContext.Operations.DeleteExternalPaymentItem(paymentItem, order, _credentials);
                    }
                    catch (EntityAlreadyInUseException)
                    {
                        // ignored
                    }
                    catch (EntityUsingException)
                    {
                        // ignored
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Strips every non-digit and replaces a leading 8 with 7: "8 (900) 123-45-67" becomes
        /// "89001234567", then "79001234567". A null input makes Regex.Replace throw
        /// ArgumentNullException.
        /// </summary>
        public static string NormalizePhoneNumber(string phoneNumber)
        {
            var normalizedPhone = Regex.Replace(phoneNumber, @"[^\d]", "");

            if (normalizedPhone.StartsWith("8"))
            {
                normalizedPhone = "7" + normalizedPhone.Substring(1);
            }

            if (normalizedPhone.StartsWith("+"))
            {
                normalizedPhone = normalizedPhone.Substring(1);
            }

            return normalizedPhone;
        }

        /// <summary>
        /// Unpaid remainder: ResultSum minus all payments of any type, e.g. 1000 with payments of
        /// 300 gives 700.
        /// </summary>
        private static decimal GetOrderResultSum(IOrder order) =>
            order.ResultSum - order.Payments.Sum(x => x.Sum);

        /// <summary>
        /// Disposes each stored subscription, skipping null entries.
        /// </summary>
        public void Dispose() => _subscriptions.ForEach(s => s?.Dispose());
    }
}
