/*
 * Runs two periodic background jobs for the Food-x integration on thread-pool timers that the
 * constructor starts. One sends this terminal's menu products to the API. The other drains pending
 * order updates from the API into the local store, then lets FxOrderHandler refresh, check and
 * create orders. The order job can also be started by hand through ManualCheckUpdates, and a
 * non-blocking lock keeps runs from overlapping. Timers and state are static, so all instances
 * share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SymeVo.Taldero.Exceptions;
using SymeVo.Taldero.Models.DB;
using SymeVo.Taldero.Models.DTOs;
using SymeVo.Taldero.Models.Handlers;
using SymeVo.Taldero.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.UI;
using SymeVo.Sydafen.Models.DTOs;

namespace SymeVo.Taldero.Models.Timers
{
    public class TalderoTimer : IDisposable
    {
        /// <summary>
        /// True while an order update run is in progress; it is reset both on success and on
        /// failure.
        /// </summary>
        public static bool UpdateFxOrdersProcessing
        {
            get; private set;
        }
        private static Timer _sendProductInfoTimer;
        private static Timer _updateFxOrdersTimer;
        private static TimeSpan _timeOutSendProduct;
        private static TimeSpan _timeOutupdateFxOrders;
        private static readonly object _updateOrdersLock = new object();

        public TalderoTimer()
        {
            // A setting of 0 falls back to five minutes; any other value is used as minutes.
            _timeOutSendProduct = Settings.Default.SendNomenclatureTimeoutFromMin == 0 ? TimeSpan.FromMinutes(5) : TimeSpan.FromMinutes(Settings.Default.SendNomenclatureTimeoutFromMin);
            // Values of 5 seconds or less become 10 seconds: a setting of 3 gives 10 s, while 30
            // gives 30 s.
            _timeOutupdateFxOrders = Settings.Default.UpdateOrdersTimeoutFromSec <= 5 ? TimeSpan.FromSeconds(10) : TimeSpan.FromSeconds(Settings.Default.UpdateOrdersTimeoutFromSec);
            // Both timers fire at once and then repeat at their intervals.
            _sendProductInfoTimer = new Timer(SendNomenclatureAsync, null, TimeSpan.FromMinutes(0), _timeOutSendProduct);
            _updateFxOrdersTimer = new Timer(UpdateOrders, null, TimeSpan.FromSeconds(0), _timeOutupdateFxOrders);
        }

        private void UpdateOrders(object state)
        {
            UpdateOrders();
        }

        private void SendNomenclatureAsync(object state)
        {
            SendNomenclatureAsync();
        }

        /// <summary>
        /// The view manager and printer are not used; a manual check runs the same locked update as
        /// the timer.
        /// </summary>
        internal static void ManualCheckUpdates((IViewManager viewManager, IReceiptPrinter printer) tuple)
        {
            UpdateOrders();
        }

        private void SendNomenclatureAsync()
        {
            try
            {
                PluginContext.Operations.AddWarningMessage("Началась отправка номенклатуры в Food-x. Пожалуйста, подождите...", "Food-x Plugin");

                var terminalGroup = PluginContext.Operations.GetHostTerminalsGroup();
                var terminalRestSections = PluginContext.Operations.GetTerminalsGroupRestaurantSections(terminalGroup).ToList() ?? new List<IRestaurantSection>();
                var products = PluginContext.Operations.GetActiveProducts()?.ToList() ?? new List<Resto.Front.Api.Data.Assortment.IProduct>();

                var productsForSend = new List<Resto.Front.Api.Data.Assortment.IProduct>();
                foreach (var product in products)
                {
                    var productRestSections = product.GetIncludedInMenuSections().ToList();
                    // A product is sent if any of its menu sections is one of this terminal
                    // group's restaurant sections.
                    if (terminalRestSections.Any(restSection => productRestSections.FirstOrDefault(s => s.Id == restSection.Id) != null))
                    {
                        productsForSend.Add(product);
                    }
                }

                if (terminalRestSections.Count == 0 || productsForSend.Count == 0)
                {
                    PluginContext.Operations.AddErrorMessage($"Не найдена номенклатура для отправки в Food-x. Повторная попытка через {Settings.Default.SendNomenclatureTimeoutFromMin} минут.", "Food-x Plugin");
                    PluginContext.Log.Warn("Products will not be sent because no active products could be found for this terminal.");
                    return;
                }

                var productInfos = new List<ProductInfo>(ProductInfo.GetProductsInfo(productsForSend));

                PluginContext.Log.Info($"Count products for send: {productsForSend.Count}");
                TalderoPlugin.ApiClient.SendProductsInfo(productInfos);
                PluginContext.Operations.AddNotificationMessage("Номенклатура успешно отправлена в Food-x.", "Food-x Plugin");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Error send nomenclature to Food-x.", e);
                PluginContext.Operations.AddErrorMessage($"Произошла ошибка при отправке номенклатуры в Food-x. Повторная попытка через {Settings.Default.SendNomenclatureTimeoutFromMin} минут.", "Food-x Plugin");
            }
        }

        private static void UpdateOrders()
        {
            // TryEnter returns at once when another run, from the timer or a manual check, holds
            // the lock, so this run is skipped rather than queued.
            if (!Monitor.TryEnter(_updateOrdersLock)) return;
            try
            {
                // The finally block still releases the lock on this early return.
                if (!FxOrderHandler.ProcessIsFree) return;
                if (Settings.Default.FullLog)
                    PluginContext.Log.Info("Start UpdateOrders");
                UpdateFxOrdersProcessing = true;
                var fxUpdate = TalderoPlugin.ApiClient.GetUpdate();
                // Updates are fetched one at a time and stored until the API returns null or an
                // update whose id is the empty GUID string, which ends the queue.
                while (fxUpdate != null && fxUpdate?.Id != Guid.Empty.ToString())
                {
                    FxDbOrders.AddOrUpdateWaitingUpdateOrder(fxUpdate);
                    fxUpdate = TalderoPlugin.ApiClient.GetUpdate();
                }

                // These three handler steps run only after every pending update has been stored.
                FxOrderHandler.UpdateListOrders();
                FxOrderHandler.CheckUpdatesOrders();
                FxOrderHandler.CreateNewOrders();

                UpdateFxOrdersProcessing = false;
                if (Settings.Default.FullLog)
                    PluginContext.Log.Info("Stop UpdateOrders");
            }
            catch (Exception e)
            {
                UpdateFxOrdersProcessing = false;
                PluginContext.Log.Error("Error update orders by timer.", e);
                PluginContext.Operations.AddErrorMessage($"Не обновить заказы Food-x по таймеру!\n" + e.Message, "Food-x Plugin");
            }
            finally
            {
                Monitor.Exit(_updateOrdersLock);
            }
        }

        public void Dispose()
        {
            // Disposing stops both jobs; the null checks allow Dispose to run when a timer was
            // never created.
            _sendProductInfoTimer?.Dispose();
            _updateFxOrdersTimer?.Dispose();
        }
    }
}
