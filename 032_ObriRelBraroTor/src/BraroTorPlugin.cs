/*
 * Sets up the SBP payment plugin: it creates the shared API client, authenticates with the
 * configured PIN, registers an external-operations component and the payment processor, and
 * selects the payment type that other code reads through the static PaymentType field. Each
 * registration and notification subscription is kept in one list so that Dispose can release them
 * together. The PIN and base URL checks run before the payment system is registered, and any
 * exception during setup is logged and shuts the plugin down. The private QR methods store the
 * serialized QR response under the "BRAROTOR" order key, poll its state to add a payment, and
 * request refunds through the same key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Get.Component.KioskExternalOperations.Handlers;
using Get.Component.KioskExternalOperations.Models.Sbp;
using ObriRel.BraroTor.DTO;
using ObriRel.BraroTor.DTOs;
using ObriRel.BraroTor.Handlers;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using static ObriRel.BraroTor.Handlers.OrderHandler;

namespace ObriRel.BraroTor
{ 
    [PluginLicenseModuleId(21016318)]
    public class BraroTorPlugin : IFrontPlugin
    {
        public const string Sender = "BRAROTOR";
        private readonly ExternalOperations _externalOperations;
        /// <summary>
        /// Every handle from a registration or subscription goes here; disposing them ends those
        /// registrations.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        /// <summary>
        /// These are static so that other classes and the private QR methods share one client, the
        /// chosen payment type and the startup credentials. They stay null if the constructor fails
        /// before assigning them.
        /// </summary>
        public static ApiClient MirorelApiClient;
        public static IPaymentType PaymentType;
        public static ICredentials Credentials;

        public BraroTorPlugin()
        {
            try
            {
                MirorelApiClient = new ApiClient();
                Credentials = PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.IikoPin);
                _externalOperations = new ExternalOperations();
                var brirariaSbpPlugin = BrirariaRecipient.RegisterBrirariaSbpComponent(Properties.Settings.Default.ExternalOperationsServiceName, new SbpExternalOperations(_externalOperations));
                _subscriptions.Add(brirariaSbpPlugin);

                // When the cafe session closes, the set of refunded order ids is emptied, so the
                // duplicate-refund check in the payment processor only covers the current session.
                _subscriptions.Add(PluginContext.Notifications.CafeSessionClosing.Subscribe((tuple) =>
                {
                    PaymentHandler.RefundedOrders.Clear();
                }));

                _subscriptions.Add(PluginContext.Notifications.BeforeDeleteOrder.Subscribe(OrderDeleted));

                // init code
                var mirorelPaymentProcessor = new MirorelPaymentProcessor();

                // A failed check throws into the catch below, so RegisterPaymentSystem is reached
                // only when both the PIN and the base URL pass.
                if (!IsPinCorrect())
                {
                    PluginContext.Operations.AddErrorMessage("Неверный PIN-код сотрудника.", Sender);
                    throw new Exception("Incorrect employee PIN code.");
                }

                if (!IsBaseUrlCorrect())
                {
                    PluginContext.Operations.AddErrorMessage("Неверный BaseURL.", Sender);
                    throw new Exception("Incorrect BaseURL.");
                }

                _subscriptions.Add(PluginContext.Operations.RegisterPaymentSystem(
                    mirorelPaymentProcessor, false, FiscalPaymentTypeGroup.NonCash));

                var paymentTypeId = Guid.Empty;
                // Only enabled, visible payment types bound to this processor's system key are
                // candidates. The Where is lazy, so Count, Any, First and the foreach below each
                // filter the returned collection again.
                var paymentTypes = PluginContext.Operations.GetActivePaymentTypes(mirorelPaymentProcessor.PaymentSystemKey)
                    .Where(x => x.IsEnabled && !x.IsHidden);
                if (paymentTypes == null || paymentTypes.Count() == 0)
                {
                    PluginContext.Log.Error("There are no payment types configured. Or are they removed or hidden.");
                    PluginContext.Shutdown();
                }

                // An empty configured id, or one that is not among the candidates, falls back to
                // the first candidate; otherwise the configured id is used. Example: a configured
                // X with candidates A and X selects X, but with candidates A and B it selects A
                // and logs a warning.
                if (Properties.Settings.Default.PaymentTypeId == Guid.Empty)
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
                var logMessage = "=========== PAYMENT TYPES ===========";
                foreach (var paymentType in paymentTypes)
                {
                    logMessage += $"\n{(paymentType.Id == paymentTypeId ? "**** USED ****  " : "")}{paymentType.Id} : {paymentType.Name}";
                }

                PluginContext.Log.Info(logMessage);
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage("Произошла ошибка в плагине.", Sender);
                PluginContext.Log.Error($"{e}");
                PluginContext.Shutdown();
            }
        }

        /// <summary>
        /// Returns false for an empty PIN or when authentication throws. On success it also
        /// overwrites Credentials with the new result.
        /// </summary>
        private static bool IsPinCorrect()
        {
            try
            {
                if (string.IsNullOrEmpty(Properties.Settings.Default.IikoPin))
                    return false;

                Credentials = PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.IikoPin);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool IsBaseUrlCorrect()
        {
            try
            {
                return !string.IsNullOrEmpty(Properties.Settings.Default.BaseUrl) &&
                       Properties.Settings.Default.BaseUrl.Contains("https://");
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the QR response saved under BRAROTOR and asks the API to refund the sum of this
        /// plugin's payments. If the API answers, it removes each payment item of the selected type
        /// along with the order's BRAROTOR data. An order without that data is skipped without a
        /// log entry, and errors are only logged.
        /// </summary>
        private void QrRefund((IOrder order, IOperationService operationService, IViewManager viewManager) tuple)
        {
            try
            {
                PluginContext.Log.Info($"{nameof(QrRefund)} for order #{tuple.order.Number}({tuple.order.Id})");
                // выбираем qr код и transactionId из заказа
                var data = tuple.operationService.TryGetOrderExternalDataByKey(tuple.order, "BRAROTOR");
                if (string.IsNullOrEmpty(data))
                {
                    return;
                }
                
                var qrResponse = JsonConvert.DeserializeObject<QrResponse>(data); 
                PluginContext.Log.Info("Send QrRefund");
                // The sum is converted to hundredths and truncated by the cast: 123.45 becomes
                // 12345, and 10.999 becomes 1099.
                var summ = (int)(Helpers.GetMirorelPaymentsSum(tuple.order) * 100);
                //Отправляем запрос на возврат и обрабатываем данные
                var refundResponse = MirorelApiClient.QrRefund(qrResponse, summ).Result;
                if (refundResponse != null)
                {
                    foreach (var paymentItem in tuple.order.Payments.Where(x => x.Type.Id == PaymentType.Id))
                    {
                        // Необходимо обновить тот ли это объект, который в order
                        tuple.order = tuple.operationService.GetOrderById(tuple.order.Id);
                        tuple.operationService.DeleteExternalPaymentItem(paymentItem, tuple.order, Credentials);
                        tuple.operationService.DeleteOrderExternalData("BRAROTOR", tuple.order, Credentials);
                    }
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(Helpers.GetInnerException(e));
            }
        }

        /// <summary>
        /// Adds an external payment for the whole order sum once the stored QR is reported paid.
        /// Missing data throws into its own catch and is only logged. An existing payment of the
        /// selected type makes it return, so repeated calls do not add a second payment.
        /// </summary>
        private void QrStatus((IOrder order, IOperationService operationService, IViewManager viewManager) tuple)
        {
            try
            {
                var sbpData = tuple.operationService.TryGetOrderExternalDataByKey(tuple.order, "BRAROTOR");
                if (string.IsNullOrEmpty(sbpData))
                {
                    throw new Exception("Cannot get init order data.");
                }

                var qrResponse = JsonConvert.DeserializeObject<QrResponse>(sbpData);
                // если оплата уже прошла
                if (tuple.order.Payments.Any(x => x.Type.Id == PaymentType.Id))
                {
                    return;
                }

                // провекрка статуса qr-кода
                var orderSum = Helpers.GetOrderResultSum(tuple.order);
                // If CheckState is true, the sum becomes hundredths; if false, it is 0. For
                // example, an order of 250.00 gives 25000 and adds a 250.00 payment, while an
                // unpaid QR or a zero-sum order adds nothing.
                var summ = PaymentHandler.CheckState(qrResponse) ? (int)(orderSum * 100) : 0;
                if (summ > 0)
                {
                    // Необходимо обновить тот ли это объект, который в order
                    tuple.order = tuple.operationService.GetOrderById(tuple.order.Id);
                    tuple.operationService.AddExternalPaymentItem(orderSum, false, null, null, PaymentType, tuple.order, Credentials);
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(Helpers.GetInnerException(e));
            }
        }

        /// <summary>
        /// Requests a QR code for the current order total and stores the serialized response under
        /// BRAROTOR, which is the entry the payment processor and QrStatus check for. A null
        /// response stores nothing.
        /// </summary>
        private void GetQr((IOrder order, IOperationService operationService, IViewManager viewManager) tuple)
        {
            try
            {
                var sum = Helpers.GetOrderResultSum(tuple.order);
                // Отправляем запрос на получение QrCode
                var qrContent = MirorelApiClient.GetQrCode(new QrRequest(sum)).Result;
                if (qrContent != null)
                {
                    var result = JsonConvert.SerializeObject(qrContent);
                    tuple.operationService.AddOrderExternalData("BRAROTOR", result, true, tuple.order, Credentials);
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(Helpers.GetInnerException(e));
            }
        }

        public void Dispose()
        {
            // Null handles are skipped; the others are disposed in the order they were added.
            _subscriptions.ForEach(s => { s?.Dispose(); });
        }
    }
}
