/*
 * Payment processor for card payments taken outside the system. The cashier enters the card type,
 * the last four digits and an authorisation code, and these reach the reports. CollectData clears
 * the previous data and rejects a duplicate payment of the same type. It skips the prompts when
 * the order already has a donation of that type, and otherwise builds a ManualCardDto held in an
 * instance field. OnPaymentAdded stores it as JSON in the order's external data under ManualCard,
 * and Pay reads it back to set report info, so these calls must follow that order. Refund and
 * emergency cancel calls do nothing, while preliminary editing and silent payment throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Get.Plugins.BravaTec.DTOs;
using Get.Plugins.BravaTec.Helpers;
using Get.Plugins.BravaTec.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Get.Plugins.BravaTec.PaymentProcessors
{
    public class ManualCardPaymentProcessor : IPaymentProcessor
    {
        /// <summary>
        /// Cleared at the start of each CollectData and filled only when every prompt succeeds;
        /// OnPaymentAdded reads it.
        /// </summary>
        ManualCardDto _currentInfoForReport;

        /// <summary>
        /// Read from settings once, when the processor is constructed, and appended to every
        /// transaction line.
        /// </summary>
        readonly string _defaultCardExpirationDate = Settings.Default.DefaultCardExpDate;

        Dictionary<Guid, List<ManualCardDto>> _currentManualCardPayments = new Dictionary<Guid, List<ManualCardDto>>();

        private static List<string> PaymentTypesFromConfig
        {
            // Comma-separated setting split in order; Trim affects only the ends of the whole
            // string, so spaces after commas stay in the names.
            get => Settings.Default.ManualCardTypes.Trim().Split(',').ToList();
        }

        public string PaymentSystemKey => "Manual Card API";
        public string PaymentSystemName => "Manual Card";

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // Reset first so that a cancelled or failed collection does not leave the previous
                // card's data for OnPaymentAdded.
                _currentInfoForReport = null;
                var order = PluginContext.Operations.GetOrderById(orderId);
                ValidatePaymentHelper.ThrowExceptionIfPaymentItemIsNotUnique(order, paymentTypeId);
                // When a donation already uses this payment type, no prompts are shown and the
                // field stays null, so OnPaymentAdded only logs a warning.
                if (order.Donations.Any(p => p.Type.Id == paymentTypeId))
                {
                    return;
                }
                
                var choosenIndexCardType =
                    viewManager.ShowChooserPopup("Choose a card type:",
                        PaymentTypesFromConfig, -1, ButtonWidth.LongWide);

                // -1 means no card type was chosen and counts as a cancel.
                if (choosenIndexCardType == -1)
                {
                    throw new PaymentActionCancelledException();
                }

                // The as-cast yields null both when the dialog returns null and when it returns a
                // non-string result; both cases cancel.
                var dialogCardNumberResult = viewManager.ShowExtendedInputDialog("Enter the last four digits of the card number", ""
                    , new ExtendedInputDialogSettings
                    {
                        NumericInputMode = NumericInputMode.AllPositiveNumbers,
                        TabTitleNumericString = "Enter the last four digits"
                    }) as StringInputDialogResult;

                if (dialogCardNumberResult == null)
                {
                    throw new PaymentActionCancelledException();
                }

                // Exactly four characters are required, e.g. "1234" passes and "123" fails; the
                // ApplicationException becomes a PaymentActionFailedException in the catch below.
                if (dialogCardNumberResult.Result.Length != 4)
                {
                    throw new ApplicationException("Only four digits are allowed!");
                }

                var dialogAuthCodeResult = viewManager.ShowExtendedInputDialog("Enter the auth code", "",
                    new ExtendedInputDialogSettings
                    {
                        NumericInputMode = NumericInputMode.AllPositiveNumbers,
                        TabTitleNumericString = "Auth code"
                    });

                // Unlike the card number, a non-string auth code result is not rejected; the auth
                // code is then stored as null.
                if (dialogAuthCodeResult == null)
                {
                    throw new PaymentActionCancelledException();
                }

                var authCodeStringResult = dialogAuthCodeResult as StringInputDialogResult;

                // With card "1234", auth code "567890" and expiry setting X, TransactionInfo is
                // "****1234 567890 X"; a null auth code leaves an empty slot between the spaces.
                _currentInfoForReport = new ManualCardDto
                {
                    CardType = PaymentTypesFromConfig[choosenIndexCardType],
                    TransactionInfo = $"****{dialogCardNumberResult.Result} {authCodeStringResult?.Result} {_defaultCardExpirationDate}",
                    CardNumber = dialogCardNumberResult.Result,
                    AuthorizationReferenceCode = authCodeStringResult?.Result
                };

                PluginContext.Log.Info($"Manual card info for order id: {order.Id} number: {order.Number}");
                // The whole DTO is logged as JSON right after the order identifiers.
                PluginContext.Log.Info(JsonConvert.SerializeObject(_currentInfoForReport));
            }
            catch (PaymentActionCancelledException)
            {
                // Cancels pass through unchanged; any other error is wrapped below as a failure,
                // using the inner message when there is one.
                throw;
            }
            catch (Exception exp)
            {
                PluginContext.Log.Error("Got exception in CollectData", exp);
                throw new PaymentActionFailedException(exp.InnerException != null ? exp.InnerException.Message : exp.Message);
            }
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            try
            {
                // Null after a cancel, a failure or the donation shortcut; then nothing is written
                // and Pay finds no data.
                if (_currentInfoForReport != null)
                {
                    operationService.TryWriteExternalData(order,
                        JsonConvert.SerializeObject(_currentInfoForReport), "ManualCard",
                        true, BravaTecHandler.Credentials);
                }
                else
                {
                    PluginContext.Log.Warn("Info for report manual card is empty!");
                }
            }
            catch (Exception exp)
            {
                // Errors are only logged here and never rethrown.
                PluginContext.Log.Error("Got exception in OnPaymentAdded", exp);
            }
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            try
            {
                // JSON stored by OnPaymentAdded; if it is absent, Pay ends without setting report
                // info.
                var paymentDataJson = order.TryGetOrderExternalDataByKey("ManualCard");

                if (string.IsNullOrEmpty(paymentDataJson))
                {
                    return;
                }
                
                var manualCardDto = JsonConvert.DeserializeObject<ManualCardDto>(paymentDataJson);
                // Reports receive the masked transaction line and the card type.
                context.SetInfoForReports(manualCardDto.TransactionInfo, manualCardDto.CardType);
            }
            catch (Exception exp)
            {
                PluginContext.Log.Error("Got exception in Pay", exp);
                throw new PaymentActionFailedException(exp.Message);
            }
        }

        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {

        }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            // Silent payment is never offered for this payment type.
            return false;
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IViewManager viewManager)
        {
            // Refunds without an order only show an error popup.
            viewManager.ShowErrorPopup("Operation not supported!");
        }

        /// <summary>
        /// Emergency cancel is a no-op here, and so are the silent return and silent emergency
        /// cancel below.
        /// </summary>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            throw new NotSupportedException();
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            throw new NotSupportedException();
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }
    }
}
