/*
 * Sets up a front plugin that filters order-change events and screen changes and passes them to a
 * ServiceFeeOrderProcessor. The constructor subscribes first. It then checks the configured PIN,
 * product IDs and service charge percentage. Any exception in that sequence is logged, shown to
 * the user as an error, and ends in a plugin shutdown. Dispose releases the event subscriptions.
 */
namespace ObriRel.AutoAddingServiceCharge;

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;

#region Plugin Setup
[PluginLicenseModuleId(21016318)]
public class AutoAddingServiceChargePlugin : IFrontPlugin, IDisposable
{
    #region Constructor, Validation

    public AutoAddingServiceChargePlugin()
    {
        try
        {
            var orderProcessor = new ServiceFeeOrderProcessor();

            // Only updates to orders that are not closed reach OnOrderUpdated; created or removed
            // events and closed orders are filtered out. The second subscription keeps the
            // processor's Screen property set to the most recent screen.
            _subscribers = new CompositeDisposable
            {
                PluginContext.Notifications.OrderChanged
                    .Where(e => e.EventType == EntityEventType.Updated)
                    .Select(e => e.Entity)
                    .Where(i => i.Status != OrderStatus.Closed)
                    .Subscribe(orderProcessor.OnOrderUpdated),

                PluginContext.Notifications.ScreenChanged
                    .Subscribe(s => orderProcessor.Screen = s)
            };

            // Validation runs after the subscriptions exist, so a failed check still reaches the
            // catch block below and ends in Shutdown.
            ValidatePluginConfiguration();
            PluginContext.Operations.AddNotificationMessage("Плагин успешно запущен!", "AutoAddingServiceChargePlugin");
        }
        catch (Exception ex)
        {
            PluginContext.Log.Error(ex.Message, ex);
            PluginContext.Operations.AddErrorMessage("Не удалось запустить плагин AutoAddingServiceChargePlugin, обратитесь в техническую поддержку.", "AutoAddingServiceChargePlugin");
            PluginContext.Shutdown();
        }
    }

    /// <summary>
    /// The checks run in order and stop at the first failure, because NotifyAndThrow always throws.
    /// Empty GUIDs are rejected before any product lookup is tried. The percentage must lie in the
    /// range (0, 100]: a value of 0 is rejected, while 100 is accepted.
    /// </summary>
    private void ValidatePluginConfiguration()
    {
        PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.IikoUserPin);

        if (Properties.Settings.Default.ServiceFeeProductId == Guid.Empty)
        {
            NotifyAndThrow("Неверный GUID для блюда сервисного сбора. Проверьте конфигурационный файл.", "ServiceFeeId is invalid. Check configuration file.");
        }

        if (Properties.Settings.Default.TriggerProductId == Guid.Empty)
        {
            NotifyAndThrow("Неверный GUID для триггерного блюда. Проверьте конфигурационный файл.", "TriggerDishId is invalid. Check configuration file.");
        }

        if (PluginContext.Operations.TryGetProductById(Properties.Settings.Default.ServiceFeeProductId) is null)
        {
            NotifyAndThrow($"Продукт сервисного сбора с ID {Properties.Settings.Default.ServiceFeeProductId} не найден.", $"Service fee product with ID {Properties.Settings.Default.ServiceFeeProductId} not found.");
        }

        if (PluginContext.Operations.TryGetProductById(Properties.Settings.Default.TriggerProductId) is null)
        {
            NotifyAndThrow($"Триггерное блюдо с ID {Properties.Settings.Default.TriggerProductId} не найдено.", $"Trigger product with ID {Properties.Settings.Default.TriggerProductId} not found.");
        }

        if (Properties.Settings.Default.ServiceChargePercent <= 0 || Properties.Settings.Default.ServiceChargePercent > 100)
        {
            NotifyAndThrow("Процент сервисного сбора должен быть в диапазоне от 0 до 100. Проверьте конфигурацию.", "Service fee percentage must be between 0 and 100.");
        }
    }

    /// <summary>
    /// Shows the specific problem to the user, then throws. The constructor's catch logs the
    /// exception, adds a second, generic error message and shuts the plugin down.
    /// </summary>
    private void NotifyAndThrow(string uiMessage, string exceptionMessage)
    {
        PluginContext.Operations.AddErrorMessage(uiMessage, "AutoAddingServiceChargePlugin");
        throw new InvalidOperationException(exceptionMessage);
    }

    #endregion
    #region Public Methods

    private readonly CompositeDisposable _subscribers;

    public void Dispose()
    {
        // The null-conditional covers a constructor that threw before _subscribers was assigned.
        _subscribers?.Dispose();
    }

    #endregion
}
#endregion
