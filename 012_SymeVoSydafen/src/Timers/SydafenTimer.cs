/*
 * Runs two periodic jobs on thread-pool timers that the constructor starts. One job sends Sydafen
 * the active products that belong to this terminal group's restaurant sections. The other drains
 * pending order updates from the Sydafen API into the local store. It then has SydafenOrderHandler
 * refresh the order list, apply updates and create new orders, in that order. ManualCheckUpdates
 * runs the same order path on demand. Timers, timeouts and flags are static and shared by all
 * instances, and Dispose stops both timers.
 */
using SymeVo.Sydafen.DB;
using SymeVo.Sydafen.DTOs;
using SymeVo.Sydafen.Handlers;
using SymeVo.Sydafen.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Organization.Sections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Resto.Front.Api.UI;

namespace SymeVo.Sydafen.Timers
{
    public class SydafenTimer : IDisposable
    {
        /// <summary>
        /// True while UpdateOrders is running; other code can read it, but only this class sets it.
        /// </summary>
        public static bool UpdateSydafenOrdersProcessing { get; private set; } = false;

        private static Timer _sendProductInfoTimer;

        private static Timer _updateSydafenOrdersTimer;

        private static TimeSpan _timeOutSendProduct;
        private static TimeSpan _timeOutUpdateSydafenOrders;

        /// <summary>
        /// Governs the start and success messages, which keep appearing until one send succeeds.
        /// </summary>
        private static bool _isFirstSending = true;

        /// <summary>
        /// Конструктор таймера запуска отправки информации о продуктах и получения обновлений по заказам
        /// </summary>
        public SydafenTimer()
        {
            // A setting of 0 falls back to 5 minutes. Example: 0 gives 5 min, 15 gives 15 min.
            _timeOutSendProduct = Settings.Default.SendNomenclatureTimeoutFromMin == 0
                ? TimeSpan.FromMinutes(5)
                : TimeSpan.FromMinutes(Settings.Default.SendNomenclatureTimeoutFromMin);

            // Values of 5 seconds or less fall back to 10 seconds. Example: 3 gives 10 s, 30 gives
            // 30 s.
            _timeOutUpdateSydafenOrders = Settings.Default.UpdateOrdersTimeoutFromSec <= 5
                ? TimeSpan.FromSeconds(10)
                : TimeSpan.FromSeconds(Settings.Default.UpdateOrdersTimeoutFromSec);

            // Due time zero makes both jobs run at once on a thread-pool thread and then repeat at
            // their period; System.Threading.Timer does not wait for a slow run to finish before
            // the next tick.
            _sendProductInfoTimer = new Timer(SendNomenclatureAsync, null,
                TimeSpan.FromMinutes(0), _timeOutSendProduct);

            _updateSydafenOrdersTimer = new Timer(UpdateOrders, null,
                TimeSpan.FromSeconds(0), _timeOutUpdateSydafenOrders);
        }

        /// <summary>
        /// Обновить заказы из Биндл
        /// </summary>
        private void UpdateOrders(Object state)
        {
            UpdateOrders();
        }

        /// <summary>
        /// Отправка номенклатуры на сервер Биндл
        /// </summary>
        private void SendNomenclatureAsync(Object state)
        {
            SendNomenclature();
        }

        /// <summary>
        /// Ручной запуск проверки обновлений заказов
        /// </summary>
        internal static void ManualCheckUpdates((IViewManager, IReceiptPrinter) tuple)
        {
            // The view manager and printer passed in are unused; a manual check takes the same
            // path as a timer tick.
            UpdateOrders();
        }

        /// <summary>
        /// Отправка номенклатуры
        /// </summary>
        private void SendNomenclature()
        {
            try
            {
                // Shown on every attempt until one succeeds, because the flag is cleared only
                // after a successful send.
                if (_isFirstSending)
                {
                    PluginContext.Operations.AddWarningMessage(
                        "Началась отправка номенклатуры в Sydafen. Пожалуйста, подождите...",
                        SydafenPlugin.Sender);
                }

                var parentGroup = PluginContext.Operations.GetHostTerminalsGroup();
                var currRestSecions = PluginContext.Operations.GetTerminalsGroupRestaurantSections(parentGroup)
                                                      .ToList() ??
                                                  new List<IRestaurantSection>();

                var GetProductsInfo = PluginContext.Operations.GetActiveProducts()?.ToList()
                                         ?? new List<IProduct>();

                var activeProductsRestSection = new List<IProduct>();
                // A product is kept when any of its menu sections matches a section of this
                // terminal group; break stops at the first match, so each product is added once.
                foreach (var product in GetProductsInfo)
                {
                    var productRestSections = product.GetIncludedInMenuSections().ToList();
                    foreach (var restSection in currRestSecions)
                    {
                        var hasProduct =
                            productRestSections.FirstOrDefault(s => s.Id == restSection.Id);

                        if (hasProduct != null)
                        {
                            activeProductsRestSection.Add(product);
                            break;
                        }
                    }
                }

                // With no sections or no matching products, the job reports the problem, logs it
                // and waits for the next tick.
                if (currRestSecions.Count == 0 || activeProductsRestSection.Count == 0)
                {
                    PluginContext.Operations.AddErrorMessage(
                        $"Не найдена номенклатура для отправки в Sydafen. Повторная попытка через {_timeOutSendProduct.TotalMinutes} минут.",
                        SydafenPlugin.Sender);

                    PluginContext.Log.Warn("Products will not be sent because no active products could be found for this terminal.");

                    return;
                }

                var productInfos = new List<ProductInfo>(ProductInfo.GetProductsInfo(activeProductsRestSection));
                PluginContext.Log.Info($"Count products for send: {activeProductsRestSection.Count}");
                // Sends the whole converted product list in one call.
                SydafenPlugin.ApiClient.SendProductsInfo(productInfos);

                if (_isFirstSending)
                {
                    _isFirstSending = false;
                    PluginContext.Operations.AddNotificationMessage(
                        "Номенклатура успешно отправлена в Sydafen.",
                        SydafenPlugin.Sender);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown as a front message; the next timer tick retries.
                PluginContext.Log.Error($"Error send nomenclature to Sydafen.", ex);
                PluginContext.Operations.AddErrorMessage(
                    $"Произошла ошибка при отправке номенклатуры в Sydafen. Повторная попытка через {_timeOutSendProduct.TotalMinutes} минут.",
                    SydafenPlugin.Sender);
            }
        }

        /// <summary>
        /// Обновление с сервера Sydafen
        /// </summary>
        private static void UpdateOrders()
        {
            try
            {
                // Skips this run when SydafenOrderHandler.ProcessIsFree is false;
                // UpdateSydafenOrdersProcessing is not consulted here.
                if (!SydafenOrderHandler.ProcessIsFree)
                {
                    return;
                }

                UpdateSydafenOrdersProcessing = true;

                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info("Start UpdateOrders");
                }

                var orderForUpdate = SydafenPlugin.ApiClient.GetUpdate();
                // Pulls updates one at a time and stores each as a waiting update, until the API
                // returns null or an update whose Id equals the text of Guid.Empty.
                while (orderForUpdate != null && orderForUpdate.Id != Guid.Empty.ToString())
                {
                    SydafenDbOrders.AddOrUpdateWaitingUpdateOrder(orderForUpdate);
                    orderForUpdate = SydafenPlugin.ApiClient.GetUpdate();
                }

                // The three handler steps run in this order, and only after every pending update
                // has been stored.
                SydafenOrderHandler.UpdateListOrders();
                SydafenOrderHandler.CheckAndUpdateOrders();
                SydafenOrderHandler.CreateNewOrders();

                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info("Stop UpdateOrders");
                }

                UpdateSydafenOrdersProcessing = false;
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // The flag is cleared on failure as well, and the error goes to both the log and
                // the front's message area.
                UpdateSydafenOrdersProcessing = false;
                PluginContext.Log.Error("Error update orders by timer.", ex);
                PluginContext.Operations.AddErrorMessage("Не обновить заказы Sydafen по таймеру!\n" + ex.Message,
                    SydafenPlugin.Sender);
            }
        }

        /// <summary>
        /// Освобождает ресурсы при закрытии таймера
        /// </summary>
        public void Dispose()
        {
            // Stops both shared timers.
            _sendProductInfoTimer?.Dispose();
            _updateSydafenOrdersTimer?.Dispose();
        }
    }
}
