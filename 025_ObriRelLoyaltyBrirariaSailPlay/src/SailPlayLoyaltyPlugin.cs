/*
 * Runs the front plugin that wires the loyalty payment system and closed-order confirmation into
 * the host. The constructor follows a fixed order. It initializes the dependency container,
 * registers the payment processor, subscribes to session-opening and closed-order notifications,
 * and connects external operations if a service name is configured. It then logs the eligible
 * discounts and resolves the payment type and discount type into static properties. Dispose
 * releases the container and then all subscriptions.
 */
using Get.Component.KioskExternalOperations;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Handlers;
using Get.Component.KioskExternalOperations.Models.Loyalty;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using ObriRel.Loyalty.Briraria.SailPlay.Interfaces;
using ObriRel.Loyalty.Briraria.SailPlay.Processors;
using ObriRel.Loyalty.Briraria.SailPlay.Properties;
using ObriRel.Loyalty.Briraria.SailPlay.Services;
using ObriRel.Loyalty.Briraria.SailPlay.Statics;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.Loyalty.Briraria.SailPlay
{
    [PluginLicenseModuleId(21016318)]
    sealed class SailPlayLoyaltyPlugin : IFrontPlugin
    {
        /// <summary>
        /// Collects every registration and subscription so that one Dispose call releases them
        /// together.
        /// </summary>
        private readonly CompositeDisposable _subscriptions;
        /// <summary>
        /// Assigned inside the constructor during registration. GetLoyaltyPaymentType reads its key
        /// afterwards, so that lookup depends on the registration running first.
        /// </summary>
        public static IPaymentProcessor PaymentProcessor;
        /// <summary>
        /// Keys for order external data. OrderTracker reads the added-guest key and the
        /// created-order key.
        /// </summary>
        public static string AddedGuestExternalDataKey => "AddedGuestExternalData";
        public static string AddedTransactionExternalDataKey => "AddedTransactionExternalData";
        public static string CalculateResultExternalDataKey => "CalculateResultExternalData";
        public static string SuccessfulTransactionExternalDataKey => "SuccessfulTransactionExternalData";
        public static string SuccessfulCreatedOrderExternalDataKey => "SuccessfulCreatedOrderExternalData";
        /// <summary>
        /// Null when no matching payment type exists; in that case a plugin shutdown has also been
        /// requested.
        /// </summary>
        public static IPaymentType PaymentType { get; private set; }
        public static IDiscountType DiscountType { get; private set; }
        /// <summary>
        /// Emptied on every cafe session opening.
        /// </summary>
        public static List<Guid> ClosedOrders { get; set; } = new List<Guid>();

        /// <summary>
        /// The dependency container is initialized before anything that might resolve services from
        /// it.
        /// </summary>
        public SailPlayLoyaltyPlugin()
        {
            // Инициализация контейнера
            DependencyInjectionContainer.Initialize();

            // The collection initializer adds each returned IDisposable. The assignment expression
            // both stores the new processor in the static field and passes that same instance to
            // registration.
            _subscriptions = new CompositeDisposable
            {
                // Регистрация платежной системы
                PluginContext.Operations.RegisterPaymentSystem(PaymentProcessor = new PaymentProcessor()),

                PluginContext.Notifications.CafeSessionOpening.Subscribe(_ => { ClosedOrders.Clear(); }),

                // Подписка на событие закрытия заказа.
                PluginContext.Notifications.OrderChanged.Where(x => x.Entity.Status == OrderStatus.Closed).Subscribe(OrderTracker.ClosedOrder)
            };

            // Регистрация обработчика, если плагин работает как сервис
            if (!string.IsNullOrEmpty(Settings.Default.ExternalOperationsServiceName))
            {
                // Routes instance creation in the external operations library through the
                // dependency container.
                ExternalOperationInstanceFactory.CreateInstance = DependencyInjectionContainer.GetService;
                var externalOperationsEndpoint = new ExternalOperationsClient(Settings.Default.ExternalOperationsServiceName, ExternalServicePluginType.Loyalty);
            }
            else
            {
                // Without a service name the plugin only reports the problem, and the constructor
                // carries on.
                PluginContext.Log.Error("Error registering external operations, please configure the configuration file");
                PluginContext.Operations.AddErrorMessage(Resources.ExternalOpsRegistrationError, "SailPlayLoyaltyPlugin");
            }

            // The eligible discounts are listed before the configured one is looked up, so the log
            // shows valid ids even when the lookup fails.
            PrintDiscounts();

            // Загрузка значений в статические поля класса только после того, как плагин полностью инициализирован
            PaymentType = GetLoyaltyPaymentType();
            // This can be null; see GetDiscountType.
            DiscountType = GetDiscountType();

            PluginContext.Operations.AddNotificationMessage(Resources.PluginStartedNotification, "SailPlayLoyaltyPlugin");
        }

        // Получить тип оплаты бонусами
        private static IPaymentType GetLoyaltyPaymentType()
        {
            // Only payment types bound to this processor's key that are both enabled and visible
            // count as usable.
            var activeTypes = PluginContext.Operations.GetActivePaymentTypes(PaymentProcessor.PaymentSystemKey).Where(p => p.IsEnabled && !p.IsHidden).ToList();

            // With none found, the plugin asks the host to shut down and returns null. The caller
            // still finishes its constructor.
            if (activeTypes.Count == 0)
            {
                PluginContext.Operations.AddErrorMessage(string.Format(Resources.NoActivePaymentTypeError, PaymentProcessor.PaymentSystemKey), "SailPlayLoyaltyPlugin");
                PluginContext.Shutdown($"No active payment type with payment processor key {PaymentProcessor.PaymentSystemKey} found!");
                return null;
            }
            // When several match, the first in the order the host returned is used, and the log
            // notes how many there were.
            if (activeTypes.Count > 1)
                PluginContext.Log.Info($"Found {activeTypes.Count} active payment type, using first {activeTypes.First().Name}");

            PluginContext.Log.Info($"Using payment type name:{activeTypes.First().Name} id:{activeTypes.First().Id}");
            return activeTypes.First();
        }

        // Получить тип скидки
        private IDiscountType GetDiscountType()
        {
            // The filter matches the one in PrintDiscounts and adds the configured Id, so any id
            // listed in the log satisfies every condition except the id match.
            var discountFounded = PluginContext.Operations.GetDiscountTypes().FirstOrDefault(d => d.Id.Equals(Settings.Default.DiscountId) && !d.Deleted && d.IsActive && !d.IsAutomatic && d.CanApplySelectively && d.DiscountByFlexibleSum);
            if (discountFounded == null)
            {
                PluginContext.Operations.AddErrorMessage(string.Format(Resources.DiscountNotFoundError, Settings.Default.DiscountId), "SailPlayLoyaltyPlugin");
                PluginContext.Shutdown($"Specified discount with Id \"{Settings.Default.DiscountId}\" was not found.");
                return null;
            }
            PluginContext.Log.Info($"Using discount type \"{discountFounded.Name}\" ({discountFounded.Id}).");
            return discountFounded;
        }

        // Отобразить доступные типы скидок
        private void PrintDiscounts()
        {
            // Entries are joined with newlines and the first one has no leading newline. For
            // example, two discounts give the first entry, then "\n", then the second.
            var allDiscounts = "";
            foreach (var t in PluginContext.Operations.GetDiscountTypes().Where(d => !d.Deleted && d.IsActive && !d.IsAutomatic && d.CanApplySelectively && d.DiscountByFlexibleSum))
            {
                allDiscounts += string.IsNullOrEmpty(allDiscounts) ? $"Id: \"{t.Id}\" Name: \"{t.Name}\"" : $"\nId: \"{t.Id}\" Name: \"{t.Name}\"";
            }

            // With no eligible discounts, the header is followed by an empty line.
            PluginContext.Log.Info($"=============== Discounts ===============\n{allDiscounts}");
            PluginContext.Log.Info("=========================================");
        }

        // Вызов внешней операции для тестирования
        private void AddButtonsForManualTest(ValueTuple<IViewManager, IReceiptPrinter> tuple, ILoyaltyExternalOperationsProcessor externalOperations)
        {
            // The chooser index that comes back selects from this list, so list position and name
            // must stay paired.
            var operations = new List<string>() { "InitializeExternalPluginOperation", "CheckGuestOperation", "IdentifyGuestOperation", "CheckoutGuestOperation", "HoldAuthOperation", "HoldPaymentOperation", "ApplyDiscountsAndGiftedProductsOperation", "CancelPaymentOperation" };
            var choiceOperation = tuple.Item1.ShowChooserPopup("External Operations", operations, -1, ButtonWidth.Long, null);

            // Выход при закрытии всплывающего окна
            if (choiceOperation == -1)
                return;

            // Выбор заказа для тестирования
            var order = PluginContext.Operations.GetOrders(false, false).OrderBy(o => o.Number).ToList();
            // Orders are sorted by number, so the chosen index maps straight back into the same
            // sorted list.
            var ChoiceOrder = tuple.Item1.ShowChooserPopup("Выберите заказ", order.Select(o => o.Number.ToString()).ToList(), -1, ButtonWidth.Long, null);
            if (ChoiceOrder == -1)
                return;

            var currentOrder = order[ChoiceOrder];
            // A fixed phone number used as the guest identifier by the check and identify
            // operations.
            var testPhone = "79990000000";

            // Each branch compares the selected name, so exactly one operation runs per call.
            if (operations[choiceOperation].Equals("InitializeExternalPluginOperation"))
                externalOperations.InitializeExternalPluginOperation(new InitializeExternalPluginRequest(new Version("0.31.0"), new Version("0.30.0"), "KioskPlugin", Guid.Empty));

            if (operations[choiceOperation].Equals("CheckGuestOperation"))
                externalOperations.CheckGuestOperation(new LoyaltyCheckGuestRequest(IdentifierType.PHONE, testPhone, currentOrder.Id));

            if (operations[choiceOperation].Equals("IdentifyGuestOperation"))
                externalOperations.IdentifyGuestOperation(new LoyaltyIdentifyGuestRequest(testPhone, IdentifierType.PHONE, currentOrder.Id));

            if (operations[choiceOperation].Equals("CheckoutGuestOperation"))
                externalOperations.CheckoutGuestOperation(new LoyaltyCheckOutRequest(currentOrder.Id));

            // The auth hold is sent with empty strings for its three text values.
            if (operations[choiceOperation].Equals("HoldAuthOperation"))
                externalOperations.HoldAuthOperation(new LoyaltyHoldAuthRequest("", "", "", currentOrder.Id));

            if (operations[choiceOperation].Equals("HoldPaymentOperation"))
            {
                // Caps input at the order's ResultSum, so the entered bonus amount cannot exceed
                // the order total.
                var inputDialogSettings = new ExtendedInputDialogSettings
                {
                    NumericInputMode = NumericInputMode.Decimal,
                    MaxDecimalValue = currentOrder.ResultSum,
                    EnableBarcode = false,
                    EnableCardSlider = false,
                    EnablePhone = false
                };
                // Any result that is not a decimal, such as a cancelled dialog, ends the test.
                if (!(tuple.Item1.ShowExtendedInputDialog("Списание бонусов", "Бонусы", inputDialogSettings) is DecimalInputDialogResult amount)) return;

                // Converts to hundredths and truncates toward zero. For example, 12.345 becomes
                // 1234.5, which becomes 1234.
                var sum = (int)(amount.Decimal * 100);
                // A fresh Guid is generated on every call.
                externalOperations.HoldPaymentOperation(new LoyaltyHoldPaymentRequest("", currentOrder.Id, sum, "", Guid.NewGuid(), PaymentProcessor.PaymentSystemName));
            }

            if (operations[choiceOperation].Equals("ApplyDiscountsAndGiftedProductsOperation"))
                externalOperations.ApplyDiscountsAndGiftedProductsOperation(new LoyaltyApplyDiscountsAndGiftedProductsRequest(currentOrder.Id, false));

            // The cancel request uses a newly generated Guid string.
            if (operations[choiceOperation].Equals("CancelPaymentOperation"))
                externalOperations.CancelPaymentOperation(new LoyaltyCancelPaymentRequest(currentOrder.Id, Guid.NewGuid().ToString()));
        }

        /// <summary>
        /// The container is disposed before the subscriptions.
        /// </summary>
        public void Dispose()
        {
            DependencyInjectionContainer.Dispose();
            _subscriptions?.Dispose();
        }
    }
}
