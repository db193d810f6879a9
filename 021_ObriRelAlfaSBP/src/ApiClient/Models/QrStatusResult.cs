using ObriRel.AlfaSBP.ApiClient.Dtos.Responses;
using ObriRel.AlfaSBP.ApiClient.Enums;

namespace ObriRel.AlfaSBP.ApiClient.Models
{
    /// <summary>
    /// The result of waiting / checking the status of a QR payment.
    /// </summary>
    public class QrStatusResult
    {
        /// <summary>
        /// The state in which we left the waiting process.
        /// </summary>
        public QrWaitResult Result { get; init; }

        /// <summary>
        /// The transaction ID if the payment was paid.
        /// </summary>
        public string? TrxId { get; init; }

        /// <summary>
        /// An error message from the bank (if any).
        /// </summary>        
        public string? ErrorMessage { get; init; }

        /// <summary>
        /// Null on timeout; otherwise the response that ended the wait, kept for the refund
        /// request.
        /// </summary>
        public QrPaymentStatusResponse? LastResponse { get; init; }
    }
}
