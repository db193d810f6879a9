/*
 * Wires the plugin into the Front at startup and tears it down on disposal. Start subscribes the
 * order handler to order deletion and storno notifications, adds the settings button to the
 * plugins menu and registers the payment processor. Every handle it gets back is collected in one
 * CompositeDisposable that Dispose releases. Start then stores the chosen SBP payment type in a
 * static field of AlfaSBPPlugin and, when a service name is configured, registers the external
 * operations client; without a name it only reports an error. Any exception in Start is logged and
 * rethrown.
 */
using System;
using System.Linq;
using System.Reflection;
using Get.Component.KioskExternalOperations;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Handlers;
using Get.Component.KioskExternalOperations.Models.Sbp;
using ObriRel.AlfaSBP.Configuration;
using ObriRel.AlfaSBP.Core;
using ObriRel.AlfaSBP.Interfaces;
using ObriRel.AlfaSBP.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Extensions;
using System.Reactive.Disposables;

namespace ObriRel.AlfaSBP.Services;

/// <summary>
/// Обработчик событий
/// </summary>
public class PluginServicesInitializer : IPluginServicesInitializer, IDisposable
{
    private ISbpExternalOperationsProcessor _sbpExternalOperationsProcessor;
    private IPaymentProcessor _paymentProcessor;
    private IButtonService _buttonHandler;
    private IOrderHandler _orderHandler;
    private IButtonService _buttonService;
    private ILog _logger;
    /// <summary>
    /// Created in Start and null until then, which is why Dispose uses a null check.
    /// </summary>
    private CompositeDisposable _subscriptions; 

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="sbpExternalOperationsProcessor"></param>
    /// <param name="buttonHandler"></param>
    /// <param name="paymentProcessor"></param>
    /// <param name="orderHandler"></param>
    /// <param name="buttonService"></param>
    /// <param name="logger"></param>
    public PluginServicesInitializer(ISbpExternalOperationsProcessor sbpExternalOperationsProcessor, 
        IPaymentProcessor paymentProcessor,
        IButtonService buttonHandler,
        IOrderHandler orderHandler,
        IButtonService buttonService,
        ILog logger)
    {
        _sbpExternalOperationsProcessor = sbpExternalOperationsProcessor;
        _paymentProcessor = paymentProcessor;
        _buttonHandler = buttonHandler;
        _orderHandler = orderHandler;
        _buttonService = buttonService;
        _logger = logger;
    }
    
    /// <inheritdoc />
    public void Start()
    {
        try
        {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(PluginContext.Notifications.BeforeDeleteOrder.Subscribe(_orderHandler.OrderDeleted));
            _subscriptions.Add(PluginContext.Notifications.OrderStorned.Subscribe(_orderHandler.OnReturnOrder));
            _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu(PluginConfigHelper.PluginName ?? "", 
                _buttonHandler.ShowPluginSettings));
            _subscriptions.Add(PluginContext.Operations.RegisterPaymentSystem(_paymentProcessor));

            
            // The result is null when no enabled, visible payment type matches the processor's
            // key, and startup still continues.
            AlfaSBPPlugin.PaymentType = GetSbpPaymentType();
            
            if (!string.IsNullOrEmpty(PluginSettingsHelper.ExternalOperationsServiceName))
            {
                // The factory is set before the client is built, so instances that the external
                // operations component creates are resolved from this plugin's container.
                ExternalOperationInstanceFactory.CreateInstance = DependencyInjectionContainer.GetService;

                // Building the client is enough to register it with the named service.
                new ExternalOperationsClient(PluginSettingsHelper.ExternalOperationsServiceName, ExternalServicePluginType.Sbp);
            }
            else
            {
                _logger.Error(
                    "Error registering external operations. Please configure the 'Name for external operations service' parameter in the configuration file and restart iikoFront.");
                PluginContext.Operations.AddErrorMessage(
                    Resources.ExternalOpsRegistrationError, nameof(AlfaSBPPlugin));
            }

            // Runs on every start, whether or not external operations were registered.
            PluginSettingsHelper.CheckModifiedParams();
        }
        catch (ReflectionTypeLoadException ex)
        {
            // Each loader exception is logged on its own before the original exception is rethrown
            // with its stack intact.
            foreach (var exception in ex.LoaderExceptions)
                PluginContext.Log.Error("Failed loading types from assembly", exception);
            throw;
        }
        catch (Exception e)
        {
            PluginContext.Log.Error($"{e}");
            throw;
        }
    }
    
    /// <summary>
    /// Получение списка активных методов оплаты и выбор одного из них
    /// </summary>
    /// <returns>Выбранный метод оплаты</returns>
    private IPaymentType GetSbpPaymentType()
    {
        // Only enabled, non-hidden types are kept, and the order returned by GetActivePaymentTypes
        // decides which one is used.
        var paymentTypes = PluginContext.Operations
            .GetActivePaymentTypes(_paymentProcessor.PaymentSystemKey)
            .Where(p => p.IsEnabled && !p.IsHidden).ToList();

        if (paymentTypes.Count == 0)
        {
            PluginContext.Operations.AddErrorMessage(
                string.Format(Resources.NoActivePaymentTypeError, _paymentProcessor.PaymentSystemKey), "PaymentType");

            return null;
        }

        // With several matches, for example three, the count is logged and the first of the three
        // is still returned.
        if (paymentTypes.Count > 1)
            PluginContext.Log.Info(
                $"Found {paymentTypes.Count} active payment type, using first {paymentTypes.First().Name}");

        PluginContext.Log.Info(
            $"Using payment type name:{paymentTypes.First().Name} id:{paymentTypes.First().Id}");

        return paymentTypes.First();
    }

    /// <inheritdoc />
    public void Dispose()
    {
        _subscriptions?.Dispose();
    }
}
