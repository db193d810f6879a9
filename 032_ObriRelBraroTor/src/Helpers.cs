/*
 * Static helpers used by the API client and the SBP operations. They build terminal-based ids,
 * work out order sums, request a QR code and store its reply on the order, log payment states, and
 * unwrap the innermost exception message.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using ObriRel.BraroTor.DTO;
using ObriRel.BraroTor.DTOs;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;

namespace ObriRel.BraroTor
{
    public class Helpers
    {
        public static string GetTerminalId()
        {
            // The "N" format gives 32 hex digits without hyphens, and the first 12 of them are
            // kept.
            return PluginContext.Operations.GetHostTerminal().Id.ToString("N").Substring(0, 12);
        }

        public static string GetSourceId()
        {
            // 12 terminal characters plus a 14-digit local time make 26 characters. Two calls
            // within the same second return the same id.
            return GetTerminalId() + DateTime.Now.ToString("ddMMyyyyHHmmss");
        }

        public static string GetStatusCode(ApiResponse response)
        {
            return $"[{response.Code}] - {response.Message}";
        }

        public static decimal GetOrderResultSum(IOrder order)
        {
            // Subtracts payments of every type. Example: a result sum of 1000 with 400 paid
            // returns 600.
            return order.ResultSum - order.Payments.Sum(x => x.Sum);
        }

        public static decimal GetMirorelPaymentsSum(IOrder order)
        {
            return order.Payments.Where(i => i.Type.Id == BraroTorPlugin.PaymentType.Id).Sum(x => x.Sum);
        }

        public static string GetQr(IOrder order, IOperationService os = null)
        {
            if (os == null)
                os = PluginContext.Operations;
            // Blocks on the async call; a non-success reply throws from here.
            var qrResponse = BraroTorPlugin.MirorelApiClient.GetQrCode(new QrRequest(GetOrderResultSum(order))).Result;
            if (qrResponse != null)
            {
                // Stored so that HoldPaymentOperation and OrderChangedOperation can read the reply
                // back by this key.
                os.AddOrderExternalData(ExternalOperations.ExternalDataOrder, JsonConvert.SerializeObject(qrResponse), false, order, BraroTorPlugin.Credentials);
            }
            return qrResponse?.Data?.PayloadBase64;
        }

        public static void LogStateResponse(QrdStatusResponse stateResponse)
        {
            var state = stateResponse.Data?.Status;
            switch (state)
            {
                case "NOT_STARTED":
                    PluginContext.Log.Warn("Payment by QR code has not been initiated.");
                    break;
                case "RECEIVED_OPKC":
                case "IN_PROGRESS_OPKC":
                    PluginContext.Log.Warn("Operation in progress");
                    break;
                default:
                    PluginContext.Log.Info(Helpers.GetStatusCode(stateResponse) + " - " + $"Status {state}.");
                    break;
            }
        }

        public static string GetInnerException(Exception ex)
        {
            if (ex.InnerException != null)
            {
                // Recurses down to the innermost exception and returns only its message.
                return GetInnerException(ex.InnerException);
            }
            return ex.Message;
        }
    }
}
