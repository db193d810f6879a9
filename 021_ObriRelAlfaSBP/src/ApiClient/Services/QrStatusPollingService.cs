/*
 * Polls the bank for the status of a created QR code until it gets a final answer or runs out of
 * time. After a fixed 10-second pause, it repeats a status request built from the stored creation
 * response. Between rounds it waits the configured check interval, or 3 seconds after a null
 * reply. A paid result needs error code 0, status ACWP and a non-blank TrxId. A rejected status,
 * an accepted status without those, or the listed expiry marker ends the wait early, and passing
 * QrExpiryTime minutes yields Timeout.
 */
using ObriRel.AlfaSBP.ApiClient.Dtos.Requests;
using ObriRel.AlfaSBP.ApiClient.Enums;
using ObriRel.AlfaSBP.ApiClient.Interfaces;
using ObriRel.AlfaSBP.ApiClient.Models;
using ObriRel.AlfaSBP.Configuration;
using ObriRel.AlfaSBP.Models;
using Resto.Front.Api;
using System;
using System.Threading.Tasks;

namespace ObriRel.AlfaSBP.ApiClient.Services
{
    /// <summary>
    /// Service statuses QR code payments
    /// </summary>
    public class QrStatusPollingService : IQrStatusService
    {
        private ILog _logger;
        private IApiClient _apiClient;

        public QrStatusPollingService(ILog logger, IApiClient apiClient)
        {
            _logger = logger;
            _apiClient = apiClient;
        }

        /// <summary>
        /// Waiting for the QR payment status
        /// </summary>
        /// <param name="orderExternalData">Order external data</param>
        /// <returns>Result of waiting QR payment status</returns>
        public async Task<QrStatusResult> WaitForQrPaymentResultAsync(OrderExternalData orderExternalData)
        {
            // The pause comes before startTime is taken, so the 10 seconds are added on top of the
            // expiry time.
            await Task.Delay(TimeSpan.FromSeconds(10));

            var createResponse = orderExternalData.CreateQrCodeResponse;

            var startTime = DateTime.UtcNow;
            var maxWaitTime = TimeSpan.FromMinutes(PluginSettingsHelper.QrExpiryTime);

            // The limit is checked only at the top of each round, so a request and delay started
            // just before the limit still run. With a 30 s interval and a 5 minute limit, the wait
            // can end near 5 min 40 s plus request time.
            while ((DateTime.UtcNow - startTime) < maxWaitTime)
            {
                // The request is rebuilt each round with the same values. Payrrn here comes from
                // the creation response.
                var statusRequest = new QrPaymentStatusRequest(
                    PluginSettingsHelper.TermNo,
                    createResponse.QrcId,
                    createResponse.Payrrn,
                    createResponse.MessageID,
                    "GetQRCstatus"
                );

                var statusResponse = await _apiClient.CheckQrPaymentStatusAsync(statusRequest);

                if (statusResponse == null)
                {
                    _logger.Warn("QR status request returned null. Retrying...");
                    await Task.Delay(TimeSpan.FromSeconds(3));
                    continue;
                }

                // Code 999 alone does not stop polling; the message must also contain this marker
                // to return Expired.
                if (statusResponse.ErrorCode == 999
                    && statusResponse.Message.Contains("999RQ05014"))
                {
                    _logger.Error($"QR status expired in bank storage. Message: {statusResponse.Message}");
                    return new QrStatusResult
                    {
                        Result = QrWaitResult.Expired,
                        ErrorMessage = statusResponse.Message,
                        LastResponse = statusResponse
                    };
                }

                var status = MapStatus(statusResponse.Status);

                // All three conditions must hold. An ACWP status with a non-zero code or a blank
                // TrxId falls to the switch and is reported as Rejected.
                if (statusResponse.ErrorCode == 0
                    && status == QrPaymentStatus.Accepted
                    && !string.IsNullOrWhiteSpace(statusResponse.TrxId))
                {
                    _logger.Info($"QR successfully paid. TrxId: {statusResponse.TrxId}");
                    return new QrStatusResult
                    {
                        Result = QrWaitResult.Paid,
                        TrxId = statusResponse.TrxId,
                        LastResponse = statusResponse
                    };
                }

                switch (status)
                {
                    case QrPaymentStatus.Accepted:
                        _logger.Error($"The QR status is paid, but the bank returned an error {statusResponse.Message}.");
                        return new QrStatusResult
                        {
                            Result = QrWaitResult.Rejected,
                            ErrorMessage = statusResponse.Message,
                            LastResponse = statusResponse
                        };
                    case QrPaymentStatus.Rejected:
                        _logger.Error($"QR payment rejected by bank. {statusResponse.Message}");
                        return new QrStatusResult
                        {
                            Result = QrWaitResult.Rejected,
                            ErrorMessage = statusResponse.Message,
                            LastResponse = statusResponse
                        };
                    // Non-final and unmapped statuses both keep polling; unmapped ones are only
                    // logged as a warning.
                    case QrPaymentStatus.NotStarted:
                    case QrPaymentStatus.Received:
                        _logger.Info($"QR not final yet. Current status: {statusResponse.Status}. Retrying...");
                        break;
                    case QrPaymentStatus.Unknown:
                    default:
                        _logger.Warn($"Unknown QR status received: {statusResponse.Status}");
                        break;
                }

                await Task.Delay(TimeSpan.FromSeconds(PluginSettingsHelper.PaymentStatusCheckIntervalSec));
            }

            _logger.Error("Timeout while waiting for final QR payment status.");
            return new QrStatusResult
            {
                Result = QrWaitResult.Timeout
            };
        }

        /// <summary>
        /// Exact, case-sensitive match on the bank status text. Any other value, including null or
        /// empty, maps to Unknown.
        /// </summary>
        public QrPaymentStatus MapStatus(string status)
        {
            return status switch
            {
                "RCVD" => QrPaymentStatus.Received,
                "NTST" => QrPaymentStatus.NotStarted,
                "ACWP" => QrPaymentStatus.Accepted,
                "RJCT" => QrPaymentStatus.Rejected,
                _ => QrPaymentStatus.Unknown
            };
        }
    }
}
