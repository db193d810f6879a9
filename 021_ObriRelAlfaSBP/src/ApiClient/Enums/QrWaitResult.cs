/*
 * Possible outcomes of waiting for a QR payment, returned inside QrStatusResult.
 */
namespace ObriRel.AlfaSBP.ApiClient.Enums
{
    public enum QrWaitResult
    {
        Paid,
        Rejected,
        Expired,
        Timeout,
        TechnicalError
    }
}
