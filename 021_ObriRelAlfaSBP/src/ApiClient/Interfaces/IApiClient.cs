/*
 * Asynchronous contract for the bank's QR operations: creating a QR code, checking its payment
 * status, checking whether a reversal is available, and executing the reversal. Each method takes
 * one request DTO and returns the matching response DTO.
 */
using ObriRel.AlfaSBP.ApiClient.Dtos.Requests;
using ObriRel.AlfaSBP.ApiClient.Dtos.Responses;
using System.Threading.Tasks;

namespace ObriRel.AlfaSBP.ApiClient.Interfaces
{
    public interface IApiClient
    {
        Task<QrPaymentStatusResponse> CheckQrPaymentStatusAsync(QrPaymentStatusRequest request);
        Task<CreateQrCodeResponse> CreateQrCodeAsync(CreateQrCodeRequest request);
        Task<QrReversalResponse> ExecuteQrReversalAsync(QrReversalRequest request);
        Task<QrReversalEligibilityResponse> CheckQrReversalAvailabilityAsync(QrReversalEligibilityRequest request);
    }
}
