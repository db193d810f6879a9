/*
 * Provides two plugin UI actions built on the view manager from the tuple. AddButtonsForManualTest
 * asks the operator to pick an operation, then an order. It runs the operation either through the
 * order handler taken from the dependency container or through the given SBP external operations
 * processor, and logs the serialized result. ShowPluginSettings gives the full-log parameter a
 * yes/no chooser and opens the configuration editor. It then reports and clears the shared list of
 * modified parameters. Both actions log any exception instead of passing it to the caller.
 */
using ObriRel.AlfaSBP.Core;
using ObriRel.AlfaSBP.Interfaces;
using ObriRel.AlfaSBP.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Get.Component.KioskExternalOperations.Enums;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;
using Get.Component.PluginConfigManager;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using Get.Component.KioskExternalOperations.Models.Sbp;
using Get.Component.KioskExternalOperations.Models.Sbp.Requests;
using ObriRel.AlfaSBP.Configuration;

namespace ObriRel.AlfaSBP.Services;

/// <summary>
/// Сервис для операций с кнопками
/// </summary>
public class ButtonService : IButtonService
{
    private readonly ILog _logger;

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="logger">Объект для логгирования</param>
    public ButtonService(ILog logger)
    {
        _logger = logger;
    }
    
    /// <inheritdoc />
    public void AddButtonsForManualTest((IViewManager, IReceiptPrinter) tuple, ISbpExternalOperationsProcessor externalOperations)
    {
        try
        {
            // The branch below is chosen by comparing the selected string, so these texts must
            // stay equal to the literals in the if chain.
            var externalOperationsOptions = new List<string>
            {
                "HoldAuthOperation",
                "HoldPaymentOperation",
                "OrderChangedOperation",
                "CancelPaymentOperation",
            };

            var selectedInx = tuple.Item1.ShowChooserPopup("External Operations", externalOperationsOptions);

            // A result of -1 is treated as a cancelled choice and ends the run.
            if (selectedInx == -1)
                return;

            // Orders are sorted by number so that the popup list and allOrders share indexes,
            // which lets the chosen index pick the order directly.
            var allOrders = PluginContext
                .Operations
                .GetOrders(false)
                .OrderBy(o => o.Number)
                .ToList();
            
            var selectedOrderInx = tuple.Item1.ShowChooserPopup("Выберите заказ", allOrders.Select(o => o.Number.ToString()).ToList());
            
            if (selectedOrderInx == -1)
                return;
            
            var order = allOrders[selectedOrderInx];

            var response = string.Empty;

            if (externalOperationsOptions[selectedInx].Equals("CancelPaymentOperation"))
            {
                var orderHandler = DependencyInjectionContainer.GetService<IOrderHandler>();
                orderHandler.CancelPayment(order, "ManualTest");
                response = "CancelPaymentOperation";
            }
            else if (externalOperationsOptions[selectedInx].Equals("HoldAuthOperation"))
            {
                var request = new SbpHoldAuthRequest("", "", "", order.Id);
                var result = externalOperations.HoldAuthOperation(request);

                response = $"HoldAuthOperation{JsonConvert.SerializeObject(result)}";
            }
            else if (externalOperationsOptions[selectedInx].Equals("HoldPaymentOperation"))
            {
                // The dialog caps input at the order's ResultSum and turns off barcode, card and
                // phone input, so only a decimal amount can be entered.
                var settings = new ExtendedInputDialogSettings
                {
                    NumericInputMode = NumericInputMode.Decimal,
                    MaxDecimalValue = order.ResultSum,
                    EnableBarcode = false,
                    EnableCardSlider = false,
                    EnablePhone = false
                };
                var dialogResult = tuple.Item1.ShowExtendedInputDialog("Сумма платежа", "сумма", settings);

                // Any other result type ends the run without sending a request.
                if (dialogResult is not DecimalInputDialogResult res)
                    return;

                // The amount is converted to minor units, and the cast truncates: 150.5 gives
                // 15050, and 12.345 gives 1234.
                var sumInCoins = (int)(res.Decimal * 100);
                var request = new SbpHoldPaymentRequest("", order.Id, sumInCoins, "", Guid.NewGuid(), "Alfa BRIRARIA");
                var result = externalOperations.HoldPaymentOperation(request);

                response = $"HoldPaymentOperation{JsonConvert.SerializeObject(result)}";
            }
            
            _logger.Info("Response " + response);
        }
        catch (Exception e)
        {
            _logger.Error($"{e}");
        }
    }

    /// <inheritdoc />
    public void ShowPluginSettings((IViewManager, IReceiptPrinter) tuple)
    {
        try
        {
            // The cast to ConfigService is needed to reach ConfigManager, and it throws
            // InvalidCastException if the registered implementation is another type.
            var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();

            var parameters = configService.ConfigManager.GetAllParameters<IBaseParameter>();
            // Only parameters named as the full-log parameter get the yes/no options, so the
            // editor shows them as a chooser.
            var archiveParameter = parameters.Where(x => x.Name.Equals(PluginConfigHelper.FullLogParamName)).ToList();

            foreach (var parameter in archiveParameter)
            {
                parameter.SelectionOptions = PluginSettingsHelper.DefaultBooleanChooser;
            }

            var allParams = configService.ConfigManager.GetAllParameters<IBaseParameter>();

            configService.ConfigManager.OpenEditorView(allParams, widthView: 850, heightView: 900);

            // The notification is shown only when ModifiedParameters holds entries after the
            // editor returns.
            if (PluginSettingsHelper.ModifiedParameters.Any())
                PluginContext.Operations.AddNotificationMessage(Resources.SettingsSavedSuccessfullyMessage,
                    PluginConfigHelper.PluginName);

            // The list is cleared after CheckModifiedParams, so the next opening of the settings
            // starts with no recorded changes.
            PluginSettingsHelper.CheckModifiedParams();
            PluginSettingsHelper.ModifiedParameters.Clear();
        }
        catch (Exception e)
        {
            _logger.Error($"{e}");
            tuple.Item1.ShowErrorPopup("Ошибка при настройки конфигурационного файла");
        }
    }
}
