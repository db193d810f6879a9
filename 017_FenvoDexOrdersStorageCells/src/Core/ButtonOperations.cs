/*
 * Adds one entry to the host's plugins menu. Pressing it opens a chooser of three maintenance
 * actions: a test run of the plugin's own additional-print external operation, removal of external
 * data from orders, and wiping the local database. The test picks an order, sets its origin name
 * to the configured kiosk origin, adds a cash payment for the full sum and pays the order. It then
 * calls the external operation through the host and logs the serialized reply. Each action catches
 * its own failures, logs them and shows an error popup, so no failure leaves the menu handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Text.Json;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.ExternalOperations.Helpers;
using Get.Component.ExternalOperations.Models;
using Get.Component.KioskExternalOperations.Models.Common.Requests;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using FenvoDex.OrdersStorageCells.Data.DTO.Config;
using FenvoDex.OrdersStorageCells.Data.Interfaces.Core;
using FenvoDex.OrdersStorageCells.Data.Interfaces.Services;
using FenvoDex.OrdersStorageCells.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace FenvoDex.OrdersStorageCells.Core;

internal class ButtonOperations : IButtonOperations
{
    private readonly ILog _log;
    private readonly IExternalDataService _externalDataService;
    private readonly ISqlLiteService _sqlLiteService;
    private readonly IConfigService _configService;

    private readonly CompositeDisposable _subscriptions;

    /// <summary>
    /// Retry counter shared by AddPaymentToOrder and PayOrder. Each resets it to 0 in its finally
    /// block, so the two, called one after the other, never see each other's count.
    /// </summary>
    private int _attempt;

    public ButtonOperations(ILog log,
        IExternalDataService externalDataService,
        ISqlLiteService sqlLiteService,
        IConfigService configService)
    {
        _log = log;
        _externalDataService = externalDataService;
        _sqlLiteService = sqlLiteService;
        _configService = configService;

        // The menu button subscription is kept in the disposable collection so that Dispose
        // releases it.
        _subscriptions =
        [
            PluginContext.Operations.AddButtonToPluginsMenu(Resources.ShortPluginName, ShowChooserPopup)
        ];
    }

    private void ShowChooserPopup((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple)
    {
        // The position of each entry is the index the chooser returns, so list order decides which
        // action runs; for example, picking the second name runs ClearExternalData.
        var allActions = new List<(string name, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)>
            action)>
        {
            ("Start Test External Operations", StartTest),
            ("Clear external data", ClearExternalData),
            ("Clear data base", ClearDataBase)
        };

        var actionNames = allActions.Select(s => s.name).ToList();

        var index = tuple.viewManager.ShowChooserPopup(Resources.ShortPluginName, actionNames);
        // A result of -1 is treated as no choice; any other value indexes allActions directly.
        if (index == -1)
        {
            return;
        }

        allActions[index].action.Invoke(tuple);
    }

    private void ClearDataBase((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple)
    {
        try
        {
            _sqlLiteService.RemoveAll();

            _log.Info("Data base cleared.");

            PluginContext.Operations.AddNotificationMessage(
                "Data base cleared.",
                Resources.PluginName);
        }
        catch (Exception ex)
        {
            tuple.viewManager.ShowErrorPopup($"Failed clear data base. Reason:\n\"{ex.Message}\"");

            _log.Error("Failed clear data base.", ex);
        }
    }

    private void ClearExternalData((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple)
    {
        try
        {
            // A null orders list becomes an empty one, so nothing is removed but the success
            // notice is still shown. Only orders whose status is at or before Bill in the enum
            // order are visited. Contains is checked first so orders without external data are
            // skipped.
            foreach (var orderInCafeSession in (PluginContext.Operations.GetOrders() ?? [])
                .Where(o => o.Status <= OrderStatus.Bill))
            {
                if (_externalDataService.Contains(orderInCafeSession))
                {
                    _externalDataService.Remove(orderInCafeSession);
                }
            }

            _log.Info("External data removed.");

            PluginContext.Operations.AddNotificationMessage(
                "External data removed from orders.",
                Resources.PluginName);
        }
        catch (Exception ex)
        {
            tuple.viewManager.ShowErrorPopup($"Failed clear external data. Reason:\n\"{ex.Message}\"");

            _log.Error("Failed clear external data.", ex);
        }
    }

    private void StartTest((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple)
    {
        try
        {
            (var operationId, var pluginId, var additionalPrintInformation) = PluginContext.Operations
                .GetExternalOperations().FirstOrDefault(x => x.serviceName == "OrdersStorageCellsPlugin"
                                                             && x.operationName == "additionalPrintInformation");

            // GetExternalOperations yields tuples, so when no entry matches both names
            // FirstOrDefault returns the default tuple with null strings, and this check turns
            // that into the not-found popup. The service name is the one
            // ExternalOperationsProvider registers.
            if (string.IsNullOrEmpty(additionalPrintInformation))
            {
                tuple.viewManager.ShowErrorPopup("External operation not found.");
                return;
            }

            // Orders are sorted by number so the chooser lists them in ascending order and the
            // returned index maps straight back into this list.
            var orders = PluginContext.Operations.GetOrders()
                .Where(o => o.Status <= OrderStatus.Bill)
                .OrderBy(o => o.Number).ToList();

            var orderNumbersString = orders.Select(s => s.Number.ToString()).ToList();

            var index = tuple.viewManager.ShowChooserPopup("Выберите заказ", orderNumbersString);

            if (index == -1)
            {
                return;
            }

            var order = orders[index];

            var pluginSettings = _configService.Get();
            // The thrown exception lands in the catch below and its message is shown in the error
            // popup.
            if (string.IsNullOrEmpty(pluginSettings.KioskOrdersOriginName))
            {
                throw new ArgumentNullException(
                    "Incorrect value for param \"KioskOrdersOriginName\" in configuration file.");
            }

            // Order matters: the external operation rejects orders whose origin differs from
            // KioskOrdersOriginName, so the origin is set first, and the payment is added before
            // PayOrder is called.
            SetOriginName(order, pluginSettings);

            AddPaymentToOrder(order);

            PayOrder(order);

            var request =
                new ExternalOperationRequest<Guid>(Guid.NewGuid(), order.Id);

            // The request carries a fresh Guid and the order id. The expected response type
            // mirrors the list that AdditionalPrintInformationOperation returns.
            var bytesRequest = ByteConvertHelper.ConvertToByteArray(request);

            var bytesResponse = PluginContext.Operations.CallExternalOperation(operationId, pluginId,
                additionalPrintInformation, bytesRequest);

            var response = ByteConvertHelper.ConvertByteArrayToType<
                ExternalOperationResponse<List<AdditionalPrintInfoResponse>>>(bytesResponse);

            // response.Error is only read on failure; when IsSuccess is true but the list is empty,
            // response.Error may be null and building the message can throw.
            if (!response.IsSuccess || response.Value == null || response.Value.Count == 0)
            {
                throw new Exception($"External operation error. Reason: \"{response.Error.Message}\"");
            }

            // The whole response is logged as JSON; the popup only points the user to the log.
            _log.Info($"BRIRARIA result: {JsonSerializer.Serialize(response)}");

            tuple.viewManager.ShowOkPopup(Resources.ShortPluginName,
                "Result external operation printed to log.");
        }
        catch (Exception ex)
        {
            tuple.viewManager.ShowErrorPopup($"Failed initialize external operation. Reason:\n\"{ex.Message}\"");

            _log.Error("Failed initialize external operation.", ex);
        }
    }

    private void SetOriginName(IOrder order, PluginSettings pluginSettings)
    {
        try
        {
            PluginContext.Operations.ChangeOrderOriginName(pluginSettings.KioskOrdersOriginName, order,
                PluginContext.Operations.GetDefaultCredentials());

            _log.Info(
                $"Set origin name for order #{order.Number} ({order.Id}) successfully.");
        }
        catch (InvalidOperationException ex) when (ex.Message.Contains("Order origin name already set"))
        {
            _log.Info(
                $"Order origin name already set for order #{order.Number} ({order.Id}).");
        }
    }

    private IPaymentItem AddPaymentToOrder(IOrder order)
    {
        try
        {
            // The order is reloaded by id on every attempt, so a retry after
            // EntityModifiedException works on a freshly read copy.
            order = PluginContext.Operations.GetOrderById(order.Id);

            // First throws InvalidOperationException when no enabled cash type that prints cheques
            // exists. That exception is not retried and surfaces in StartTest.
            var cashType = PluginContext.Operations.GetPaymentTypes()
                .First(p => p is { PrintCheque: true, IsEnabled: true, Kind: PaymentTypeKind.Cash });

            var creds = PluginContext.Operations.GetDefaultCredentials();

            var paymentItem =
                PluginContext.Operations.AddPaymentItem(order.ResultSum, null, cashType, order, creds);

            _log.Info(
                $"Payment successfully added to order #{order.Number} ({order.Id}).");

            return paymentItem;
        }
        catch (EntityModifiedException)
        {
            // Each failed attempt nests one more call before any finally runs, so the counter
            // climbs 1, 2, 3, 4, 5 over five failed attempts. On the fifth the exception is
            // rethrown and unwinds through every outer frame.
            _attempt++;
            if (_attempt >= 5)
            {
                _attempt = 0;
                throw;
            }

            return AddPaymentToOrder(order);
        }
        finally
        {
            // Resets the shared counter whenever this frame ends, on success or failure, so the
            // next caller starts from 0.
            _attempt = 0;
        }
    }

    private void PayOrder(IOrder order)
    {
        try
        {
            order = PluginContext.Operations.GetOrderById(order.Id);
            PluginContext.Operations.PayOrder(order, true, PluginContext.Operations.GetDefaultCredentials());
            _log.Info(
                $"Order #{order.Number} ({order.Id}) successfully paid.");
        }
        catch (EntityModifiedException)
        {
            // Same five-attempt limit as AddPaymentToOrder, kept on the same counter.
            _attempt++;
            if (_attempt >= 5)
            {
                _attempt = 0;
                throw;
            }

            PayOrder(order);
        }
        finally
        {
            _attempt = 0;
        }
    }

    public void Dispose()
    {
        _subscriptions?.Dispose();
    }
}
