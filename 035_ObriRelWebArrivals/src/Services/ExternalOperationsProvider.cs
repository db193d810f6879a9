/*
 * Registers an external operation under the plugin's name as soon as the object is built; other
 * plugins call it with a serialized request holding an order id. The handler finds the order, adds
 * it to the kiosk-orders cache, builds the order's status URL and answers with it in a success
 * response. Any exception becomes a failure response, so the caller gets bytes back in each case.
 * Dispose drops the registration.
 */
using System;
using System.Collections.Generic;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.ExternalOperations.Helpers;
using Get.Component.ExternalOperations.Models;
using ObriRel.WebArrivals.Dtos.ExternalOperations;
using ObriRel.WebArrivals.Interfaces;
using Resto.Front.Api;

namespace ObriRel.WebArrivals.Services
{
    /// <summary>
    /// Answers the kiosk's "additionalPrintInformation" with the order-status QR for its print-out,
    /// and remembers the order as a kiosk order.
    /// </summary>
    public class ExternalOperationsProvider : IExternalOperationsProvider
    {
        public const string AdditionalPrintInformation = "additionalPrintInformation";

        private readonly ILog _log;
        private readonly IOrdersExternalNumberHandler _ordersExternalNumberHandler;
        private readonly IKioskOrdersCache _kioskOrdersCache;
        private readonly IDisposable _registration;

        public ExternalOperationsProvider(ILog log, IOrdersExternalNumberHandler ordersExternalNumberHandler, IKioskOrdersCache kioskOrdersCache)
        {
            _log = log;
            _ordersExternalNumberHandler = ordersExternalNumberHandler;
            _kioskOrdersCache = kioskOrdersCache;

            // The handle returned here is the only way to unregister, and Dispose relies on it.
            _registration = PluginContext.Operations.RegisterExternalOperation(WebArrivalsPlugin.PluginName, AdditionalPrintInformation,
                call => OnAdditionalPrintInformation(call.data));
        }

        private byte[] OnAdditionalPrintInformation(byte[] data)
        {
            ExternalOperationResponse<List<AdditionalPrintInfoResponse>> response;
            try
            {
                // A request that won't decode and an unknown order are both raised as
                // ExternalOperationException, so each reaches the first catch with its own
                // message.
                var request = data.ConvertByteArrayToType<ExternalOperationRequest<Guid>>()
                              ?? throw new ExternalOperationException("Incorrect request");
                var order = PluginContext.Operations.TryGetOrderById(request.Params)
                            ?? throw new ExternalOperationException($"Order {request.Params} not found");

                // The order is cached before the URL is built, so if URL generation throws, the
                // order is still marked as a kiosk order.
                _kioskOrdersCache.Add(order.Id);
                var url = _ordersExternalNumberHandler.GenerateOrderStatusUrl(order);
                _log.Info($"Order status QR for kiosk order {order.Number}: {url}");

                response = ExternalOperationResponse<List<AdditionalPrintInfoResponse>>.Success(
                    new List<AdditionalPrintInfoResponse> { new AdditionalPrintInfoResponse(url) }, WebArrivalsPlugin.PluginName);
            }
            catch (ExternalOperationException ex)
            {
                _log.Error("Failed to answer additionalPrintInformation", ex);
                response = ExternalOperationResponse<List<AdditionalPrintInfoResponse>>.Failure(ex, WebArrivalsPlugin.PluginName);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to answer additionalPrintInformation", ex);
                // Other exceptions are wrapped so that Failure always receives an
                // ExternalOperationException.
                response = ExternalOperationResponse<List<AdditionalPrintInfoResponse>>.Failure(new ExternalOperationException(ex), WebArrivalsPlugin.PluginName);
            }

            // The response is serialized on the success path and on both failure paths.
            return response.ConvertToByteArray();
        }

        public void Dispose()
        {
            _registration?.Dispose();
        }
    }
}
