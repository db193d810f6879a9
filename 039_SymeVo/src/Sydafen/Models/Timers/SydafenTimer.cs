/*
 * Runs two recurring background jobs on System.Threading timers. One sends the active menu
 * products of this terminal group to Sydafen; the other pulls pending order updates from Sydafen
 * and hands them to SydafenOrderHandler. Both start right away on construction, with periods taken
 * from settings, and Dispose stops both. Timers and periods are static, so the latest instance
 * replaces them. UpdateFxOrdersProcessing shows a pull in progress, and ManualCheckUpdates runs
 * the same pull on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SymeVo.Sydafen.Exceptions;
using SymeVo.Sydafen.Models.DB;
using SymeVo.Sydafen.Models.DTOs;
using SymeVo.Sydafen.Models.Handlers;
using SymeVo.Sydafen.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Views;
using Resto.Front.Api.UI;

namespace SymeVo.Sydafen.Models.Timers
{
    public class SydafenTimer : IDisposable
    {
        private static Timer _sendProductInfoTimer;

        private static Timer _updateFxOrdersTimer;

        private static TimeSpan _timeOutSendProduct;

        private static TimeSpan _timeOutupdateFxOrders;

        public static bool UpdateFxOrdersProcessing { get; private set; } = false;

        public SydafenTimer()
        {
            // A setting of 0 means 5 minutes; any other value is used as minutes.
            _timeOutSendProduct = Settings.Default.SendNomenclatureTimeoutFromMin == 0
                ? TimeSpan.FromMinutes(5)
                : TimeSpan.FromMinutes(Settings.Default.SendNomenclatureTimeoutFromMin);

            // Values of 5 seconds or less become 10 seconds: a setting of 3 gives 10 s, and 30
            // gives 30 s.
            _timeOutupdateFxOrders = Settings.Default.UpdateOrdersTimeoutFromSec <= 5
               ? TimeSpan.FromSeconds(10.0)
               : TimeSpan.FromSeconds((double)Settings.Default.UpdateOrdersTimeoutFromSec);

            // With a due time of zero, both jobs first run at once on a thread-pool thread and
            // then repeat at their period.
            _sendProductInfoTimer = new Timer(SendNomenclatureAsync, null, TimeSpan.FromMinutes(0), _timeOutSendProduct);
            _updateFxOrdersTimer = new Timer(UpdateOrders, null, TimeSpan.FromSeconds(0.0), _timeOutupdateFxOrders);
        }

        private void UpdateOrders(object state)
        {
            UpdateOrders();
        }

        private void SendNomenclatureAsync(object state)
        {
            SendNomenclature();
        }

        /// <summary>
        /// The tuple is ignored; this runs the same pull as the timer, on the caller's thread.
        /// </summary>
        internal static void ManualCheckUpdates((IViewManager, IReceiptPrinter) tuple)
        {
            UpdateOrders();
        }

        private void SendNomenclature()
        {
            try
            {
                PluginContext.Operations.AddWarningMessage("Началась отправка номенклатуры в Sydafen. Пожалуйста, подождите...", "Sydafen Plugin", null);
                var terminalGroup = PluginContext.Operations.GetHostTerminalsGroup();
               
                var allTerminalGroupSections = PluginContext.Operations.GetTerminalsGroupRestaurantSections(terminalGroup).ToList() 
                                               ?? new List<Resto.Front.Api.Data.Organization.Sections.IRestaurantSection>();
                    
                var allSections = PluginContext.Operations.GetActiveProducts()?.ToList() 
                                  ?? new List<Resto.Front.Api.Data.Assortment.IProduct>();

                List<Resto.Front.Api.Data.Assortment.IProduct> productsForCurrentTerminalGroup = new List<Resto.Front.Api.Data.Assortment.IProduct>();

                // Keeps each product that is included in at least one menu section of the host
                // terminal group; the break at 469 adds a product only once even when several
                // sections match.
                foreach (var product in allSections)
                {
                    var sections = product.GetIncludedInMenuSections().ToList();
                    foreach (var restSection in allTerminalGroupSections)
                    {
                        var section = sections.FirstOrDefault(s => s.Id == restSection.Id);

                        if (section == null)
                            continue;

                        productsForCurrentTerminalGroup.Add(product);
                        break;
                    }
                }



                // Nothing is sent when the group has no sections or no product matched; the timer
                // tries again at its next tick.
                if (allTerminalGroupSections.Count == 0 || productsForCurrentTerminalGroup.Count == 0)
                {
                    PluginContext.Operations.AddErrorMessage($"Не найдена номенклатура для отправки в Sydafen. Повторная попытка через {Settings.Default.SendNomenclatureTimeoutFromMin} минут.", "Sydafen Plugin", null);
                    PluginContext.Log.Warn("Products will not be sent because no active products could be found for this terminal.");
                    return;
                }


                var nomenklature = new List<ProductInfo>(ProductInfo.GetProductsInfo(productsForCurrentTerminalGroup));

                PluginContext.Log.Info(string.Format("Count products for send: {0}", productsForCurrentTerminalGroup.Count));

                SydafenPlugin.ApiClient.SendProductsInfo(nomenklature);

                PluginContext.Operations.AddNotificationMessage("Номенклатура успешно отправлена в Sydafen.", "Sydafen Plugin", null);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Error send nomenclature to Sydafen.", ex);
                PluginContext.Operations.AddErrorMessage($"Произошла ошибка при отправке номенклатуры в Sydafen. Повторная попытка через {Settings.Default.SendNomenclatureTimeoutFromMin} минут.", "Sydafen Plugin", null);
            }
        }

        private static void UpdateOrders()
        {
            try
            {
                // Skips this run when SydafenOrderHandler reports that its process is not free.
                if (!SydafenOrderHandler.ProcessIsFree)
                    return;

                if (Settings.Default.FullLog) PluginContext.Log.Info("Start UpdateOrders");

                // Выставляем статус начала процессинга заказов FxOrders
                UpdateFxOrdersProcessing = true;

                var newOrder = SydafenPlugin.ApiClient.GetUpdate();

                // Drains the update queue, storing each order as waiting, until GetUpdate returns
                // null or an order whose id is the empty Guid string.
                while (newOrder != null && newOrder?.Id != Guid.Empty.ToString())
                {
                    SydafenDbOrders.AddOrUpdateWaitingUpdateOrder(newOrder);
                    newOrder = SydafenPlugin.ApiClient.GetUpdate();
                }

                // The three handler steps run in this order, after all pending updates have been
                // stored.
                SydafenOrderHandler.UpdateListOrders();
                SydafenOrderHandler.CheckUpdatesOrders();
                SydafenOrderHandler.CreateNewOrders();

                // После процессинга заказов FxOrders ставим статус свободен
                UpdateFxOrdersProcessing = false;

                if (Settings.Default.FullLog) PluginContext.Log.Info("Stop UpdateOrders");
            }
            catch (Exception ex)
            {
                // После процессинга заказов FxOrders ставим статус свободен
                UpdateFxOrdersProcessing = false;

                // The flag is cleared on this path too, so it does not stay set after an
                // exception.
                PluginContext.Log.Error("Error update orders by timer.", ex);
                PluginContext.Operations.AddErrorMessage("Не обновить заказы Sydafen по таймеру!\n" + ex.Message, "Sydafen Plugin", null);
            }
        }

        /// <summary>
        /// Stops both timers; a callback that is already running may still finish.
        /// </summary>
        public void Dispose()
        {
            _sendProductInfoTimer?.Dispose();
            _updateFxOrdersTimer?.Dispose();
        }
    }
}
