/*
 * Sends a kitchen status update to the server when a kitchen order's overall status changes, and
 * hands failed sends to the failed-requests cache for the background resender. Change
 * notifications pass through filters and are mapped to one status per order. That status is
 * compared with the one stored per base order id and posted only when it differs. Apart from the
 * first sighting, the stored status changes only after a successful send.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using ObriRel.WebArrivals.Core;
using ObriRel.WebArrivals.Dtos;
using ObriRel.WebArrivals.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using System.Reactive.Disposables;

namespace ObriRel.WebArrivals.Services
{
    public class KitchenOrdersHandler : IKitchenOrdersHandler
    {
        private readonly ILog _log;
        private readonly IApiClient _apiClient;
        private readonly IKitchenOrdersCache _kitchenOrdersCache;
        private readonly IKitchenOrderStatusMapper _kitchenOrderStatusMapper;
        private readonly IFailedRequestsCache _failedRequestsCache;

        private readonly CompositeDisposable _subscriptions;

        /// <summary>
        /// Set when the session closes and cleared when it opens. While it is set, change
        /// notifications are dropped, not deferred.
        /// </summary>
        private bool _isCafeSessionClosed;

        public KitchenOrdersHandler(
            ILog log,
            IApiClient apiClient,
            IKitchenOrdersCache kitchenOrdersCache,
            IKitchenOrderStatusMapper kitchenOrderStatusMapper,
            IFailedRequestsCache failedRequestsCache)
        {
            _log = log;
            _apiClient = apiClient;
            _kitchenOrdersCache = kitchenOrdersCache;
            _kitchenOrderStatusMapper = kitchenOrderStatusMapper;
            _failedRequestsCache = failedRequestsCache;

            // Removed events are filtered out, so deleting a kitchen order never sends a status.
            _subscriptions = new CompositeDisposable
            {
                PluginContext.Notifications.KitchenOrderChanged
                    .Where(_ => !_isCafeSessionClosed)
                    .Where(e => e.EventType != EntityEventType.Removed)
                    .Select(e => e.Entity)
                    .Subscribe(OnKitchenOrderChanged),
                PluginContext.Notifications.CafeSessionClosing.Subscribe(_ => { _isCafeSessionClosed = true; }),
                PluginContext.Notifications.CafeSessionOpening.Subscribe(_ => { _isCafeSessionClosed = false; }),
            };
        }

        private void OnKitchenOrderChanged(IKitchenOrder kitchenOrder)
        {
            try
            {
                // Both the cache and the request use the base order's id, not the kitchen order's
                // id.
                var order = PluginContext.Operations.TryGetOrderById(kitchenOrder.BaseOrderId);

                if (order == null)
                {
                    _log.Info($"Skipping kitchen order change notification for kitchen order id: {kitchenOrder.Id} number: {kitchenOrder.Number}, base order not found");
                    return;
                }

                var kitchenStatus = _kitchenOrderStatusMapper.MapToKitchenOrderStatus(kitchenOrder.Items);

                if (!_kitchenOrdersCache.TryGetValue(order.Id, out var previousKitchenStatus))
                {
                    // The first sighting is stored before sending. If this send then fails, the
                    // cache already holds the new status, and a later notification with the same
                    // status is skipped. The request reaches the server only through the resend
                    // queue.
                    _kitchenOrdersCache.AddOrUpdate(order.Id, kitchenStatus);
                    _log.Info($"Add base order id: {order.Id} kitchen order id: {kitchenOrder.Id} number: {kitchenOrder.Number} with status: {Enum.GetName(typeof(KitchenOrderStatus), kitchenStatus)}, to cache");
                }

                // On a later notification, an unchanged status stops here without a request.
                if (previousKitchenStatus == kitchenStatus)
                {
                    _log.Info($"Skipping kitchen order change notification for kitchen order id: {kitchenOrder.Id} number: {kitchenOrder.Number}, kitchen order status is the same as in cache");
                    return;
                }

                if (previousKitchenStatus.HasValue)
                    _log.Info(
                        $"Kitchen order status changed, from {Enum.GetName(typeof(KitchenOrderStatus), previousKitchenStatus)} to {Enum.GetName(typeof(KitchenOrderStatus), kitchenStatus)}, trying to send update");

                // The external number is sent only when the setting is on and the order has one;
                // otherwise the request carries null.
                var externalNumber = Properties.Settings.Default.UseExternalOrdersNumbers && !string.IsNullOrEmpty(order.ExternalNumber)
                        ? order.ExternalNumber
                        : null;
                
                var request = new KitchenOrderChangedRequest(
                    order.Id,
                    WebArrivalsPlugin.OrganizationId,
                    WebArrivalsPlugin.OrganizationName,
                    order.Number.ToString(),
                    externalNumber,
                    order.CustomerIds.FirstOrDefault(),
                    kitchenStatus);

                try
                {
                    // GetAwaiter().GetResult() blocks the notification thread until the post
                    // completes. It rethrows the original exception rather than an
                    // AggregateException, which lets the ApiRequestException handler below match.
                    var response =
                        _apiClient.PostAsync<KitchenOrderChangedRequest, BaseResponse>("api/0/order/status/", request)
                            .GetAwaiter().GetResult();

                    if (!response.Success)
                    {
                        _log.Warn("Request to server failed returned not success response, adding to failed requests cache");
                        _failedRequestsCache.Add(request);
                        // The cached status is not updated, so a repeated notification with the
                        // same new status tries to send again.
                        return;
                    }

                    _log.Info("Kitchen order status request successfully sent");
                    _kitchenOrdersCache.AddOrUpdate(order.Id, kitchenStatus);
                }
                catch (ApiRequestException ex)
                {
                    _log.Warn($"Request to server failed with error {ex.Message}, adding to failed requests cache");
                    _failedRequestsCache.Add(request);
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including an unknown item state from the mapper, is only
                // logged, and the notification is lost.
                _log.Error($"Got exception in OnKitchenOrderChanged", ex);
            }
        }

        public void Dispose()
        {
            _subscriptions?.Dispose();
        }
    }
}
