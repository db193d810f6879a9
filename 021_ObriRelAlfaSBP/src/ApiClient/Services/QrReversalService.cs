/*
 * Sends one QR payment reversal through the API client and turns the reply into a refund result,
 * with no retry. The QR id and payrrn are taken from the stored payment status response, while the
 * message id comes from the stored QR creation response. The bank's numeric error code is mapped
 * by fixed code sets checked in order, and the message text can turn any non-zero code into
 * insufficient balance.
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
    /// Service refund QR code payments
    /// </summary>
    public class QrReversalService : IQrReversalService
    {
        private ILog _logger;
        private IApiClient _apiClient;

        public QrReversalService(ILog logger, IApiClient apiClient)
        {
            _logger = logger;
            _apiClient = apiClient;
        }

        /// <summary>
        /// Performs a one-time return attempt
        /// </summary>
        public async Task<QrRefundResult> ProcessRefundAsync(OrderExternalData orderExternalData)
        {
            _logger.Info($"Starting QR refund. QrcId={orderExternalData.CreateQrCodeResponse.QrcId}");

            // Both stored responses on orderExternalData are read without null checks, so both
            // must be present. The command string is fixed.
            var request = new QrReversalRequest(
                PluginSettingsHelper.TermNo,
                orderExternalData.QrPaymentStatusResponse.QrcId,
                orderExternalData.QrPaymentStatusResponse.Payrrn,
                orderExternalData.CreateQrCodeResponse.MessageID,
                "QRCreversal"
            );

            var reversalResponse = await _apiClient.ExecuteQrReversalAsync(request);

            // A null reply is reported as Error with a generic message and no TrxId.
            if (reversalResponse == null)
            {
                return new QrRefundResult
                {
                    Result = QrRefundResultType.Error,
                    ErrorMessage = "Reversal request failed"
                };
            }

            // Checking on success
            var result = MapErrorCode(reversalResponse.ErrorCode, reversalResponse.Message);

            // Only a success that carries a TrxId is rebuilt with it. Code 0 with a null TrxId
            // falls through and returns Success with TrxId null.
            if (result.Result == QrRefundResultType.Success && reversalResponse.TrxId != null)
            {
                return new QrRefundResult
                {
                    Result = QrRefundResultType.Success,
                    TrxId = reversalResponse.TrxId,
                    ErrorMessage = null
                };
            }

            return result;
        }

        /// <summary>
        /// The checks are case-sensitive substring matches, and a null or blank message never
        /// matches.
        /// </summary>
        private static bool IsMerchantBalanceProblem(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
                return false;

            return message.Contains("ErrDebetMerchant")
                || message.Contains("Invalid special condition")
                || message.Contains("KSM0284");
        }
        /// <summary>
        /// The checks run top to bottom and the first match wins. For example, code 12 with a
        /// message containing KSM0284 becomes InsufficientBalance, not NotAllowed, because the
        /// balance check comes first.
        /// </summary>
        private QrRefundResult MapErrorCode(int errorCode, string? message)
        {
            if (errorCode == 0)
            {
                return new QrRefundResult
                {
                    Result = QrRefundResultType.Success
                };
            }

            if (errorCode == 201 || IsMerchantBalanceProblem(message))
            {
                return new QrRefundResult
                {
                    Result = QrRefundResultType.InsufficientBalance,
                    ErrorMessage = message
                };
            }

            if (errorCode is 8 or 9 or -9 or 1001)
            {
                return new QrRefundResult
                {
                    Result = QrRefundResultType.Timeout,
                    ErrorMessage = message
                };
            }

            if (errorCode is 12 or 13 or 17 or 18 or 19 or 20 or 21 or 22 or 23 or 24 or 25
                or 27 or 29 or 40 or 43 or 44 or 45 or 46 or 47 or 48 or 49 or 50 or 51 or 52 or 53
                or 67 or 68 or 121)
            {
                return new QrRefundResult
                {
                    Result = QrRefundResultType.NotAllowed,
                    ErrorMessage = message
                };
            }

            // Codes in this set give Error with the bank message unchanged, which may be null.
            if (errorCode is -999 or -71 or -8 or -7 or -6 or -5 or -4 or -3 or -2 or -1
                or 1 or 2 or 3 or 4 or 5 or 10 or 11 or 14 or 15 or 16 or 28 or 30 or 31 or 32 or 33 or 34 or 35
                or 41 or 42 or 54 or 55 or 101 or 301)
            {
                return new QrRefundResult
                {
                    Result = QrRefundResultType.Error,
                    ErrorMessage = message
                };
            }

            // Any code not matched above also gives Error, but a null message is replaced: code
            // 777 with no message yields Unknown technical error.
            return new QrRefundResult
            {
                Result = QrRefundResultType.Error,
                ErrorMessage = message ?? "Unknown technical error"
            };
        }
    }
}
