/*
 * Waits for the final outcome of the QR payment described by an order's saved external data.
 */
using ObriRel.AlfaSBP.ApiClient.Models;
using ObriRel.AlfaSBP.Models;
using System.Threading.Tasks;

namespace ObriRel.AlfaSBP.ApiClient.Interfaces
{
    public interface IQrStatusService
    {
        Task<QrStatusResult> WaitForQrPaymentResultAsync(OrderExternalData orderExternalData);
    }
}
