/*
 * Starts and stops the front-end plugin that links orders to the external service. The constructor
 * first checks the remote API. It then subscribes to screen, card and order notifications
 * depending on whether this terminal is the main one, and on the main terminal it resolves the
 * four default payment types from configuration. After validating the remaining settings it
 * creates the database and, on the main terminal, starts a self-hosted HTTP server. Any exception
 * in this sequence is logged and shuts the plugin down, while every subscription and the server
 * are kept on a stack for Dispose to release.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using SymeVo.Plugin.Talbetia.ApiClient;
using SymeVo.Plugin.Talbetia.ApiClient.Models;
using SymeVo.Plugin.Talbetia.DAL;
using SymeVo.Plugin.Talbetia.Server;
using Microsoft.Owin.Hosting;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;

namespace SymeVo.Plugin.Talbetia
{
    [PluginLicenseModuleId(21016318)]
    public class TalbetiaPlugin : IFrontPlugin
    {
        public static string PluginName = "TalbetiaGroup";

        /// <summary>
        /// Public static state shared across the process. The database context is set only after
        /// all settings checks pass, and the payment types only on the main terminal, so they stay
        /// null otherwise.
        /// </summary>
        public static TalbetiaDbContext DbContext;
        public static IPaymentType DefaultCashPaymentType;
        public static IPaymentType DefaultNonCashPaymentType;
        public static IPaymentType DefaultPrepayPaymentType;
        public static IPaymentType DefaultOtherPaymentType;

        /// <summary>
        /// Created first in the constructor, before any settings are validated, because StartPlugin
        /// calls it.
        /// </summary>
        public static ApiClient.ApiClient ApiClient;

        public static Dictionary<Guid, IikoBarCreateOrderReq> OrderToIikoBarCreateOrderReq = new();

        /// <summary>
        /// Holds every disposable handed out during startup. Dispose walks it starting from the
        /// most recently pushed item, so the web server is released before the subscriptions.
        /// </summary>
        private readonly Stack<IDisposable> subs = new();

        public TalbetiaPlugin()
        {
            // Any exception thrown below lands in the catch that logs it and calls Shutdown. This
            // includes failures from StartPlugin, the payment-type checks and the server start.
            try
            {
                ApiClient = new();
                // Throws if the API reports an error, which aborts everything that follows.
                StartPlugin();

                // The payment type listing runs only on the main terminal with PrintInfo set, and
                // only after the API check succeeded.
                if (Properties.Config.Default.PrintInfo && Properties.Config.Default.IsMainTerminal)
                {
                    PrintPaymentTypes();
                }

                // Non-main terminals record scanned cards on orders and react to orders that are
                // deleted before payment.
                if (Properties.Config.Default.IsMainTerminal == false)
                {
                    // Сохранение карты как отсканированной в заказе при создании (скрин) 
                    subs.Push(PluginContext.Notifications.ScreenChanged.Subscribe(Observers.SaveCardChangeScreenSubscriber));

                    // Сохранение карты как отсканированной в заказе при редактировании/создании 
                    subs.Push(PluginContext.Notifications.OrderEditCardSlided.Subscribe(Observers.OnOrderEditCardSlided));

                    // Passes only orders that reached Deleted with no payments attached. A deleted
                    // order with any payment is ignored.
                    subs.Push(PluginContext.Notifications.OrderChanged.Where(
                        o =>
                        {
                            IOrder order = o.Entity;
                            if (order.Status == OrderStatus.Deleted && order.Payments.Count == 0)
                            {
                                return true;
                            }

                            return false;
                        })
                        .Subscribe(Observers.OnOrderDeletedWithoutPaynemt));
                }

                // Registered on every terminal, but only order-edit screens reach the observer.
                subs.Push(PluginContext.Notifications.ScreenChanged.Where(s => s is IOrderEditScreen)
                    .Subscribe(Observers.CardNotScannedObserverChangeScreenSubscriber));

                if (Properties.Config.Default.IsMainTerminal)
                {
                    // ОБРАБОТКА эвентов только для ГПЧ
                    // 2.Реализуем подписку при успешном закрытии
                    subs.Push(PluginContext.Notifications.OrderChanged.Where(
                        o =>
                        {
                            IOrder order = o.Entity;
                            if (order.Status == OrderStatus.Closed && order.Payments.Count == 1)
                            {
                                return true;
                            }

                            return false;
                        }).Subscribe(Observers.OnOrderClosedWithPaynemt));
                }

                // Each default payment type is resolved the same way: the config value must parse
                // as a Guid and must match an existing payment type. Otherwise an error message is
                // shown and an exception is thrown, which the outer catch turns into a shutdown.
                // The first failing type stops the checks for the rest.
                if (Properties.Config.Default.IsMainTerminal)
                {
                    if (Guid.TryParse(Properties.Config.Default.DefaultCashPaymentTypeId, out var cashId))
                    {
                        DefaultCashPaymentType = PluginContext.Operations.TryGetPaymentTypeById(cashId);
                        if (DefaultCashPaymentType is null)
                        {
                            PluginContext.Operations.AddErrorMessage(
                                "SymeVo.Plugin.Talbetia: Не удается найти наличный тип оплат с идентификатором из конфиг файла",
                                "SymeVo.Plugin.Talbetia");

                            throw new Exception("Can not get cash payment type with id " +
                                                Properties.Config.Default.DefaultCashPaymentTypeId);
                        }
                    }
                    else
                    {
                        PluginContext.Operations.AddErrorMessage(
                            "SymeVo.Plugin.Talbetia: Проверьте корректность идентификатора наличного типа оплат для закрытия заказа",
                            "SymeVo.Plugin.Talbetia");
                        throw new Exception("Can not parse cash payment type id from value " +
                                            Properties.Config.Default.DefaultCashPaymentTypeId);
                    }

                    if (Guid.TryParse(Properties.Config.Default.DefaultNonCashPaymentTypeId, out var noncashId))
                    {
                        DefaultNonCashPaymentType = PluginContext.Operations.TryGetPaymentTypeById(noncashId);
                        if (DefaultNonCashPaymentType is null)
                        {
                            PluginContext.Operations.AddErrorMessage(
                                "SymeVo.Plugin.Talbetia: Не удается найти безналичный тип оплат с идентификатором из конфиг файла",
                                "SymeVo.Plugin.Talbetia");

                            throw new Exception("Can not get noncash payment type with id " +
                                                Properties.Config.Default.DefaultNonCashPaymentTypeId);
                        }
                    }
                    else
                    {
                        PluginContext.Operations.AddErrorMessage(
                            "SymeVo.Plugin.Talbetia: Проверьте корректность идентификатора безналичного типа оплат для закрытия заказа",
                            "SymeVo.Plugin.Talbetia");
                        throw new Exception("Can not parse noncash payment type id from value " +
                                            Properties.Config.Default.DefaultNonCashPaymentTypeId);
                    }

                    if (Guid.TryParse(Properties.Config.Default.DefaultPrepayPaymentTypeId, out var prepayId))
                    {
                        DefaultPrepayPaymentType = PluginContext.Operations.TryGetPaymentTypeById(prepayId);
                        if (DefaultPrepayPaymentType is null)
                        {
                            PluginContext.Operations.AddErrorMessage(
                                "SymeVo.Plugin.Talbetia: Не удается найти тип оплат предоплаты с идентификатором из конфиг файла",
                                "SymeVo.Plugin.Talbetia");

                            throw new Exception("Can not get prepay payment type with id " +
                                                Properties.Config.Default.DefaultPrepayPaymentTypeId);
                        }
                    }
                    else
                    {
                        PluginContext.Operations.AddErrorMessage(
                            "SymeVo.Plugin.Talbetia: Проверьте корректность идентификатора типа оплат предоплаты для закрытия заказа",
                            "SymeVo.Plugin.Talbetia");
                        throw new Exception(
                            $"Can not parse prepay payment type id from value {Properties.Config.Default.DefaultPrepayPaymentTypeId}");
                    }

                    if (Guid.TryParse(Properties.Config.Default.DefaultOtherPaymentTypeId, out var otherId))
                    {
                        DefaultOtherPaymentType = PluginContext.Operations.TryGetPaymentTypeById(otherId);
                        if (DefaultOtherPaymentType is null)
                        {
                            PluginContext.Operations.AddErrorMessage(
                                "SymeVo.Plugin.Talbetia: Не удается найти иной тип оплат с идентификатором из конфиг файла",
                                "SymeVo.Plugin.Talbetia");

                            throw new Exception("Can not get other payment type with id " +
                                                Properties.Config.Default.DefaultOtherPaymentTypeId);
                        }
                    }
                    else
                    {
                        PluginContext.Operations.AddErrorMessage(
                            "SymeVo.Plugin.Talbetia: Проверьте корректность идентификатора иного типа оплат для закрытия заказа",
                            "SymeVo.Plugin.Talbetia");
                        throw new Exception("Can not parse other payment type id from value " +
                                            Properties.Config.Default.DefaultOtherPaymentTypeId);
                    }
                }

                // An empty or null value for any of these five settings shows an error and shuts
                // the plugin down. The return that follows keeps the database and server from
                // being set up.
                if (string.IsNullOrEmpty(Properties.Config.Default.Api1CUri) ||
                    string.IsNullOrEmpty(Properties.Config.Default.apikey) ||
                    string.IsNullOrEmpty(Properties.Config.Default.club_id) ||
                    string.IsNullOrEmpty(Properties.Config.Default.Username) ||
                    string.IsNullOrEmpty(Properties.Config.Default.Password))
                {
                    PluginContext.Operations.AddErrorMessage(
                        "SymeVo.Plugin.Talbetia: Проверьте корректность введенных настроек", "SymeVo.Plugin.Talbetia");
                    PluginContext.Log.Warn("Can not find settings in config file");
                    PluginContext.Shutdown();
                    return;
                }

                // Non-main terminals need a counterparty, the main terminal address and the
                // replacement pattern. If any is null, the constructor returns before the database
                // is created, and the subscriptions pushed above stay on the stack.
                if (Properties.Config.Default.IsMainTerminal == false)
                {
                    if (Properties.Config.Default.counterparty_id is null ||
                        Properties.Config.Default.MainTerminalUri is null ||
                        Properties.Config.Default.RegexToReplaceToEmptyString is null)
                    {
                        PluginContext.Operations.AddErrorMessage(
                            "SymeVo.Plugin.Talbetia: Проверьте корректность введенных настроек", "SymeVo.Plugin.Talbetia");
                        PluginContext.Log.Warn("Can not find settings in config file");
                        return;
                    }
                }

                if (Properties.Config.Default.IsMainTerminal)
                {
                    // The main terminal needs a port for its HTTP server.
                    if (Properties.Config.Default.SelfHostedServerPort is null)
                    {
                        PluginContext.Operations.AddErrorMessage(
                            "SymeVo.Plugin.Talbetia: Проверьте корректность введенных настроек", "SymeVo.Plugin.Talbetia");
                        PluginContext.Log.Warn("Can not find settings in config file");
                        return;
                    }
                }

                DbContext = new TalbetiaDbContext();
                // EnsureCreated creates the database and its schema when they do not exist yet,
                // and leaves an existing database untouched.
                DbContext.Database.EnsureCreated();

                if (Properties.Config.Default.IsMainTerminal)
                {
                    subs.Push(WebApp.Start<Startup>("http://*:" + Properties.Config.Default.SelfHostedServerPort + "/"));
                    PluginContext.Log.Info("Server initialized");
                }

                PluginContext.Operations.AddNotificationMessage(
                    "SymeVo.Plugin.Talbetia: Плагин успешно запущен!", "SymeVo.Plugin.Talbetia");
            }
            catch (Exception e)
            {
                // The full exception text, including the stack trace, goes to the log.
                PluginContext.Log.Error($"{e}");
                // A startup failure whose message contains this text is reported to the user as a
                // wrong port setting. Other failures get no extra message here.
                if (e.Message.Contains("Адресат вызова создал исключение"))
                {
                    PluginContext.Operations.AddErrorMessage(
                        "SymeVo.Plugin.Talbetia: Ошибка запуска плагина. Порт задан неверно", "SymeVo.Plugin.Talbetia");
                }

                // Reached for every startup exception, whether it came from the API check, the
                // payment types or the server start.
                PluginContext.Shutdown();
            }
        }

        private void StartPlugin()
        {
            // Blocks on the asynchronous check until it completes. A null response or an empty
            // Error passes. A non-empty Error shows ErrorMessage, logs it and throws, using an
            // empty text when ErrorMessage is null.
            var resp = ApiClient.CheckApi().Result;
            if (string.IsNullOrEmpty(resp?.Error) == false)
            {
                PluginContext.Operations.AddErrorMessage(resp.ErrorMessage, "TalbetiaPlugin");
                PluginContext.Log.Error(resp.ErrorMessage);
                throw new Exception(resp.ErrorMessage ?? "");
            }
        }

        private void PrintPaymentTypes()
        {
            // Logs each payment type's id, name and whether it can be processed externally, so the
            // ids needed for the configuration appear in the log.
            var item = PluginContext.Operations.GetPaymentTypes();

            PluginContext.Log.Info("PaymentTypes:");
            foreach (var itemPaymentType in item)
            {
                PluginContext.Log.Info($"{itemPaymentType.Id} {itemPaymentType.Name} " +
                                       $"can be external processed: {itemPaymentType.CanBeExternalProcessed}");
            }
        }

        /// <summary>
        /// Releases the stacked subscriptions and the server. Any exception is logged rather than
        /// thrown, and an exception from one item stops the loop for the items after it.
        /// </summary>
        public void Dispose()
        {
            try
            {
                foreach (IDisposable sub in subs)
                {
                    sub.Dispose();
                }

                PluginContext.Log.Info("Disposed successfully!");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Plugin disposing error \n{e}");
            }
        }
    }
}
