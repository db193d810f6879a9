/*
 * Retries kitchen status requests that earlier failed to reach the server, on a background loop
 * that the constructor starts and Dispose stops. The loop drains the shared failed-requests cache
 * one item at a time and posts each item to the same status endpoint the kitchen handler uses. It
 * pauses for the interval after every attempt and again after every pass. A failed send puts the
 * request back and ends the pass, so the next try waits at least one interval.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ObriRel.WebArrivals.Core;
using ObriRel.WebArrivals.Dtos;
using ObriRel.WebArrivals.Interfaces;
using Resto.Front.Api;

namespace ObriRel.WebArrivals.Services
{
    public class FailedRequestsQueue : IFailedRequestsQueue
    {
        private readonly IFailedRequestsCache _cache;
        private readonly IApiClient _apiClient;
        private readonly ILog _log;
        private readonly CancellationTokenSource _cts;
        private readonly Task _backgroundTask;
        private readonly TimeSpan _interval;

        public FailedRequestsQueue(
            IFailedRequestsCache cache,
            IApiClient apiClient,
            ILog log,
            TimeSpan? interval = null)
        {
            _cache = cache;
            _apiClient = apiClient;
            _log = log;
            // Without an argument each pause is 60 seconds. Three cached requests that all succeed
            // therefore take about three minutes to drain, plus the closing pause.
            _interval = interval ?? TimeSpan.FromSeconds(60);
            _cts = new CancellationTokenSource();
            _backgroundTask = Task.Run(() => StartExecute(_cts.Token));
        }

        private async Task StartExecute(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    while (_cache.TryTake(out var request))
                    {
                        try
                        {
                            _log.Info($"Failed requests cache contains {_cache.Count} elements");

                            var response =
                                await _apiClient.PostAsync<KitchenOrderChangedRequest, BaseResponse>(
                                    "api/0/order/status/", request);
                            
                            if (!response.Success)
                            {
                                _log.Warn($"Resend failed, returning request back to cache");
                                _cache.Add(request);
                                // Ending the pass here means a server that keeps failing is
                                // retried once per interval rather than in a tight loop.
                                break;
                            }

                            _log.Info($"Resend successful, request removed from cache");
                        }
                        catch (ApiRequestException ex)
                        {
                            _log.Error($"Request to server failed with error {ex.Message}, request returned to cache", ex);
                            _cache.Add(request);
                            break;
                        }

                        await Task.Delay(_interval, token);
                    }

                    await Task.Delay(_interval, token);
                }
                catch (Exception ex)
                {
                    // Cancelling during either delay throws and lands here. The error is logged,
                    // and then the outer loop sees the cancelled token and exits.
                    _log.Error($"Unexpected error in FailedRequestsResender loop", ex);
                }
            }
        }

        public void Dispose()
        {
            // Cancel must come before Wait so the loop can end. The source is disposed only after
            // the task that reads its token has finished.
            _cts.Cancel();
            _backgroundTask.Wait();
            _cts.Dispose();
        }
    }
}
