/*
 * Pairs a QrWaitResult with a message; IQrStatusService returns it when waiting for a QR payment
 * ends.
 */
using ObriRel.AlfaSBP.ApiClient.Enums;

namespace ObriRel.AlfaSBP.ApiClient.Models
{
    public class QrStatusResult
    {
        public QrWaitResult WaitResult { get; }
        public string ResultMessage { get; }

        public QrStatusResult(QrWaitResult waitResult, string resultMessage)
        {
            WaitResult = waitResult;
            ResultMessage = resultMessage;
        }
    }
}
