/*
 * Adds a plugins-menu button for choosing an order waiting time. The callback fetches the
 * available time loads from the server, shows them in a chooser and posts the chosen load id back.
 * The button registration lives in a CompositeDisposable, so Dispose removes the button.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using ObriRel.WebArrivals.Dtos;
using ObriRel.WebArrivals.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace ObriRel.WebArrivals.Services
{
    public class PluginButtons : IPluginButtons
    {
        private readonly ILog _log;
        
        private readonly CompositeDisposable _subscriptions;
        
        private readonly IApiClient _apiClient;

        public PluginButtons(ILog log, IApiClient apiClient)
        {
            _log = log;
            _apiClient = apiClient;

            _subscriptions = new CompositeDisposable
            {
                PluginContext.Operations.AddButtonToPluginsMenu("WebArrivalsPlugin:Настройка времени ожидания заказа",
                    OnOrderWaitingTimeButtonCallback)
            };
        }

        private void OnOrderWaitingTimeButtonCallback((IViewManager, IReceiptPrinter) obj)
        {
            try
            {
                // .Result blocks the UI callback until the request finishes and wraps failures in
                // an AggregateException, which only the general catch below handles.
                var timeLoads = _apiClient
                    .GetAsync<TimeLoadsResponse>($"api/0/org-loads?orgId={WebArrivalsPlugin.OrganizationId}")
                    .Result;
                
                var selectedIndex = obj.Item1.ShowChooserPopup(
                    "Выберите время ожидания заказа",
                    timeLoads.Items.Select(i => i.ToString()).ToList());

                // A negative index means nothing was chosen, so no request is sent.
                if (selectedIndex < 0) return;

                // The chooser lists items in the same order as timeLoads.Items, so the index maps
                // straight back to the chosen entry.
                var selectedWaitingTime = timeLoads.Items[selectedIndex];
                var response = _apiClient
                    .PostAsync<object, BaseResponse>(
                        $"api/0/org-loads?orgId={WebArrivalsPlugin.OrganizationId}&loadId={selectedWaitingTime.Id}",
                        null).Result;
                
                if (response.Success)
                {
                    obj.Item1.ShowOkPopup("Информация", "Время ожидания заказа задано успешно!");
                    _log.Info($"Order waiting time successfully set to {selectedWaitingTime}");
                }
                else
                {
                    obj.Item1.ShowErrorPopup(
                        "Ошибка при попытке задать время ожидания заказа, повторите попытку или обратитесь в техническую поддержку!");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so the user sees no popup when the fetch or the post
                // throws.
                _log.Error($"Got exception in OnOrderWaitingTimeButtonCallback", ex);
            }
        }

        public void Dispose()
        {
            _subscriptions?.Dispose();
        }
    }
}
