/*
 * Bridges the kiosk's SBP (Faster Payments System) external-operation protocol to the front's
 * orders and payments. A hold-auth call returns a popup that shows a QR code and the order total.
 * A hold-payment call reads the payment id stored in the order's TINKOFF_SBP external data, asks
 * PaymentHandler for its state and adds the confirmed sum as an external payment. An order-changed
 * call moves that data and payment from the original order to its replacement. A cancel call hands
 * the order to PaymentHandler.CancelPayment. Each call first resolves the order, then the
 * configured payment type and credentials, and throws ExternalOperationException if any is
 * missing.
 */
using System;
using System.Linq;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.Component.KioskExternalOperations.Models.Sbp;
using Get.Component.KioskExternalOperations.Models.Sbp.Requests;
using Get.Component.KioskExternalOperations.Models.Sbp.Responses;
using static ObriRel.TinkoffSBP.Core.JsonConfig;
using ObriRel.TinkoffSBP.Handlers;
using ObriRel.TinkoffSBP.Helpers;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;

namespace ObriRel.TinkoffSBP
{
    using CommonDTOs = Get.Component.KioskExternalOperations.Models.Common.DTOs;

    /// <summary>
    /// Its only state is a constant, so instances share nothing. Each operation re-reads orders and
    /// settings from PluginContext and the helpers.
    /// </summary>
    public class ExternalOperations : ISbpExternalOperationsProcessor
    {
        /// <summary>
        /// Every failure raised by this class carries this one error code. Callers tell the causes
        /// apart only by the message text.
        /// </summary>
        private const short ArgsErrorCode = 2041;

        /// <summary>
        /// Shows the QR popup and sets the most the kiosk may charge. It reads no bank state and
        /// writes nothing to the order.
        /// </summary>
        public SbpHoldAuthResponse HoldAuthOperation(SbpHoldAuthRequest sbpHoldAuthRequest)
        {
            var orderId = sbpHoldAuthRequest.OrderId;
            var order = PluginContext.Operations.TryGetOrderById(orderId)
                        ?? throw new ExternalOperationException(ArgsErrorCode, "Incorrect param \"orderId\".");

            // Settings are read before the payment-type and credential checks because the popup's
            // header, footer and timer come from them.
            var pluginSettings = PluginConfigService.Get();

            if (!PluginSettingsHelper.TryGetPayment(out var paymentType))
            {
                throw new ExternalOperationException(ArgsErrorCode, "Failed receivig payment type. Check config settings.");
            }
            
            if (!PluginSettingsHelper.TryGetCredentials(out var credentials))
            {
                throw new ExternalOperationException(ArgsErrorCode, "Failed receivig credentials by pin. Check config settings.");
            }
            
            return new SbpHoldAuthResponse
            {
                PaymentTypeId = paymentType.Id,
                ExtPaymentValidate = "",
                Points = 0,
                PointsEquiv = 0,
                MaxSum = (int)(PaymentHandler.GetOrderResultSum(order) * 100),
                PaymentSystemKey = sbpHoldAuthRequest.PaymentSystemKey,
                AdditionalInfo = new AdditionalInfoViewModel
                {
                    Operation = "Display",
                    // Отображение QR кода
                    Type = Get.Component.KioskExternalOperations.Enums.AdditionalInfoType.Popup,
                    //  Формат "Text"
                    DataType = Get.Component.KioskExternalOperations.Enums.AdditionalInfoDataType.Raw,
                    Data = StringHelper.GetQr(order, paymentType, credentials, null),
                    Header = pluginSettings.QrHeader,
                    Footer = pluginSettings.QrFooter,
                    Timer = $"{pluginSettings.QrExpiryTime}m"
                }
            };
        }

        /// <summary>
        /// Turns the bank-side state of the stored payment into an external payment on the order.
        /// The data under TINKOFF_SBP must already exist and deserialize as a QrResponse, or this
        /// throws before any payment is added.
        /// </summary>
        public SbpHoldPaymentResponse HoldPaymentOperation(SbpHoldPaymentRequest sbpHoldPaymentRequest)
        {
            var paymentSystemKey = sbpHoldPaymentRequest.PaymentSystemKey;
            var orderId = sbpHoldPaymentRequest.OrderId;
            var order = PluginContext.Operations.TryGetOrderById(orderId)
                        ?? throw new ExternalOperationException(ArgsErrorCode, "Incorrect param \"orderId\".");

            var extensionData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, TinkoffSBPPlugin.ExternalDataOrder);
            if (string.IsNullOrEmpty(extensionData))
            {
                throw new ExternalOperationException(ArgsErrorCode, "Cannot get init order data.");
            }

            // The order must already hold TINKOFF_SBP data that deserializes as a QrResponse,
            // because its PaymentId is what CheckState queries.
            var result = PaymentHandler.CheckState(JsonConvert.DeserializeObject<DTOs.QrResponse>(extensionData).PaymentId);
            // CheckState returns the amount in hundredths, so 12345 becomes 123.45 for the order
            // payment, while the response below returns the raw value.
            var resultSum = Convert.ToDecimal(result) / 100;
            if (!PluginSettingsHelper.TryGetPayment(out var paymentType))
            {
                throw new ExternalOperationException(ArgsErrorCode, "Failed receivig payment type. Check config settings.");
            }

            if (!PluginSettingsHelper.TryGetCredentials(out var credentials))
            {
                throw new ExternalOperationException(ArgsErrorCode, "Failed receivig credentials by pin. Check config settings.");
            }
            
            // The payment is added only after both settings lookups succeed. A false result here
            // aborts with an exception, so no response reports an approved sum.
            if (!PaymentHandler.TryAddExternalPayment(order, paymentType, credentials, resultSum))
            {
                throw new ExternalOperationException(ArgsErrorCode, $"Failed add external payment to order \"{order.Id}\"");
            }

            return new SbpHoldPaymentResponse
            {
                PaymentSystemKey = paymentSystemKey,
                ApprovedSum = result,
                Receipt = null,
                AdditionalInfo = new CommonDTOs.AdditionalInfo
                {
                    OrderId = orderId,
                    TransactionId = ""
                }
            };
        }

        /// <summary>
        /// Moves an SBP payment from one order to another. The steps run in this order: copy the
        /// external data to the new order, total the old order's payments of the configured type,
        /// add that total as an external payment on the new order, then delete the data from the
        /// old order.
        /// </summary>
        public SbpOrderChangedResponse OrderChangedOperation(SbpOrderChangedRequest sbpOrderChangedRequest)
        {
            var orderId = sbpOrderChangedRequest.OrderId;
            var newOrderId = sbpOrderChangedRequest.NewOrderId;
            var paymentSystemKey = sbpOrderChangedRequest.PaymentSystemKey;

            var order = PluginContext.Operations.TryGetOrderById(orderId)
                        ?? throw new ExternalOperationException(ArgsErrorCode, "Incorrect param \"orderId\".");

            var extensionData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, TinkoffSBPPlugin.ExternalDataOrder);
            if (string.IsNullOrEmpty(extensionData))
            {
                throw new ExternalOperationException(ArgsErrorCode, "Cannot get init order data.");
            }

            var newOrder = PluginContext.Operations.TryGetOrderById(newOrderId)
                        ?? throw new ExternalOperationException(ArgsErrorCode, "Incorrect param \"newOrderId\".");

            if (!PluginSettingsHelper.TryGetPayment(out var paymentType))
            {
                throw new ExternalOperationException(ArgsErrorCode, "Failed receivig payment type. Check config settings.");
            }

            if (!PluginSettingsHelper.TryGetCredentials(out var credentials))
            {
                throw new ExternalOperationException(ArgsErrorCode, "Incorrect pin. Check config settings.");
            }

            PluginContext.Operations.AddOrderExternalData(TinkoffSBPPlugin.ExternalDataOrder, extensionData, false,
                newOrder, credentials);
            // Only payments whose type id matches the configured SBP payment type are totalled,
            // and any other payments on the old order are left out.
            var externalPaymentSum = order.Payments
                .Where(x => x.Type.Id == paymentType.Id)
                .Sum(x => x.Sum);
            // A total below 1 (including none at all) is rejected before any payment is added to
            // the new order.
            if (externalPaymentSum < 1)
            {
                throw new ExternalOperationException(ArgsErrorCode, $"Incorrect payments sum [{externalPaymentSum}] for '{paymentType.Name}'");
            }

            // The new order is fetched again after the external data was written to it, so the
            // payment item is added to the order's current state.
            newOrder = PluginContext.Operations.GetOrderById(newOrder.Id);
            PluginContext.Operations.AddExternalPaymentItem(externalPaymentSum, false, null, null,
                paymentType, newOrder, credentials, null);

            // The old order is likewise re-fetched before its external data is removed.
            order = PluginContext.Operations.TryGetOrderById(orderId);
            PluginContext.Operations.DeleteOrderExternalData(TinkoffSBPPlugin.ExternalDataOrder, order, credentials);

            PluginContext.Log.Info($"Moved SBP external data from temporary order #{order.Number} to new order #{newOrder.Number}");
            return new SbpOrderChangedResponse
            {
                PaymentSystemKey = paymentSystemKey,
                ApprovedSum = (int)(externalPaymentSum * 100),
                AdditionalInfo = new CommonDTOs.AdditionalInfo
                {
                    OrderId = orderId,
                },
                Receipt = null
            };
        }

        /// <summary>
        /// Reverses an SBP payment on request from the kiosk. Any exception from CancelPayment
        /// propagates, and "OK" is returned only when it completes.
        /// </summary>
        public SbpCancelPaymentResponse CancelPaymentOperation(SbpCancelPaymentRequest sbpCancelPaymentRequest)
        {
            var orderId = sbpCancelPaymentRequest.OrderId;
            var order = PluginContext.Operations.TryGetOrderById(orderId);
            if (order == null)
            {
                throw new ExternalOperationException(ArgsErrorCode, "Incorrect param \"orderId\".");
            }

            if (!PluginSettingsHelper.TryGetPayment(out var paymentType))
            {
                throw new ExternalOperationException(ArgsErrorCode, "Failed receivig payment type. Check config settings.");
            }

            if (!PluginSettingsHelper.TryGetCredentials(out var credentials))
            {
                throw new ExternalOperationException(ArgsErrorCode, "Failed receivig credentials by pin. Check config settings.");
            }

            // The literal "CancelPayment" is passed as the source label, as Refund in the payment
            // processor passes its caller's name.
            PaymentHandler.CancelPayment(order, paymentType, credentials, "CancelPayment");
            return new SbpCancelPaymentResponse
            {
                Status = "OK"
            };
        }
    }
}
