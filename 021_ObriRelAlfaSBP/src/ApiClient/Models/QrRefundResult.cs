using ObriRel.AlfaSBP.ApiClient.Enums;

namespace ObriRel.AlfaSBP.ApiClient.Models
{
    /// <summary>
    /// Result of the QR payment refund (reversal) attempt.
    /// </summary>
    public class QrRefundResult
    {
        /// <summary>
        /// High-level outcome of the refund attempt.
        /// </summary>
        public QrRefundResultType Result { get; init; }

        /// <summary>
        /// Optional error message describing the reason of failure.
        /// </summary>
        public string? ErrorMessage { get; init; }

        /// <summary>
        /// Original QR operation transaction identifier.
        /// </summary>
        public string? TrxId { get; init; }
    }
}
