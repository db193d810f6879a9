/*
 * Starts the loyalty plugin inside the front application. The constructor checks the required
 * settings, creates the transport and POS clients and confirms the POS login. It then verifies
 * that the configured payment type and organization exist, keeping the results in public static
 * fields. Any failure along the way is logged, shown to the user and followed by
 * PluginContext.Shutdown, instead of leaving the constructor as an exception. Dispose releases
 * what was collected in the shared composite.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using Get.IikoTransportApiClient;
using Get.IikoTransportApiClient.DTOs.Request;
using Get.IikoTransportApiClient.DTOs.Exceptions;
using Microsoft.Win32;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace ObriRel.BizLoyalty
{
    [PluginLicenseModuleId(21016318)]
    public class BizLoyaltyPlugin : IFrontPlugin
    {
        public const string PluginName = "BizLoyalty";
        /// <summary>
        /// Because this is static, Dispose on any instance disposes every handler added here.
        /// </summary>
        private static readonly CompositeDisposable _subscribers = new CompositeDisposable();
        public static ApiClientService ApiClientService;
        public static POSApiClient POSApiClient;

        /// <summary>
        /// Non-null only once an enabled, visible payment type with the configured id is found.
        /// </summary>
        public static IPaymentType BizLoyaltyPaymentType;
        private static Guid PaymentId;
        /// <summary>
        /// How long notifications and error messages stay on screen; POSApiClient uses it too.
        /// </summary>
        public static TimeSpan timeOut = TimeSpan.FromSeconds(30);

        public BizLoyaltyPlugin()
        {
            try
            {
                // RequestTimeOut must be positive because both clients turn it into a timeout in
                // minutes.
                if (String.IsNullOrEmpty(Properties.Settings.Default.ApiKey)
                    || String.IsNullOrEmpty(Properties.Settings.Default.PosUrl)
                    || String.IsNullOrEmpty(Properties.Settings.Default.PosName)
                    || String.IsNullOrEmpty(Properties.Settings.Default.PosPassword)
                    || !int.TryParse(Properties.Settings.Default.RequestTimeOut.ToString(), out int _)
                    || Properties.Settings.Default.RequestTimeOut <= 0)
                {
                    PluginContext.Operations.AddErrorMessage("Неверныe настройки конфигурационного файла", PluginName);
                    throw new Exception("Incorrect configuration file settings");
                }

                //Инициируем обработчик ответов
                _subscribers.Add(new NotificationsHandler());

                //Создаем api клиент
                ApiClientService = new ApiClientService();
                POSApiClient = new POSApiClient();

                //Пингуем - аутентикация
                POSApiClient.PingForToken();

                if (Properties.Settings.Default.FullLogging)
                {
                    // Running before the payment checks means the log lists the usable ids even
                    // when the configured one is wrong. It throws when none exist, which also
                    // aborts startup.
                    PrintPaymentTypes();
                }

                //Получаем тип оплаты из настроек
                if (!Guid.TryParse(Properties.Settings.Default.PaymentId.ToString(), out PaymentId))
                {
                    PluginContext.Operations.AddErrorMessage("Неверный id типа оплаты. Проверьте конфигурационный файл.", PluginName);
                    throw new Exception("Invalid payment type id. Check the configuration file.");
                }

                BizLoyaltyPaymentType = PluginContext.Operations.GetPaymentTypes().FirstOrDefault(i => i.IsEnabled && !i.IsHidden && i.Id == PaymentId);

                if (BizLoyaltyPaymentType == null)
                {
                    PluginContext.Operations.AddErrorMessage("Неверный id типа оплаты. Проверьте конфигурационный файл.", PluginName);
                    throw new Exception("Invalid payment type id. Check the configuration file.");
                }

                // Blocks on the async call, and a failed request surfaces here as an exception.
                // Ids are compared as strings with Guid.ToString(), which gives the lowercase
                // hyphenated form, so an id returned in another format does not match.
                if (!ApiClientService.GetOrganizations().Result.Any(x => x.Id == ApiClientService.OrganizationId.ToString()))
                {
                    PluginContext.Operations.AddErrorMessage("Неверный id организации. Проверьте конфигурационный файл.", PluginName);
                    throw new Exception($"Cannot find organisation {ApiClientService.OrganizationId} for the configured apiKey");
                }

                PluginContext.Operations.AddNotificationMessage("BizLoyaltyPlugin плагин запущен", "BizLoyaltyPlugin", timeOut);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
                PluginContext.Operations.AddErrorMessage($"Не удалось запустить плагин {PluginName}, обратитесь в техническую поддержку.", PluginName, timeOut);
                PluginContext.Shutdown();
            }
        }

        public static void PrintPaymentTypes()
        {
            try
            {
                var paymentTypes = PluginContext.Operations.GetPaymentTypes().Where(i => i.IsEnabled && !i.IsHidden).ToList();

                string result = string.Empty;
                foreach (var paymentType in paymentTypes)
                {
                    result += $"Id:{paymentType.Id}, Name: '{paymentType.Name}'\n";
                }

                if (String.IsNullOrEmpty(result))
                    throw new PluginSettingsException("Error search payment types. Data not found.");

                // Remove drops the newline added after the last entry, so the logged block ends on
                // the final Name line.
                PluginContext.Log.Info("==================== Payment types ====================\n" + result.Remove(result.Length - 1));
                PluginContext.Log.Info("========================================================");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void Dispose()
        {
            _subscribers?.Dispose();
        }
    }
}
