/*
 * Runs a point-of-sale plugin that ties orders to a loyalty card service, keeping unsent
 * operations and card data in a local database and a discount map in a JSON file beside the
 * assembly. The constructor loads or creates that map, subscribes to front notifications, and on
 * the main terminal also watches order changes and starts an HTTP listener. When a guest is
 * removed from an order, its loyalty data and discounts are cleared; on close, an operation is
 * sent or cached for resending. An offline flag shared with the API client steers that choice, and
 * Dispose tears down the database and every subscription.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Get.Common.Cache;
using SymeVo.QualityMark.QualityMark;
using SymeVo.QualityMark.QualityMark.Models;
using SymeVo.QualityMark.Properties;
using SymeVo.QualityMark.WaiterApi;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using static SymeVo.QualityMark.QualityMark.QMApiClient;

namespace SymeVo.QualityMark
{
    [PluginLicenseModuleId(21016318)]
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public sealed class QualityMarkPlugin : IFrontPlugin
    {
        /// <summary>
        /// Static initializers run before the constructor, so the database file in the plugin's
        /// data storage directory and both collections exist before any handler can touch them.
        /// </summary>
        public static DataBase Db= new DataBase(Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "QualityMarkCache.db"), null);
        /// <summary>
        /// Unsent operations are keyed by their LocalId when added, and the deletion handler
        /// removes entries by order Id.
        /// </summary>
        public static LiteDatabaseCollection<Guid, QmOperation> NotSentEntitiesCache =
            Db.CreateNewCollection<Guid, QmOperation>("NotSendedOperations");
        public static LiteDatabaseCollection<int, QmCardInfo> CardsCache = Db.CreateNewCollection<int, QmCardInfo>("CardsInfo");
        public static Dictionary<int, Guid> Discounts = new Dictionary<int, Guid>();
        /// <summary>
        /// Evaluated once when the type is initialized; it decides whether the order handlers and
        /// the listener are set up at all.
        /// </summary>
        public static bool IsMainTerminal = PluginContext.Operations.GetHostTerminalsGroup().MainTerminal.Id ==
                                     PluginContext.Operations.GetHostTerminal().Id;
        /// <summary>
        /// Strips the assembly file name from its full path, leaving the folder with its trailing
        /// separator, so the config file name can be appended directly.
        /// </summary>
        private static string _localPath = Assembly.GetExecutingAssembly().Location.Replace("SymeVo.QualityMark.dll", "");
        public const string NotificationsSender = "Quality Mark";
        private static string _discountsConfigFullName = _localPath + "discountsConfig.json";
        private IDisposable _server;
        /// <summary>
        /// Shared with static code: OrderClosed reads and sets it, and CheckToSetOnlineMode reports
        /// it.
        /// </summary>
        public static bool IsOffline = false;
        public static bool IsFirstStart = true;
        private readonly CompositeDisposable _subscriptions;

        public   QualityMarkPlugin()
        {

            // Attached first so that failures during the rest of construction, or in background
            // tasks later, still reach the log.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            PluginContext.Log.Info("Discounts config full file name: "+ _discountsConfigFullName);

            // An existing config file replaces the map wholesale; a malformed file throws here and
            // stops construction.
            if (File.Exists(_discountsConfigFullName))
            {
                Discounts = JsonConvert.DeserializeObject<Dictionary<int, Guid>>(File.ReadAllText(_discountsConfigFullName));
            }
            else
            {
                Discounts = new Dictionary<int, Guid>();
                // Builds keys 5, 10, … 100, which is 20 entries, each mapped to Guid.Empty, and
                // writes them out so the next start reads the file instead.
                for (int i = 5; i <= 100; i += 5)
                {
                    Discounts.Add(i, Guid.Empty);
                }

                File.WriteAllText(_discountsConfigFullName, JsonConvert.SerializeObject(Discounts, Formatting.Indented));
            }
            PluginContext.Log.Info("Discounts from config:\n " + JsonConvert.SerializeObject(Discounts, Formatting.Indented));

            // вывод в лог списка скидок для сравнения
            string discounts = "All discounts ftom iiko:";
            var discountTypes = PluginContext.Operations.GetDiscountTypes();
            // Each discount type whose Id appears among the config values is prefixed with a USED
            // marker, making mismatches easy to spot in the log.
            foreach (var item in discountTypes)
            {
                discounts += "\n" + (Discounts.Values.Contains(item.Id)? "!!! USED !!! -- " : "") + $"{item.Id} - {item.Name}";
            }
            PluginContext.Log.Info(discounts);


            // Card swipes and session opening are handled on every terminal; order tracking below
            // only on the main one.
            _subscriptions = new CompositeDisposable
            {
                PluginContext.Notifications.CafeSessionOpening.Subscribe(CafeSessionOpening),
                PluginContext.Notifications.OrderEditCardSlided.Subscribe(OrderEditCardSlided)
            };
            if (IsMainTerminal)
            {
                // Three separate subscriptions on the same stream: every change, closed orders
                // only, and deleted orders only, so a closed order reaches both OrderChanged and
                // OrderClosed.
                _subscriptions.Add(PluginContext.Notifications.OrderChanged.Select(e => e.Entity).Subscribe(OrderChanged));
                _subscriptions.Add(PluginContext.Notifications.OrderChanged.Select(e => e.Entity)
                    .Where(x => x.Status == OrderStatus.Closed).Subscribe(OrderClosed));
                // A deleted order drops any cached unsent entry whose key equals the order's Id.
                _subscriptions.Add(PluginContext.Notifications.OrderChanged.Select(e => e.Entity)
                    .Where(x => x.Status == OrderStatus.Deleted).Subscribe(x => NotSentEntitiesCache.Remove(x.Id)));
                try
                {
                    // The wildcard host binds the configured port on all addresses; the server
                    // handle joins the subscriptions so disposing them stops it.
                    string url = $"http://*:{Settings.Default.ControllerPort}/";
                    _server = WebApp.Start<IikoWaiterWebServer>(url);
                    _subscriptions.Add(_server);
                    PluginContext.Log.InfoFormat("Port listener started successfully on {0}", url);
                }
                catch (Exception e)
                {
                    // Failure is reported to the user and logged but not rethrown, so the plugin
                    // keeps working without the listener.
                    PluginContext.Operations.AddErrorMessage(
                    "Не удалось запустить интеграции с iikoWaiter\nРабота с системой лояльности будет возможна только с iikoFront",
                    NotificationsSender);
                    PluginContext.Log.Error(
                        $"Failed to start iikoWaiter webserver. Work with the loyalty system will be possible only with iikoFront\n{e}");
                }
            }
            else
            {
                PluginContext.Log.InfoFormat($"Port listener is not running - the terminal is not the main.");
            }

            // Timers must be disposable to join the composite, and it is disposed together with
            // the other subscriptions.
            _subscriptions.Add(new Timers());

            PluginContext.Operations.AddNotificationMessage("Плагин \"Знак качества\" успешно запущен.",
                NotificationsSender);
        }


        /// <summary>
        /// Runs for every order change on the main terminal and clears loyalty data when the linked
        /// guest is no longer on the order.
        /// </summary>
        private void OrderChanged(IOrder order)
        {
            try
            {
                // Waits 3 seconds, then reloads the order, so the checks use its current state; a
                // vanished order ends the handler.
                Thread.Sleep(3000);
                order = PluginContext.Operations.TryGetOrderById(order.Id);
                if (order == null)
                    return;
                var qmData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, NotificationsSender);
                // Acts only when card data is stored under the NotificationsSender key and no
                // check-in is in progress in the helper.
                if (!QualityMarkHelper.IsCheckingIn && !String.IsNullOrEmpty(qmData))
                {
                    string clientId = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Quality MarkClient");
                    order = PluginContext.Operations.GetOrderById(order.Id);
                    // The stored client id is compared against each customer Id's string form; no
                    // customers, or none matching, means the guest was removed.
                    if (order.CustomerIds==null || order.CustomerIds.Count<1 || ! order.CustomerIds.Any(x => x.ToString() == clientId))
                    {
                        var qmCardInfo = JsonConvert.DeserializeObject<QmCardInfo>(qmData);
                        PluginContext.Log.Info(
                            $"QM guest {qmCardInfo.ClientFullName} was removed from order {order.Number} by user. Deleting discounts and extData.");
                        string errorString;
                        // The error text from the checkout is not inspected; the log line follows
                        // regardless.
                        QualityMarkHelper.TryCheckOut(order.Id, out errorString, null, false, false);
                        PluginContext.Log.Info($"ExtDate and discounts was deleted from order {order.Number}");
                    }
                }

              
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }
        /// <summary>
        /// Reports the current IsOffline value; in offline mode the message differs depending on
        /// whether any cards are cached locally.
        /// </summary>
        public static void CheckToSetOnlineMode()
        {
            if (!IsOffline)
            {
                PluginContext.Log.Info($"=== Online mode enabled ===");
                PluginContext.Operations.AddNotificationMessage("QualityMark: Online-режим", NotificationsSender);
            }
            else
            {
                PluginContext.Log.Warn($"=== Offline mode enabled ===");
                if (CardsCache.Count == 0)
                {
                    PluginContext.Operations.AddErrorMessage("QualityMark: Перешел в Offline-режим, в базе отсутствуют карты гостей. Проверьте подключение к интернету.", NotificationsSender);
                }
                else
                {
                    PluginContext.Operations.AddErrorMessage("QualityMark: Перешел в Offline-режим, данные по транзакциям будут доступны после восстановления связи с сервером.", NotificationsSender);
                }
            }
        }

        /// <summary>
        /// Sends a closed order's loyalty operation, or caches it for resending when offline or
        /// when sending fails.
        /// </summary>
        private void OrderClosed(IOrder order)
        {
            QmOperation operation = null;
            try
            {
                // Waits 10 seconds, reloads, and re-checks the status, since the order may have
                // been reopened or removed meanwhile.
                Thread.Sleep(10000);
                order = PluginContext.Operations.TryGetOrderById(order.Id);
                if (order == null)
                    return;
                if (order.Status != OrderStatus.Closed)
                {
                    PluginContext.Log.Info(
                        $"Operation by order #{order.Number} not sended to QM. Order status({order.Status}) is not equal {OrderStatus.Closed}");
                    return;
                }

                var qmCardInfo = QualityMarkHelper.GetCardInfoFromOrder(order);


                // Needs both stored card info and at least one customer; the else branch logs
                // which of the conditions failed.
                if (qmCardInfo != null && order.CustomerIds != null && order.CustomerIds.Count > 0)
                {
                    // A lazy query: each later use, including the log join, calls GetClientById
                    // again for every customer Id.
                    var cl = order.CustomerIds.Select(x => PluginContext.Operations.GetClientById(x));
                    if (cl.Any(x => x.CardNumber == qmCardInfo.CardNumber) == false)
                    {

                        PluginContext.Log.Info(
                            $"Operation by order #{order.Number} not sended to QM. Customers cards ({string.Join("; ", cl.Select(x=>x.CardNumber))}) from order not equal {qmCardInfo.CardNumber}");
                        return;
                    }
                    PluginContext.Log.Info($"Send operation by order #{order.Number}");
                    operation = new QmOperation(order, qmCardInfo);

                    // When already offline, SendAlive is called first, yet the flag is read again
                    // right after, so the branch follows whatever value it has by then.
                    if(IsOffline)
                        SendAlive();

                    if (IsOffline)
                    {
                        NotSentEntitiesCache.AddOrUpdate(operation.LocalId, operation);
                        PluginContext.Log.Info(
                            $"Operation by order #{order.Number} not sended to QM. Offline mode enabled.");

                    }
                    else
                    {
                        // A false result caches the operation, calls SendAlive, and picks the log
                        // message from the flag as it stands afterwards.
                        if (SendOperation(operation) == false)
                        {
                            NotSentEntitiesCache.AddOrUpdate(operation.LocalId, operation);
                            SendAlive();
                            if(IsOffline)
                                PluginContext.Log.Info(
                                $"Operation by order #{order.Number} not sended to QM. Offline mode enabled.");
                            else
                                PluginContext.Log.Info(
                                    $"An unexpected error occurred. Operation by order #{order.Number} not sended to QM.");
                        }
                    }
                }
                else
                {
                    PluginContext.Log.Info(
                        $"Operation by order #{order.Number} not sended to QM. {(qmCardInfo == null ? "Cannot finde order ext data" : (order.CustomerIds == null ? "Customer Ids equal null" : "Customer Ids count == 0"))}");
                }

            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
                // Offline is set only when the API client's last error equals that exact text; any
                // other error clears the flag.
                IsOffline = !string.IsNullOrEmpty(LastApiRequestError) && (LastApiRequestError == "Удаленный сервер недоступен");
                if (IsOffline && operation != null)
                {
                    PluginContext.Log.Warn($"=== Offline mode enabled ===");
                    PluginContext.Log.Info(
                        $"Added operation to resend list.");
                    NotSentEntitiesCache.AddOrUpdate(operation.LocalId, operation);
                    PluginContext.Operations.AddErrorMessage("QualityMark: Перешел в Offline-режим, данные по транзакциям будут доступны после восстановления связи с сервером.", NotificationsSender);
                }
                else
                {
                    PluginContext.Operations.AddErrorMessage($"Ошибка в момент отправки транзакции: {e.Message}", NotificationsSender);
                }
            }
          
        }


        /// <summary>
        /// Returns the helper's check-in result for the swiped track 2 data; any exception is
        /// logged and yields false.
        /// </summary>
        private bool OrderEditCardSlided((CardInputDialogResult cardInputDialogResult, IOrder order, IOperationService operationService, IViewManager viewManager) arg)
        {
            try
            {
                PluginContext.Log.Info($"Card slided in order #{arg.order.Number} ({JsonConvert.SerializeObject(arg.cardInputDialogResult)})");
                return QualityMarkHelper.TryCheckin(arg.order, arg.operationService, arg.viewManager, arg.cardInputDialogResult.Track2);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
            return false;
        }

        /// <summary>
        /// Requests a token from the API client when a cafe session opens; errors are logged and
        /// not propagated to the front.
        /// </summary>
        private void CafeSessionOpening((IReceiptPrinter receiptPrinter, IViewManager viewManager) obj)
        {
            try
            {
                GetToken();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }

        /// <summary>
        /// CompositeDisposable clears itself on Dispose, so the loop ends after the first pass in
        /// which that call succeeds; exceptions are swallowed and the pass repeats.
        /// </summary>
        public void Dispose()
        {
            while (_subscriptions.Any())
            {
                try
                {
                    Db.Dispose();
                    _subscriptions.Dispose();
                }
                catch
                {
                    // ignored
                }
            }
           
        }

        /// <summary>
        /// Both global handlers only log, so the exception itself is left as it was.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            PluginContext.Log.Error(@"Unobserver exception in task scheduler", e.Exception);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            PluginContext.Log.Error(@"Unhandled exception in app domain", (Exception)e.ExceptionObject);
        }
    }
}
