/*
 * Asks the operator for the receipt type and the consumer number or customer TIN of an order. It
 * stores them per order in the receipt cache that ChequeTaskProcessor reads when the cheque is
 * printed. The constructor adds a button to the order edit screen and one to the payment screen,
 * both leading to HandleFiscalInput. It also subscribes to navigation to the payment screen, which
 * opens the VAT reason code dialog. The registrations live in _subscriptions until Dispose
 * releases them, and errors in the button handlers are logged, not rethrown.
 */
using ObriRel.MongoliaFiscalService.Interfaces;
using ObriRel.MongoliaFiscalService.Mappers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;

namespace ObriRel.MongoliaFiscalService.Services
{
    public class OrderHandler : IOrderHandler
    {
        public const string ExternalDataKeyMongoliaFiscalService = "MongoliaFiscalServiceKey";
        private readonly ILog _logger;
        private readonly IReceiptCache _receiptCache;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private readonly IVatReasonCodeService _vatReasonCodeService;

        public OrderHandler(ILog logger, IReceiptCache receiptCache, IVatReasonCodeService vatReasonCodeService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _receiptCache = receiptCache ?? throw new ArgumentNullException(nameof(receiptCache));
            _vatReasonCodeService = vatReasonCodeService ?? throw new ArgumentNullException(nameof(vatReasonCodeService));

            // Only Item2 of the payment screen result is kept for disposal.
            _subscriptions = new CompositeDisposable
            {
                PluginContext.Operations.AddButtonToOrderEditScreen(
                    "MongoliaFiscalService",
                    OnOrderEditScreenCallback),
                PluginContext.Operations.AddButtonToPaymentScreen(
                    "MongoliaFiscalService",
                    false,
                    true,
                    OnPaymentButton).Item2,
                PluginContext.Notifications.NavigatingToPaymentScreen
                    .Subscribe(OnPaymentScreenNavigation)
            };
        }

        private void Test((IOrder, IOperationService, IViewManager) tuple)
        {
           _vatReasonCodeService.ShowVatReasonCodeSelectionDialog(tuple.Item1, tuple.Item3);
        }


        private void OnPaymentScreenNavigation((IOrder Order, Resto.Front.Api.Data.Organization.IPointOfSale _,
        IOperationService OperationService, IViewManager ViewManager,
        Resto.Front.Api.OperationContexts.INavigatingToPaymentScreenOperationContext OperationContext) tuple)
        {
            // Runs on each navigation to the payment screen, for the order being paid.
            _vatReasonCodeService.ShowVatReasonCodeSelectionDialog(tuple.Order, tuple.ViewManager);
        }

        private void OnPaymentButton((IOrder Order, IOperationService OperationService, IViewManager ViewManager,
        (Guid orderId, string orderNumber, bool isReturn, string orderValidationText) Validation) tuple)
        {
            try
            {
                HandleFiscalInput(tuple.Order, tuple.OperationService, tuple.ViewManager);
            }
            catch (Exception ex)
            {
                // Logged at Info level with the full exception text; the operator is shown no
                // message.
                _logger.Info($"{ex}");
            }
        }

        private void HandleFiscalInput(IOrder order, IOperationService os, IViewManager vm)
        {
            _logger.Info($"Handling fiscal input for order ID: {order.Id}");

            // Reusing an existing entry keeps its other data, such as cached products; only the
            // type and the two customer fields are overwritten below.
            _receiptCache.TryGetValue(order.Id, out var receiptCache);
            if (receiptCache == null)
            {
                receiptCache = new ReceiptProductsCache();
            }           

            var orderTypes = new List<string> { "B2C", "B2B" };

            // The code treats -1 as no choice, in which case nothing is stored and earlier input
            // stays.
            var orderTypeIndex = vm.ShowChooserPopup("Choose order type", orderTypes, -1, ButtonWidth.Single);

            if (orderTypeIndex == -1)
            {
                return;
            }

            _logger.Info($"Selected index: {orderTypeIndex}");

            // Prompt the user for Consumer No or Customer Tin
            var fiscalNumber = vm.ShowKeyboard(
              "Enter Consumer No or Customer Tin",
              "",
              true);

            // Empty input also leaves the cache as it was.
            if (string.IsNullOrEmpty(fiscalNumber))
            {
                return;
            }

            _logger.Info("User entered number: " + fiscalNumber);

            // Enforce exactly 8 characters for Consumer No
            if (orderTypeIndex == 0 && fiscalNumber.Length != 8)
            {
                _logger.Error($"Invalid Consumer No length: {fiscalNumber.Length}");
                PluginContext.Operations.AddErrorMessage(
                    "Invalid Consumer No. It should be 8 characters long.",
                    "MongoliaFiscalService");
                return;
            }

            // Reset previously cached input
            receiptCache.Type = null;
            // Clearing all three fields first keeps a switch from B2B to B2C from sending the old
            // TIN, since ApiClient copies both fields whenever Type is set.
            receiptCache.ConsumerNo = null;
            receiptCache.CustomerTin = null;

            switch (orderTypeIndex)
            {
                case 0: // B2C
                    receiptCache.ConsumerNo = fiscalNumber;
                    receiptCache.Type = "B2C_RECEIPT";
                    break;
                case 1: // B2B
                    receiptCache.CustomerTin = fiscalNumber;
                    receiptCache.Type = "B2B_RECEIPT";
                    break;
                default:
                    receiptCache.Type = "B2C_RECEIPT";
                    break;
            }

            // The store is needed when a fresh object was created above; for an existing entry it
            // writes back the object that was read.
            _receiptCache.AddOrUpdate(order.Id, receiptCache);
            _logger.Info($"Receipt cached for order ID: {order.Id}");

            // For example, B2C with 12345678 shows "Receipt data recorded: B2C_RECEIPT 12345678".
            PluginContext.Operations.AddNotificationMessage(
                    "Receipt data recorded: " + receiptCache.Type + " " + (receiptCache.ConsumerNo ?? receiptCache.CustomerTin ?? string.Empty),
                    "MongoliaFiscalService");
        }

        private void OnOrderEditScreenCallback((IOrder Order, IOperationService OperationService, IViewManager ViewManager) tuple)
        {
            try
            {
                HandleFiscalInput(tuple.Order, tuple.OperationService, tuple.ViewManager);
            }
            catch (Exception ex)
            {
                _logger.Info($"{ex}");
            }
        }

        public void Dispose()
        {
            // Disposes the two button registrations and the navigation subscription.
            _subscriptions?.Dispose();
        }
    }
}
