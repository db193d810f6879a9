/*
 * Result of checking whether a QR payment can be reversed. It holds two separate flags,
 * IsSucceeded and Available, plus a text and a QrReversalFailureReason that explain a refusal.
 */
using ObriRel.AlfaSBP.ApiClient.Enums;
using ObriRel.AlfaSBP.ApiClient.Dtos.Responses;

namespace ObriRel.AlfaSBP.ApiClient.Models
{
    public class QrReversalEligibilityResult
    {
        public bool IsSucceeded { get; }
        public bool Available { get; }
        public string ReasonText { get; }
        /// <summary>
        /// QrReversalRules.AllowsRedundantReversal returns true only for AlreadyReversed, so that
        /// reason does not block a reversal even when Available is false.
        /// </summary>
        public QrReversalFailureReason FailureReason { get; }

        public QrReversalEligibilityResult(bool isSucceeded, bool available, string reasonText, QrReversalFailureReason reason)
        {
            IsSucceeded = isSucceeded;
            Available = available;
            ReasonText = reasonText;
            FailureReason = reason;
        }
    }
}
