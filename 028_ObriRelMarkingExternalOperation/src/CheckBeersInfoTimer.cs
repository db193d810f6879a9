/*
 * Runs a background loop that, at a fixed interval, gathers marked products from the front's
 * catalogue and, when enabled, bottled beer, draft beer and GTIN items from the remote API. It
 * merges them into an ExternalDataRequest and sends that to another plugin's external operation.
 * Each item is also stored in PluginCache by product id. When the API fails or the merged data is
 * empty, the cached items are sent instead, so the receiver keeps the last known data. The loop
 * starts in the constructor and stops when Dispose cancels its token.
 */
using ObriRel.MarkingExternalOperation.Cache;
using ObriRel.MarkingExternalOperation.Helpers;
using ObriRel.MarkingExternalOperation.Models.DTOs.BottleBeer;
using ObriRel.MarkingExternalOperation.Models.DTOs.DraftBeer;
using ObriRel.MarkingExternalOperation.Models.DTOs.ExternalOperations;
using ObriRel.MarkingExternalOperation.Models.DTOs.MarkingWater;
using ObriRel.MarkingExternalOperation.Models.DTOs.TapKegBeer;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObriRel.MarkingExternalOperation.Configuration;



namespace ObriRel.MarkingExternalOperation
{
    public class CheckBeersInfoTimer : IDisposable
    {
        /// <summary>
        /// Cancelling this ends the loop at its next check or delay.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly ExternalOperationsService _externalOperationsService;

        public CheckBeersInfoTimer(TimeSpan interval)
        {
            _externalOperationsService = new ExternalOperationsService();

            // Fire-and-forget: the first pass runs at once on a thread-pool thread and the
            // constructor does not wait for it.
            Task.Run(() => StartHandleMarkingProducts(interval, _cts.Token));
        }
        
        private async Task StartHandleMarkingProducts(TimeSpan interval, CancellationToken token)
        {
            // Each cycle runs one pass, then waits. An exception in a pass is logged and the loop
            // goes on, so one failing pass does not stop later ones.
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await GetMarkedProductsInfoAsync(token);
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error($"Unhandled exception in {nameof(StartHandleMarkingProducts)}", e);
                }

                try
                {
                    await Task.Delay(interval, token);
                }
                catch (TaskCanceledException)
                {
                    // Cancellation during the delay is the normal way out of the loop.
                    break;
                }
            }
        }

        private async Task GetMarkedProductsInfoAsync(CancellationToken token)
        {
            try
            {
                // GetMarkedInfo rethrows its errors, so they land in the general catch below and
                // skip the cache fallback.
                var markingWaterInfo = IikoProductsService.GetMarkedInfo();

                // With integration off, each remote list is empty and no HTTP call is made. The
                // plugin creates ApiClient only when this flag is on.
                var bottledBeerResponse = MarkingExternalOperationsPlugin.PluginConfigService
                    .Get<bool>(s => s.EnableDxBxIntegration)
                    ? await MarkingExternalOperationsPlugin.ApiClient
                        .GetRequestAsync<List<BottleBeerResponse>>(ApiEndponints.BottleBeer,
                            nameof(GetMarkedProductsInfoAsync))
                    : new List<BottleBeerResponse>();

                // Draft beer is fetched only when kegs come from the remote API and integration is
                // on; otherwise draft data stays empty.
                var draftBeerResponse = MarkingExternalOperationsPlugin.PluginConfigService.Get<bool>(s => s.UseKegsDxB)
                    ? MarkingExternalOperationsPlugin.PluginConfigService
                        .Get<bool>(s => s.EnableDxBxIntegration)
                        ? await MarkingExternalOperationsPlugin.ApiClient
                            .GetRequestAsync<List<DraftBeerResponse>>(ApiEndponints.DraftBeer,
                                nameof(GetMarkedProductsInfoAsync))
                        : new List<DraftBeerResponse>()
                    : new List<DraftBeerResponse>();

                var itemsWithGtin = MarkingExternalOperationsPlugin.PluginConfigService
                    .Get<bool>(s => s.EnableDxBxIntegration)
                    ? await MarkingExternalOperationsPlugin.ApiClient
                        .GetRequestAsync<List<BottleBeerResponse>>(ApiEndponints.ItemsWithGtin,
                            nameof(GetMarkedProductsInfoAsync))
                    : new List<BottleBeerResponse>();

                List<TapKegEntityItem> tapKegOverrideItems;

                // The keg sources exclude each other: with UseKegsDxB off, tap and keg overrides
                // are read through DbHelper, and an empty list is used if that read fails.
                if (!MarkingExternalOperationsPlugin.PluginConfigService.Get<bool>(s => s.UseKegsDxB) &&
                    DbHelper.TryGetTapKegItems(out var dbTapKegList))
                {
                    tapKegOverrideItems = new List<TapKegEntityItem>(dbTapKegList);
                }
                else
                {
                    tapKegOverrideItems = new List<TapKegEntityItem>();
                }

                // A null list comes from a JSON null or empty body. The pass then ends without
                // sending anything or touching the cache.
                if (bottledBeerResponse == null || draftBeerResponse == null)
                {
                    PluginContext.Log.Warn(
                        "Can't update external data response, because got null response from dxbx server");
                    return;
                }

                var externalRequest = new ExternalDataRequest(bottledBeerResponse, draftBeerResponse, markingWaterInfo,
                    itemsWithGtin, tapKegOverrideItems);
                // Duplicates are only logged; ExternalDataRequest decides how they are kept.
                if (externalRequest.DuplicateProductIds.Any())
                {
                    PluginContext.Log.Warn(
                        $"Found duplicated products by ProductId in external request: {string.Join(", ", externalRequest.DuplicateProductIds)}");
                }

                foreach (var data in externalRequest.Data)
                {
                    // ProductId must parse as a Guid. A bad value throws FormatException and ends
                    // the pass in the general catch, after earlier items were already cached.
                    PluginCache.AddOrUpdate(Guid.Parse(data.ProductId), data);
                }

                // Example: integration off, no marked products and no keg overrides give empty
                // Data; if the cache holds 5 items from earlier passes, those 5 are sent instead.
                if (!externalRequest.Data.Any() && PluginCache.CacheEntitiesCount > 0)
                {
                    externalRequest.Data = PluginCache.GetCacheEntities().Values; // Пустой запрос, оборачиваем кеш
                }

                _externalOperationsService.SendRequestToExternalPlugin(externalRequest);
            }
            catch (ApiResponseException)
            {
                // A failure in any of the three remote calls arrives here. Nothing from this pass
                // was cached, so only data from earlier passes can be sent.
                PluginContext.Log.Warn("Got api error response from dxbx server, trying to check items in cache...");

                // Если какие-либо элементы находятся в кэше - отправим их.
                if (PluginCache.CacheEntitiesCount > 0)
                {
                    PluginContext.Log.Info(
                        $"Plugin cache contains {PluginCache.CacheEntitiesCount} items, trying to send in external plugin...");

                    // Only Data is filled; the other request fields are left unset.
                    var externalRequest = new ExternalDataRequest
                    {
                        Data = Cache.PluginCache.GetCacheEntities().Values // Пустой запрос, для отправки только кеша.
                    };

                    _externalOperationsService.SendRequestToExternalPlugin(externalRequest);
                }
                else
                {
                    PluginContext.Log.Info(
                        "Plugin cache contains 0 items, request didn't send in external plugin...");
                }
            }
            catch (Exception e)
            {
                // Other errors, such as catalogue read failures or Guid parse errors, are only
                // logged and nothing is sent this pass.
                PluginContext.Log.Error(
                    $"Got exception in {nameof(GetMarkedProductsInfoAsync)}",
                    e);
            }
        }

        public void Dispose()
        {
            // Only the delay watches the token, so a pass already running is not interrupted.
            _cts.Cancel();
            _cts.Dispose();
        }
    }
}
