/*
 * Possible payment states of a QR code; OrderExternalData saves them by member name.
 */
namespace ObriRel.AlfaSBP.ApiClient.Enums
{
    public enum QrPaymentStatus
    {
        NotStarted,
        Received,
        Accepted,
        Rejected,
        Unknown
    }
}
