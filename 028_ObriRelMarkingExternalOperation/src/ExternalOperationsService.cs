/*
 * Delivers an ExternalDataRequest to another front plugin through the front API's external
 * operation call. It uses the service and operation names from settings and the license module id
 * recorded when that operation was found registered. The payload is wrapped in
 * ExternalOperationRequest, converted to bytes and sent synchronously. The byte reply is decoded
 * into ExternalOperationResponse, whose success flag decides what gets logged. Failures are logged
 * and never thrown to the caller.
 */
using Get.Component.ExternalOperations.Helpers;
using Get.Component.ExternalOperations.Models;
using ObriRel.MarkingExternalOperation.Models.DTOs.ExternalOperations;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Text;
using ObriRel.MarkingExternalOperation.Configuration;


namespace ObriRel.MarkingExternalOperation
{
    internal class ExternalOperationsService
    {
        /// <summary>
        /// Read from settings on every access, so a changed config value applies on the next send.
        /// </summary>
        public static string ExternalDataOperationName => MarkingExternalOperationsPlugin.PluginConfigService.Get<string>(s => s.ExternalDataOperationName);

        /// <summary>
        /// MarkingExternalOperationsPlugin sets this from the registered operation before it starts
        /// any CheckBeersInfoTimer, so every send uses the target's id.
        /// </summary>
        public static int ExternalDataPluginLicenseModuleId { get; set; }

        public void SendRequestToExternalPlugin(ExternalDataRequest externalDataRequest)
        {
            try
            {
                PluginContext.Log.Info(
                    $"==> Try send request to external service {MarkingExternalOperationsPlugin.PluginConfigService.Get<string>(s => s.ExternalOperationServiceName)} to call external operation {ExternalDataOperationName}");
                var request = new ExternalOperationRequest<ExternalDataRequest>(externalDataRequest);
                PluginContext.Log.Info(JsonConvert.SerializeObject(externalDataRequest));

                // Blocking call on the caller's thread, which for CheckBeersInfoTimer is its
                // background loop.
                var responseByteArray = PluginContext.Operations.CallExternalOperation(
                    ExternalDataPluginLicenseModuleId,
                    MarkingExternalOperationsPlugin.PluginConfigService.Get<string>(s => s.ExternalOperationServiceName),
                    ExternalDataOperationName, ByteConvertHelper.ConvertToByteArray(request));

                PluginContext.Log.Info(
                    $"<== Got response from external service {MarkingExternalOperationsPlugin.PluginConfigService.Get<string>(s => s.ExternalOperationServiceName)}:");
                // The reply bytes are logged as UTF-8 text before being decoded.
                PluginContext.Log.Info(Encoding.UTF8.GetString(responseByteArray));

                var response = ByteConvertHelper
                    .ConvertByteArrayToType<ExternalOperationResponse<ExternalDataResponse>>(responseByteArray);

                if (response.IsSuccess)
                {
                    PluginContext.Log.Info($"Request successfully sent to {ExternalDataOperationName}");
                }
                else
                {
                    // On failure, the other plugin's error message and stack trace are logged as
                    // warnings.
                    PluginContext.Log.Warn($"Got error while sent response from {ExternalDataOperationName}");
                    PluginContext.Log.Warn(response.Error.Message);
                    PluginContext.Log.Warn(response.Error.StackTrace);
                }
            }
            catch (Exception e)
            {
                // Catching everything here means the caller cannot tell whether delivery
                // succeeded; the timer simply runs its next pass.
                PluginContext.Log.Error("Got exception in SendRequestToExternalPlugin", e);
            }
        }
    }
}
