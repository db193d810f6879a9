/*
 * Keeps the kiosk side in step with iikoFront: it tracks whether the cafe session is open, opens
 * and closes it at configured times or in reaction to front notifications, pushes stop-list
 * changes to connected clients, and reloads the menu when relevant products or groups change. The
 * constructor chooses a mix of per-minute schedule checks and notification subscriptions from
 * which of the two configured times are non-zero, and stacks every subscription and timer for
 * Dispose. Opening runs through a one-second polling timer that waits until the front reports all
 * cafe sessions open before OpenKiosksCafeSessions runs. The session state, both timers and the
 * last stop-list snapshot are static, so every instance shares them; the state is also written to
 * a cache file after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.Remoting;
using System.Threading;
using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using Get.KioskData.Enums;
using ObriRel.Front.Kiosk.Attributes;
using ObriRel.Front.Kiosk.DTOs.Menu;
using ObriRel.Front.Kiosk.Extensions;
using ObriRel.Front.Kiosk.Interfaces;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Services.Server;
using ObriRel.Front.Kiosk.Transport.Models;
using ObriRel.Front.Kiosk.Transport.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.UI;

namespace ObriRel.Front.Kiosk.iiko
{
    /// <summary>
    /// Наблюдатель за событиями iiko
    /// </summary>
    internal sealed class MenuChangeNotifier : IDisposable
    {
        #region Properties

        /// <summary>
        /// This comparer check equallity by product and size
        /// </summary>
        private static readonly IEqualityComparer<KeyValuePair<ProductAndSize, decimal>> _remainingsComparer = new ProductsComparer();

        /// <summary>
        /// Last stop-list snapshot that ProductsRemainingAmountsChanged diffs against and then
        /// replaces. It starts empty, so the first change event reports every stop-list entry as
        /// added.
        /// </summary>
        public static Dictionary<ProductAndSize, decimal> OldRemainingAmounts = new();

        /// <summary>
        /// A zero close or open time turns off that half of the schedule; the constructor and
        /// CheckSessions both test for TimeSpan.Zero.
        /// </summary>
        private readonly TimeSpan _closeCafeSessionTime = FenvoDexPlugin.GlobalSettings.Get(s => s.CloseCafeSessionTime);
        private readonly TimeSpan _openCafeSessionTime = FenvoDexPlugin.GlobalSettings.Get(s => s.OpenCafeSessionTime);
        /// <summary>
        /// Every subscription and timer is pushed here; Dispose pops them, so they are released in
        /// reverse order of creation.
        /// </summary>
        private readonly Stack<IDisposable> _subscriptions = new();
        /// <summary>
        /// Threshold from StopListAmount: a product stays for sale only while its remaining amount
        /// is strictly greater than this value.
        /// </summary>
        private readonly int _allowedAmount = FenvoDexPlugin.GlobalSettings.Get(s => s.StopListAmount);
        private readonly IOrdersWithPaymentErrors _ordersWithPaymentErrorsService = DependencyInjectionContainer.ResolveService<IOrdersWithPaymentErrors>();

        /// <summary>
        /// File name that ChangeCafeSessionState writes to and CheckAndSetCafeSessionState reads
        /// from, so the state survives a restart.
        /// </summary>
        private const string CafeSessionCacheName = "CafeSessionCache";
        /// <summary>
        /// Only ChangeCafeSessionState sets this, so every change is logged and persisted.
        /// CloseKiosksCafeSessions and CheckIsNeedOpenSessionLate read it to skip work that is
        /// already done.
        /// </summary>
        public static CafeSessionState CafeSessionState { get; private set; }
        /// <summary>
        /// Polling timer that CafeSessionOpening starts with a one-second period and
        /// CheckSessionsIsOpened stops once the front reports all sessions open. Every constructor
        /// branch creates it in a stopped state.
        /// </summary>
        private static Timer? _openSessionTimer;
        /// <summary>
        /// Fires every minute to compare the clock with the configured times; it is created only
        /// when at least one of them is non-zero and stays unset otherwise.
        /// </summary>
        private static Timer? _checkSessionTimer;

        public static void ChangeCafeSessionState(CafeSessionState cafeSessionState, string source)
        {
            CafeSessionState = cafeSessionState;
            PluginContext.Log.Info($"{nameof(CafeSessionState)} changed to {cafeSessionState} from {source}");
            // Writes the new state to the cache file on each change, so
            // CheckAndSetCafeSessionState can reload the last known value later.
            DebugHelper.DumpToFile(CafeSessionCacheName, Newtonsoft.Json.JsonConvert.SerializeObject(CafeSessionState));
        }

        /// <summary>
        /// Restores the state from the cache file and, when that yields Unknown, falls back to what
        /// the front SDK reports at this moment.
        /// </summary>
        private void CheckAndSetCafeSessionState()
        {
            var cafeState = DebugHelper.LoadFromFile<CafeSessionState>(CafeSessionCacheName);

            PluginContext.Log.Info($"Cafe session state is {Enum.GetName(typeof(CafeSessionState), cafeState)}");

            if (cafeState == CafeSessionState.Unknown)
            {
                var isCafeSessionOpen = PluginContext.Operations.IsAllCafeSessionsOpen();

                PluginContext.Log.Info($"Trying to set cafe session state, cafe session open in sdk: {isCafeSessionOpen}");
                
                cafeState = isCafeSessionOpen ?  CafeSessionState.Open : CafeSessionState.Closed;
            }

            // Goes through ChangeCafeSessionState even when the loaded value is unchanged, so the
            // start-up state is always logged and written back.
            ChangeCafeSessionState(cafeState, nameof(CheckAndSetCafeSessionState));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Реакция на изменение остатков товаров
        /// </summary>
        /// <param name="obj"></param>
        private void ProductsRemainingAmountsChanged(VoidValue obj)
        {
            PluginContext.Log.Info("Products Remaining Amounts Changed in iikoFront");

            // The result maps each product and size on the stop list to its remaining amount.
            var remainingAmounts = PluginContext.Operations.GetStopListProductsRemainingAmounts();

            // The comparer matches entries by key only. Intersect keeps entries from
            // remainingAmounts, so x.Value is the new amount and the indexer gives the old one;
            // for example 5 before and 2 now makes a changed entry, while 5 and 5 does not.
            var changes = new
            {
                AddedProducts = remainingAmounts
                    .Except(OldRemainingAmounts, _remainingsComparer)
                    .ToArray(),
                ChangedProducts = remainingAmounts
                    .Intersect(OldRemainingAmounts, _remainingsComparer)
                    .Where(x => x.Value - OldRemainingAmounts[x.Key] != decimal.Zero)
                    .Select(x => x.Key).ToArray(),
                DeletedProducts = OldRemainingAmounts
                    .Except(remainingAmounts, _remainingsComparer)
                    .ToArray()
            };

            // The snapshot is swapped before the loops, yet the loops read only changes and the
            // local remainingAmounts, so they see the new amounts.
            OldRemainingAmounts = remainingAmounts;

            //WebSockets
            var stockProducts = new List<StockProductShort?>();
            // The cached menu is matched by product id only, so several sizes of one product each
            // update the same menu item and each add their own entry with that id.
            if (changes.AddedProducts.Length != 0)
            {
                foreach (var productAndSize in changes.AddedProducts)
                {
                    var menuProduct =
                        MenuLoader.CachedMenu.Products.FirstOrDefault(x => x.Id == productAndSize.Key.Product.Id);
                    // With a threshold of 0, an amount of 0 blocks sale and an amount of 3 allows
                    // it.
                    var isAllowedForSale = productAndSize.Value > _allowedAmount;
                    if (menuProduct != null){
                        menuProduct.AllowedForSale = isAllowedForSale;
                    }
                    stockProducts.Add(new StockProductShort(){ Id = productAndSize.Key.Product.Id, AllowedForSale = isAllowedForSale});
                }
            }
            if (changes.ChangedProducts.Length != 0)
            {
                foreach (var productAndSize in changes.ChangedProducts)
                {
                    var menuProduct =
                        MenuLoader.CachedMenu.Products.FirstOrDefault(x => x.Id == productAndSize.Product.Id);
                    // ChangedProducts holds keys only, so the new amount is read back from
                    // remainingAmounts.
                    var isAllowedForSale = remainingAmounts[productAndSize] > _allowedAmount;
                    if (menuProduct != null){
                        menuProduct.AllowedForSale = isAllowedForSale;
                    }
                    stockProducts.Add(new StockProductShort(){ Id = productAndSize.Product.Id, AllowedForSale = isAllowedForSale});
                }
            }
            // A product that has left the stop list no longer has a limit, so it is marked as
            // allowed for sale with no threshold check.
            if (changes.DeletedProducts.Length != 0)
            {
                foreach (var productAndSize in changes.DeletedProducts)
                {
                    var menuProduct =
                        MenuLoader.CachedMenu.Products.FirstOrDefault(x => x.Id == productAndSize.Key.Product.Id);
                    if (menuProduct != null){
                        menuProduct.AllowedForSale = true;
                    }
                    stockProducts.Add(new StockProductShort(){ Id = productAndSize.Key.Product.Id, AllowedForSale = true});
                }
            }
            PluginContext.Log.Info("stockProducts - " + Newtonsoft.Json.JsonConvert.SerializeObject(stockProducts));
            // Clients are told only when at least one entry was added, changed or removed.
            if (stockProducts.Any())
            {
                FenvoDexPlugin.WebSocketConnectionManager.NotifyClients("RemainingAmountsChanged", stockProducts);
            }
        }

        /// <summary>
        /// Wires the notifications and timers for the configured schedule, then settles the
        /// start-up state. _openSessionTimer must exist before CheckIsNeedOpenSessionLate runs,
        /// because that path calls Change on it.
        /// </summary>
        public MenuChangeNotifier()
        {
            PluginContext.Log.Info($"CloseCafeSessionTime [{_closeCafeSessionTime}] and OpenCafeSessionTime [{_openCafeSessionTime}]");

            var areCloseTimeZero = _closeCafeSessionTime.Equals(TimeSpan.Zero);
            var areOpenTimeZero = _openCafeSessionTime.Equals(TimeSpan.Zero);

            // With an open time configured, a front opening notification goes through
            // CheckIsNeedOpenSessionLate, which compares the clock with the open and close window,
            // instead of starting the polling timer at once.
            if (!areCloseTimeZero && !areOpenTimeZero)
            {
                PluginContext.Log.Info($"Kiosks cafe sessions will be reopened according on a timer");

                _checkSessionTimer = new Timer(CheckSessions, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));

                _openSessionTimer = new Timer(state =>
                {
                    CheckSessionsIsOpened();
                }, null, Timeout.Infinite, Timeout.Infinite);

                _subscriptions.Push(PluginContext.Notifications.CafeSessionOpening
                    .Subscribe(_ => { CheckIsNeedOpenSessionLate(); }));
            }
            else if (!areCloseTimeZero)
            {
                PluginContext.Log.Info("Kiosks cafe sessions will be closed according on a timer and opened according to the subscription");

                // Timer built from the callback alone is created stopped; it runs only after
                // CafeSessionOpening calls Change on it.
                _openSessionTimer = new Timer(state =>
                {
                    CheckSessionsIsOpened();
                });

                _checkSessionTimer = new Timer(CheckSessions, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));

                _subscriptions.Push(PluginContext.Notifications.CafeSessionOpening.Subscribe(CafeSessionOpening));
            }
            else if (!areOpenTimeZero)
            {
                PluginContext.Log.Info("Kiosks cafe sessions will be opened according on a timer and closed according to the subscription");

                _checkSessionTimer = new Timer(CheckSessions, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));

                _openSessionTimer = new Timer(state =>
                {
                    CheckSessionsIsOpened();
                }, null, Timeout.Infinite, Timeout.Infinite);

                _subscriptions.Push(PluginContext.Notifications.CafeSessionOpening
                    .Subscribe(_ => { CheckIsNeedOpenSessionLate(); }));
            }
            else
            {
                PluginContext.Log.Info("Kiosks cafe sessions will be reopened according to the subscription");

                // With no times configured there is no per-minute check timer, so opening and
                // closing follow the front notifications only.
                _openSessionTimer = new Timer(state =>
                {
                    CheckSessionsIsOpened();
                });

                _subscriptions.Push(PluginContext.Notifications.CafeSessionOpening.Subscribe(CafeSessionOpening));
            }

            // In the last branch _checkSessionTimer can be null here; Dispose uses
            // null-conditional calls, so a null entry is harmless.
            _subscriptions.Push(_openSessionTimer);
            _subscriptions.Push(_checkSessionTimer);

            _subscriptions.Push(PluginContext.Notifications.CafeSessionClosing.Subscribe(CafeSessionClosing));

            // Stop-list tracking is subscribed only when ApplyStopList is on; otherwise
            // OldRemainingAmounts is never refreshed.
            if (FenvoDexPlugin.GlobalSettings.Get(s => s.ApplyStopList))
            {
                _subscriptions.Push(PluginContext.Notifications.StopListProductsRemainingAmountsChanged
                    .Subscribe(ProductsRemainingAmountsChanged));
            }

            // The state must be loaded before CheckIsNeedOpenSessionLate, which skips opening when
            // the state is already Open.
            CheckAndSetCafeSessionState();
            if (PluginContext.Operations.IsAllCafeSessionsOpen())
            {
                CheckIsNeedOpenSessionLate();
            }

            // Throttle passes an event on only after two minutes with no newer one, so a burst of
            // product edits triggers one menu reload with the last product.
            _subscriptions.Push(PluginContext.Notifications.ProductChanged.Throttle(TimeSpan.FromMinutes(2))
                .Subscribe(ProductChanged));
            _subscriptions.Push(PluginContext.Notifications.ProductGroupChanged.Throttle(TimeSpan.FromMinutes(2))
                .Subscribe(ProductGroupChanged));
        }

        /// <summary>
        /// Runs each minute from _checkSessionTimer and acts when the whole minute of the day
        /// equals a configured time. For example, a close time of 23:30 is minute 1410, so any tick
        /// between 23:30:00 and 23:30:59 closes the sessions.
        /// </summary>
        private void CheckSessions(object? state)
        {
            if (!_closeCafeSessionTime.Equals(TimeSpan.Zero))
            {
                var closeMinutes = (int)_closeCafeSessionTime.TotalMinutes;
                var currentMinutes = (int)DateTime.Now.TimeOfDay.TotalMinutes;

                // The minute-based match can fire twice if two ticks fall in the same minute;
                // CloseKiosksCafeSessions returns early once the state is Closed.
                if (closeMinutes.Equals(currentMinutes))
                {
                    CloseKiosksCafeSessions();
                }
            }

            if (!_openCafeSessionTime.Equals(TimeSpan.Zero))
            {
                var openMinutes = (int)_openCafeSessionTime.TotalMinutes;
                var currentMinutes = (int)DateTime.Now.TimeOfDay.TotalMinutes;

                if (openMinutes.Equals(currentMinutes))
                {
                    OpenKiosksCafeSessions();
                }
            }
        }

        /// <summary>
        /// Timer callback that runs once per second while polling; it stops the timer before
        /// opening, so OpenKiosksCafeSessions runs once per polling run.
        /// </summary>
        private static void CheckSessionsIsOpened()
        {
            if (PluginContext.Operations.IsAllCafeSessionsOpen())
            {
                _openSessionTimer.Change(Timeout.Infinite, Timeout.Infinite);

                OpenKiosksCafeSessions();
            }
        }

        /// <summary>
        /// Tells clients the session is opening and, in agent mode, opens the front cafe session
        /// itself. The state becomes Open only when that step succeeded or was not needed.
        /// </summary>
        private static void OpenKiosksCafeSessions()
        {
            FenvoDexPlugin.WebSocketConnectionManager.NotifyClients("CafeSessionChanged", new Dictionary<string, object>{
                { "state", "opening"}
            });

            // The five-second sleep blocks the calling timer thread before ReopenShift is sent.
            if (FenvoDexPlugin.GlobalSettings.Get(s => s.ReOpenShiftSignal))
            {
                Thread.Sleep(5000);
                FenvoDexPlugin.WebSocketConnectionManager.NotifyClients("ReopenShift", null);
            }

            // Stays true outside agent mode, where the front is not asked to open anything.
            var cafeSessionOpened = true;

            if (FenvoDexPlugin.GlobalSettings.Get(s => s.FrontIsAgentMode)) 
            {
                try{
                    PluginContext.Log.Info("Front is work in agent mode, trying to open cafe session..");

                    PluginContext.Operations.OpenCafeSession(PluginContext.Operations.GetCredentials());

                    PluginContext.Log.Info("Cafe session opened!");
                }
                catch (Exception e){
                    PluginContext.Log.Error("Cannot open cafe session: " + e.Message);
                    cafeSessionOpened = false;
                }
            }

            // On a failed open the state stays unchanged and clients are not unblocked.
            if (cafeSessionOpened)
            {
                var isNeedToUnblock = FenvoDexPlugin.GlobalSettings.Get(s => s.ExitFromServiceModeWhenCafeSessionOpened);
            
                if (isNeedToUnblock)
                {
                    PluginContext.Log.Info($"Trying to exit from service mode, reason, {nameof(AppSettings.ExitFromServiceModeWhenCafeSessionOpened)} is {isNeedToUnblock}");
                    FenvoDexPlugin.WebSocketConnectionManager.NotifyClients("UnblockTerminal", null);
                }
                ChangeCafeSessionState(CafeSessionState.Open, nameof(OpenKiosksCafeSessions));
            }
        }

        /// <summary>
        /// Tells clients the session is closing and, in agent mode, closes the front sessions. The
        /// state becomes Closed only on success, so after a failure a later call tries again.
        /// </summary>
        private static void CloseKiosksCafeSessions()
        {
            if (CafeSessionState.Equals(CafeSessionState.Closed))
            {
                return;
            }
            FenvoDexPlugin.WebSocketConnectionManager.NotifyClients("CafeSessionChanged", new Dictionary<string, object>{
                { "state", "closing"}
            });

            var cafeSessionClosed = true;

            if (FenvoDexPlugin.GlobalSettings.Get(s => s.FrontIsAgentMode))  
            {
                PluginContext.Log.Info("Front is work in agent mode, trying to close cafe session..");
                cafeSessionClosed = TryClosePersonalAndCafeSessions();
            }

            if (cafeSessionClosed)
            {
                ChangeCafeSessionState(CafeSessionState.Closed, nameof(CloseKiosksCafeSessions));
            }
        }

        /// <summary>
        /// Reloads the menu for a product that is one of the target dishes or that the front
        /// reports as visible. The catch keeps an exception out of the throttled subscription.
        /// </summary>
        private void ProductChanged(IProduct product)
        {
            try
            {
                if (!SSTMenu.TargetDishesIds.Contains(product.Id) &&
                    !PluginContext.Operations.CheckProductVisibility(product)) return;

                MenuLoader.UpdateMenu("Notification ProductChanged");
            } 
            catch (Exception e) 
            {
                PluginContext.Log.Error("Error updating menu from product", e);
            }
        }

        /// <summary>
        /// Reloads the menu only for groups in the target list; a failure is logged and the
        /// subscription continues.
        /// </summary>
        private void ProductGroupChanged(EntityChangedEventArgs<IProductGroup> args)
        {
            try
            {
                if (!SSTMenu.TargetGroupIds.Contains(args.Entity.Id)) return;

                MenuLoader.UpdateMenu("Notification ProductGroupChanged");
            } 
            catch (Exception e) 
            {
                PluginContext.Log.Error("Error updating menu from group", e);
            }
        }

        /// <summary>
        /// For agent mode only
        /// </summary>
        /// <param name="attempt"></param>
        /// <returns></returns>
        private static bool TryClosePersonalAndCafeSessions(int attempt = 0)
        {
            // Closes each open personal session first; a failure for one user is logged and the
            // loop goes on to the next, and then the cafe session itself is closed.
            try
            {
                PluginContext.Log.Info($"Check employees sessions");
                var users = PluginContext.Operations.GetUsers();
                if (users.Any(x => x.IsSessionOpen))
                {
                    foreach (var user in users.Where(x => x.IsSessionOpen))
                    {
                        try
                        {
                            PluginContext.Log.Info(
                                $"User '{user.Name}' is session open: {user.IsSessionOpen}");
                            PluginContext.Log.Info($"Try closisng personal session");
                            PluginContext.Log.Info($"Closed: {PluginContext.Operations.ClosePersonalSession(PluginContext.Operations.GetCredentials(), user)}");
                        }
                        catch (Exception e)
                        {
                            PluginContext.Log.Error("Closed error: " + e.Message);
                        }
                    }
                }
                else
                {
                    PluginContext.Log.Info($"All employees sessions are closed");
                }

                PluginContext.Operations.CloseCafeSession(PluginContext.Operations.GetCredentials());

                PluginContext.Log.Info("Cafe session closed!");
                return true;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Cannot close cafe session: " + e.Message);
                // Only the cash-register blocking error is retried, one second apart. Starting
                // from attempt 0, the call with attempt 10 is the last one, so there are at most
                // 11 tries before it returns false.
                if (e.Message.Contains("some cash operations are blocking the cash register") && attempt < 10)
                {
                    attempt += 1;
                    Thread.Sleep(1000);
                    return TryClosePersonalAndCafeSessions(attempt);
                }

                return false;
            }
        }

        /// <summary>
        /// Opens the session when the front is ahead of the stored state, but only within the
        /// configured window.
        /// </summary>
        private void CheckIsNeedOpenSessionLate()
        {
            // Because && binds tighter than ||, a zero open time always qualifies. Otherwise, with
            // open 08:00 (minute 480) and close 23:00 (minute 1380), a call at 10:15 (minute 615)
            // qualifies, but one at 07:00 (minute 420) does not.
            var time = DateTime.Now;

            //Иногда кафе сессия считается закрытой, но в тосе уже открыта (Запаздывающий api), тогда открываем смену
            if (!CafeSessionState.Equals(CafeSessionState.Open) //Здесь не на CafeSessionState.Closed , потому что также будет если Unknown
                && (_openCafeSessionTime == TimeSpan.Zero
                || (int)_openCafeSessionTime.TotalMinutes <= (int)time.TimeOfDay.TotalMinutes
                && (_closeCafeSessionTime == TimeSpan.Zero
                    || (int)_closeCafeSessionTime.TotalMinutes > (int)time.TimeOfDay.TotalMinutes))
               ) {
                 CafeSessionOpening();
             }
        }
        #endregion

        #region EventHandlers

        /// <summary>
        /// Adapts the front notification, whose printer and view manager are not used here, to the
        /// parameterless overload.
        /// </summary>
        private void CafeSessionOpening(
            (IReceiptPrinter receiptPrinter,
                IViewManager viewManager) tuple) =>
            CafeSessionOpening();

        private void CafeSessionOpening()
        {
            // Starts polling at once and then every second; CheckSessionsIsOpened stops it when
            // the front reports all sessions open.
            _openSessionTimer.Change(0, 1000);

            PersonalSessionService.OpenPersonalSessionIfNeeded();
        }

        /// <summary>
        /// On a front closing notification, closes the kiosk sessions and then cleans up orders
        /// left from the day.
        /// </summary>
        private void CafeSessionClosing(
            (IReceiptPrinter receiptPrinter,
            IViewManager viewManager) tuple)
        {
            CloseKiosksCafeSessions();

            PersonalSessionService.ClosePersonalSessionIfNeeded();

            CheckIncorrectKioskOrders();
            // The view manager and printer from the notification are passed on for the handling of
            // orders with payment errors.
            _ordersWithPaymentErrorsService.HandlePaymentErrorOrders((tuple.viewManager, tuple.receiptPrinter), true);
        }

        #endregion

        /// <summary>
        /// Bug Times:
        /// 1. During cafe session closing if we have kiosk preparing orders
        /// 2. If error occurs during creating order and kiosk iiko order will not remove
        /// 3. Remove outdated orders (new unpaid kiosk orders opened more than an hour ago)
        /// </summary>
        private void CheckIncorrectKioskOrders()
        {
            // Only kiosk clients are checked; other WebSocket client types are ignored.
            var kioskConnections = WsHandler.ConnectedClientsCache.GetAllItemsAsReadonly().Where(kvp => kvp.Value.ClientType == WebSocketClientType.Kiosk);

            // Closed orders are left out, so both the hung-order lookup and the legacy sweep see
            // only open iiko orders.
            var allIikoOrders = PluginContext.Operations.GetOrders().Where(o => o.Status != OrderStatus.Closed).ToList();

            foreach (var kioskConnection in kioskConnections)
            {
                if (!string.IsNullOrEmpty(kioskConnection.Value.UserSessionId))
                {
                    PluginContext.Log.Info($"For connection id {kioskConnection.Value}, user session id {kioskConnection.Value.UserSessionId} is not empty, trying to find incorrect iiko order");
                    // The session must contain an orderId whose string form parses as a Guid; any
                    // other case is logged and skipped.
                    if (OrderRpcService.UserSessionDictionary.TryGetValue(kioskConnection.Value.UserSessionId,
                            out var sessionData) && sessionData.TryGetValue("orderId", out var orderIdObject) &&
                        Guid.TryParse(orderIdObject.ToString(), out var orderId))
                    {
                        var savedIikoOrder = allIikoOrders.FirstOrDefault(o => o.Id == orderId);

                        if (savedIikoOrder != null)
                        {
                            PluginContext.Log.Info($"Iiko order found, id {savedIikoOrder.Id}, number {savedIikoOrder.Number}, status {Enum.GetName(typeof(OrderStatus), savedIikoOrder.Status)}");
                            // A session with an SBP payment key keeps its order even when the
                            // order is found.
                            if (!IsKioskOrderContainsSbpPayment(kioskConnection.Value.UserSessionId))
                            {
                                OrderRpcService.RemoveHungOrder(kioskConnection.Value.UserSessionId);
                            }

                        }
                        else
                        {
                            PluginContext.Log.Info($"Iiko order not found by user session id " + kioskConnection.Value.UserSessionId);
                        }
                    }
                    else
                    {
                        PluginContext.Log.Info($"User session id " + kioskConnection.Value.UserSessionId + " not found in UserSessionDictionary or it doesn't contain key OrderId or orderIdObject is not valid Guid");
                    }
                }
            }

            // Sweeps orders with this plugin's origin name (case-insensitive) that are still New,
            // have no payments and were opened at least an hour ago; an order opened at 09:00
            // qualifies from 10:00 on.
            OrderRpcService.RemoveLegacyOrders(allIikoOrders.Where(o =>
            {
                if (string.Equals(o.OriginName, FenvoDexPlugin.GeneralSettings.OrderOriginName, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (o.OpenTime <= DateTime.Now.AddHours(-1) && o.Status == OrderStatus.New)
                        return !o.Payments.Any();
                }
                return false;
            }).ToList());
        }

        /// <summary>
        /// True when any key in the session data contains sbp in any case; the values are not read,
        /// and an unknown session gives false.
        /// </summary>
        private bool IsKioskOrderContainsSbpPayment(string userSessionId)
        {
            if (OrderRpcService.UserSessionDictionary.TryGetValue(userSessionId, out var sessionData))
            {
                if (sessionData.Keys.Any(k => k.ToLower().Contains("sbp")))
                {
                    PluginContext.Log.Info($"Kiosk order id: {userSessionId} contains SBP payment, it will not be deleted.");
                    return true;
                }
            }

            return false;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // A RemotingException from one entry is swallowed so the rest are still released; any
            // other exception stops the loop.
            while (_subscriptions.Any())
            {
                try
                {
                    _subscriptions?.Pop()?.Dispose();
                }
                catch (RemotingException) { /* ignored */ } // Catch exceptions need when apllication is closing
            }

            PluginContext.Log.Info("Observer stopped");
        }

        #region Nested types

        /// <summary>
        /// This class compare products by product and size
        /// </summary>
        private sealed class ProductsComparer :
            IEqualityComparer<KeyValuePair<ProductAndSize, decimal>>
        {
            /// <inheritdoc />
            public bool Equals(
                KeyValuePair<ProductAndSize, decimal> x,
                KeyValuePair<ProductAndSize, decimal> y) =>
                Equals(x.Key, y.Key);

            /// <inheritdoc />
            public int GetHashCode(
                KeyValuePair<ProductAndSize, decimal> obj) =>
                obj.Key.GetHashCode();
        }

        

        #endregion
    }
}
