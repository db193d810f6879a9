/*
 * Payment processor for gift certificates that records which certificate was used and passes it to
 * reports, without calling any external service. CollectData rejects a second payment of the same
 * type and asks the cashier for a certificate type from the configured list and for the
 * certificate number. It keeps both in an instance field. OnPaymentAdded writes that field as JSON
 * into the order's external data under GiftCertificate, and Pay reads it back from the order to
 * set the report info, so the three must run in that order. ReturnPayment does nothing and
 * ReturnPaymentWithoutOrder only shows an error popup, while the emergency, silent and
 * preliminary-editing calls throw NotSupportedException.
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
    public class GiftCertificatePaymentProcessor : IPaymentProcessor
    {
        /// <summary>
        /// Set by CollectData and read by OnPaymentAdded; it belongs to the processor instance, not
        /// to an order, and keeps its last value until the next successful CollectData.
        /// </summary>
        GiftCertificateDTO _currentInfoForReport;

        private static List<string> GiftCertificateTypesFromConfig
        {
            // Comma-separated setting; Trim applies to the whole string only, so "Paper, Plastic"
            // yields "Paper" and " Plastic". The chooser index is later mapped back into this same
            // list.
            get => Settings.Default.GiftCertificateTypes.Trim().Split(',').ToList();
        }

        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
        }

        public string PaymentSystemKey => "Gift Certificate API";
        public string PaymentSystemName => "Gift Certificate";

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                var order = PluginContext.Operations.GetOrderById(orderId);
                // Throws when this payment type is already on the order, before any prompt is
                // shown.
                ValidatePaymentHelper.ThrowExceptionIfPaymentItemIsNotUnique(order, paymentTypeId);

                var choosenIndexCardType =
                    viewManager.ShowChooserPopup("Choose a gift certificate type:", GiftCertificateTypesFromConfig,
                        -1, ButtonWidth.LongWide);

                // -1 means no type was chosen; it becomes a cancellation rather than a failure.
                if (choosenIndexCardType == -1)
                {
                    throw new PaymentActionCancelledException();
                }

                // Accepts scanned or typed text with no practical length limit.
                var dialogResult = viewManager.ShowExtendedKeyboardDialog(
                    "Please scan or enter a gift certificate number", "",
                    true, int.MaxValue, false, false, false, true);

                // A null result fails the payment with a retry message instead of cancelling it.
                if (dialogResult == null)
                {
                    throw new PaymentActionFailedException(
                        $"The entered data is not recognized, please enter the certificate number again!");
                }

                // If the result is not a StringInputDialogResult, the cast gives null and the
                // certificate number is stored as null.
                var stringResult = dialogResult as StringInputDialogResult;

                _currentInfoForReport = new GiftCertificateDTO
                {
                    CertificateType = GiftCertificateTypesFromConfig[choosenIndexCardType],
                    CertificateNumber = stringResult?.Result
                };
            }
            catch (PaymentActionCancelledException)
            {
                // Rethrown unchanged so that a cancel is not turned into a failure by the handler
                // below.
                throw;
            }
            catch (Exception exp)
            {
                PluginContext.Log.Error("Got exception in Collect Data", exp);
                // Other errors surface as payment failures, showing the inner exception's message
                // when there is one.
                throw new PaymentActionFailedException(exp.InnerException != null ? exp.InnerException.Message : exp.Message);
            }
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            try
            {
                // Null only when no CollectData has succeeded on this instance; then nothing is
                // written and Pay finds no data.
                if (_currentInfoForReport != null)
                {
                    operationService.TryWriteExternalData(order,
                        JsonConvert.SerializeObject(_currentInfoForReport), "GiftCertificate",
                        true, BravaTecHandler.Credentials);
                }
                else
                {
                    PluginContext.Log.Warn("Info for report gift certificate is empty!");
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
                // Reads the JSON that OnPaymentAdded wrote.
                var certificateDataJson = order.TryGetOrderExternalDataByKey("GiftCertificate");

                if (string.IsNullOrEmpty(certificateDataJson))
                {
                    // Without stored data the payment goes ahead with no report info.
                    return;
                }

                var giftCertificate = JsonConvert.DeserializeObject<GiftCertificateDTO>(certificateDataJson);
                // Reports receive the certificate number and the certificate type.
                context.SetInfoForReports(giftCertificate.CertificateNumber, giftCertificate.CertificateType);
            }
            catch (Exception exp)
            {
                PluginContext.Log.Error("Got exception in Pay", exp);
                throw new PaymentActionFailedException(exp.Message);
            }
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
            // Refunds without an order are refused with a popup instead of an exception.
            viewManager.ShowErrorPopup("Operation not supported!");
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            throw new NotSupportedException();
        }

        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            throw new NotSupportedException();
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
            throw new NotSupportedException();
        }
    }
}
