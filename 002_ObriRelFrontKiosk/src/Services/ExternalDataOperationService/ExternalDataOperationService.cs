/*
 * Receives product fiscal data pushed by another plugin through a registered external operation,
 * and lets kiosk code look up a product's GTIN and check its volume. The handler stores each
 * Gtins-type payload in MarkedProducts on the instance. The static lookups reach that instance
 * through FenvoDexPlugin and wait for it to fill. A successful GTIN lookup sets a static flag, and
 * only after that does the volume check consult the stored data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Get.Component.ExternalOperations.Helpers;
using Get.Component.ExternalOperations.Models;
using Get.KioskData.DTOs;
using ObriRel.Front.Kiosk.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.UI;


namespace ObriRel.Front.Kiosk.Services.ExternalDataOperationService
{
    public partial class ExternalDataMarkingOperationsService : IDisposable
    {
        private const string ServiceName = "kioskPlugin";
        private const string OperationName = "getExternalData";
        private readonly IDisposable _externalOperation;
        /// <summary>
        /// Set once a GTIN lookup sees stored data and never cleared here; until then
        /// IsProductHasValidVolumeForSell lets every product through.
        /// </summary>
        private static bool _markingDataNonEmpty = false;

        /// <summary>
        /// Each Gtins request replaces this list whole rather than merging into it, so it holds
        /// only the latest payload; it is null until the first one arrives.
        /// </summary>
        public List<ExternalFiscalData> MarkedProducts { get; private set; }

        public ExternalDataMarkingOperationsService()
        {
            // Other plugins invoke the handler by this service and operation name pair; the
            // returned handle is kept so Dispose can release it.
            _externalOperation =
                PluginContext.Operations.RegisterExternalOperation(ServiceName, OperationName, ExternalDataOperationHandler);

            PluginContext.Log.Info($"External operation {OperationName} on {ServiceName} was registered!");
        }

        private byte[] ExternalDataOperationHandler(
            (byte[] data, string sourceServiceName, int apiVersion, Guid operationLocalExecutionId) arg)
        {
            ExternalOperationResponse<Dtos.ExternalDataResponse> response = null;

            try
            {
                PluginContext.Log.Info($"==> Call {OperationName} from {arg.sourceServiceName} plugin, request: ");
                PluginContext.Log.Info(System.Text.Encoding.UTF8.GetString(arg.data));

                // The bytes, also logged above as UTF-8 text, are deserialized into a request
                // whose Params carry a type and the product list.
                var request = ByteConvertHelper
                    .ConvertByteArrayToType<ExternalOperationRequest<ExternalDataOperationRequest<
                        List<ExternalFiscalData>>>>(arg.data);

                if (request.Params.Type.Equals(ExternalDataOperationType.Gtins))
                {
                    response = ExternalOperationResponse<Dtos.ExternalDataResponse>.Success(new Dtos.ExternalDataResponse("Success"), ServiceName);
                    MarkedProducts = request.Params.Data;
                }

            }
            catch (Exception ex)
            {
                // Deserialization and other errors go back to the caller as a Failure response
                // instead of propagating into the host.
                response =
                    ExternalOperationResponse<Dtos.ExternalDataResponse>.Failure(new Get.Component.ExternalOperations.Exeptions.ExternalOperationException(ex), ServiceName);
                PluginContext.Log.Error("Got exception in ExternalDataOperationHandler", ex);
            }

            PluginContext.Log.Info($"<=== Response to {arg.sourceServiceName} plugin:");
            PluginContext.Log.Info(JsonConvert.SerializeObject(response));
            return ByteConvertHelper.ConvertToByteArray(response);
        }


        /// <summary>
        /// 1. Если используется внешний плагин маркировки, ищет марку в MarkedProducts по id
        /// 2. Если товар найден, то возвращает его GTIN, иначе null
        /// </summary>
        /// <exception cref="InvalidOperationException">Вылетает по таймауту, если за 100 секунд не пришли марки с внешнего провайдера.</exception>
        public static string TryGetGtinForProduct(Guid productId)
        {
            // With the external plugin switched off this returns an empty string, unlike the null
            // returned for an unknown product.
            if (!FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.UseExternalMarkingPlugin))
                return string.Empty;

            // случай, когда марки ещё не вернулись от внешнего плагина
            int attempt = 0;
            // Polls every 10 seconds up to 10 times and blocks the calling thread; if data arrives
            // during the third sleep, the loop ends after about 30 seconds.
            while (attempt < 10 && (FenvoDexPlugin.ExternalDataMarkingOperationsService.MarkedProducts?.Count ?? 0) < 1)
            {
                Thread.Sleep(TimeSpan.FromSeconds(10));
                attempt++;
            }

            if (FenvoDexPlugin.ExternalDataMarkingOperationsService.MarkedProducts?.Count >= 1)
            {
                _markingDataNonEmpty = true;
                // ProductId is a string, so entries that do not parse as a Guid are skipped, and
                // the first matching entry wins.
                var dish = FenvoDexPlugin.ExternalDataMarkingOperationsService.MarkedProducts.FirstOrDefault(p =>
                    Guid.TryParse(p.ProductId, out var _) && Guid.Parse(p.ProductId).Equals(productId));

                if (dish == null)
                    return null;

                return dish.FicscalTags.Gtin.Value;
            }

            throw new InvalidOperationException($"Marked products not available after waiting 100 second period.");
        }

        public static bool IsProductHasValidVolumeForSell(Guid productId)
        {
            // Because of the flag, calling this before a successful TryGetGtinForProduct always
            // yields true.
            if (!FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.UseExternalMarkingPlugin) || !_markingDataNonEmpty)
                return true;

            var dish = FenvoDexPlugin.ExternalDataMarkingOperationsService.MarkedProducts.FirstOrDefault(p =>
                Guid.TryParse(p.ProductId, out var _) && Guid.Parse(p.ProductId).Equals(productId));

            // An unknown product and a known product without Volume both count as not sellable.
            bool isValidForSell = dish?.Volume != null;

            if (!isValidForSell)
                PluginContext.Log.Warn($"Product {productId} has invalid(null) volume for sell.");

            return isValidForSell;
        }

        public void Dispose()
        {
            // Releases the external operation registration made in the constructor.
            _externalOperation.Dispose();
        }
    }
}
